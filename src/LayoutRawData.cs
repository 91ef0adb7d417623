/*
 * Reads six byte grids and a named origin table in one DeSerialize call. Each grid is a UInt16 row
 * count, then for each row a UInt16 cell count and that many single-byte cells, so rows may differ
 * in length. Grids come in the fixed order b, f, t, d, s, e, with origin last. A stream that ends
 * early throws EndOfStreamException partway, leaving earlier fields already set.
 */
using System.Collections.Generic;
using System.IO;

namespace Bellanor {
	public class LayoutRawData {
		public List<List<int>> b;
		public List<List<int>> f;
		public List<List<int>> t;
		public List<List<int>> d;
		public List<List<int>> s;
		public List<List<int>> e;
		public Dictionary<string, int> origin;

		// Default Constructor
		public LayoutRawData() {
		}

		public void DeSerialize( BinaryReader reader ) {
			{
				// The row count becomes the list's capacity and the loop runs to Capacity; adding
				// exactly that many rows never resizes the list, so the bound stays equal to the
				// count read.
				this.b = new List<List<int>>( reader.ReadUInt16() );
				for( int i = 0; i < this.b.Capacity; i += 1 ) {
					// With a grid starting 02 00, the bytes 03 00 05 06 07 00 00 give rows [5, 6,
					// 7] and [].
					List<int> row = new List<int>( reader.ReadUInt16() );
					for( int j = 0; j < row.Capacity; j += 1 ) {
						{
							// Cells are widened from a byte, so each lies in 0 to 255.
							int cell = reader.ReadByte();
							row.Add( cell );
						}
					}
					this.b.Add( row );
				}
			}
			{
				this.f = new List<List<int>>( reader.ReadUInt16() );
				for( int i = 0; i < this.f.Capacity; i += 1 ) {
					List<int> row = new List<int>( reader.ReadUInt16() );
					for( int j = 0; j < row.Capacity; j += 1 ) {
						{
							int cell = reader.ReadByte();
							row.Add( cell );
						}
					}
					this.f.Add( row );
				}
			}
			{
				this.t = new List<List<int>>( reader.ReadUInt16() );
				for( int i = 0; i < this.t.Capacity; i += 1 ) {
					List<int> row = new List<int>( reader.ReadUInt16() );
					for( int j = 0; j < row.Capacity; j += 1 ) {
						{
							int cell = reader.ReadByte();
							row.Add( cell );
						}
					}
					this.t.Add( row );
				}
			}
			{
				this.d = new List<List<int>>( reader.ReadUInt16() );
				for( int i = 0; i < this.d.Capacity; i += 1 ) {
					List<int> row = new List<int>( reader.ReadUInt16() );
					for( int j = 0; j < row.Capacity; j += 1 ) {
						{
							int cell = reader.ReadByte();
							row.Add( cell );
						}
					}
					this.d.Add( row );
				}
			}
			{
				this.s = new List<List<int>>( reader.ReadUInt16() );
				for( int i = 0; i < this.s.Capacity; i += 1 ) {
					List<int> row = new List<int>( reader.ReadUInt16() );
					for( int j = 0; j < row.Capacity; j += 1 ) {
						{
							int cell = reader.ReadByte();
							row.Add( cell );
						}
					}
					this.s.Add( row );
				}
			}
			{
				this.e = new List<List<int>>( reader.ReadUInt16() );
				for( int i = 0; i < this.e.Capacity; i += 1 ) {
					List<int> row = new List<int>( reader.ReadUInt16() );
					for( int j = 0; j < row.Capacity; j += 1 ) {
						{
							int cell = reader.ReadByte();
							row.Add( cell );
						}
					}
					this.e.Add( row );
				}
			}
			{
				// The grid origin as named Int16 coordinates ("x", "y"), after the six grids.
				int originCount = reader.ReadUInt16();
				this.origin = new Dictionary<string, int>( originCount );
				for( int i = 0; i < originCount; i += 1 ) {
					string key = reader.ReadString();
					// The indexer assignment lets a repeated key keep its last value instead of
					// throwing.
					this.origin[key] = reader.ReadInt16();
				}
			}
		}
	}
}
