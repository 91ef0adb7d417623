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

		/// <summary>
		/// Each of the six grids is stored as a UInt16 row count, then for each row a UInt16 cell
		/// count and that many single-byte cells. Grids are read in the order b, f, t, d, s, e.
		/// </summary>
		public void DeSerialize( BinaryReader reader ) {
			{
				// The capacity passed to the constructor is used as the row count. List<T>(n) sets
				// Capacity to exactly n, so the loop runs n times. A count of 0 gives an empty
				// grid and reads no rows.
				this.b = new List<List<int>>( reader.ReadUInt16() );
				for( int __i__ = 0; __i__ < this.b.Capacity; __i__ += 1 ) {
					// Cells are single bytes, so each value is 0 to 255 even though it is held as
					// an int. A row holds at most 65535 cells.
					List<int> __var___ = new List<int>( reader.ReadUInt16() );
					for( int __j__ = 0; __j__ < __var___.Capacity; __j__ += 1 ) {
						{
							int __var__ = reader.ReadByte();
							__var___.Add( __var__ );
						}
					}
					this.b.Add( __var___ );
				}
			}
			{
				this.f = new List<List<int>>( reader.ReadUInt16() );
				for( int __i__ = 0; __i__ < this.f.Capacity; __i__ += 1 ) {
					List<int> __var___ = new List<int>( reader.ReadUInt16() );
					for( int __j__ = 0; __j__ < __var___.Capacity; __j__ += 1 ) {
						{
							int __var__ = reader.ReadByte();
							__var___.Add( __var__ );
						}
					}
					this.f.Add( __var___ );
				}
			}
			{
				this.t = new List<List<int>>( reader.ReadUInt16() );
				for( int __i__ = 0; __i__ < this.t.Capacity; __i__ += 1 ) {
					List<int> __var___ = new List<int>( reader.ReadUInt16() );
					for( int __j__ = 0; __j__ < __var___.Capacity; __j__ += 1 ) {
						{
							int __var__ = reader.ReadByte();
							__var___.Add( __var__ );
						}
					}
					this.t.Add( __var___ );
				}
			}
			{
				this.d = new List<List<int>>( reader.ReadUInt16() );
				for( int __i__ = 0; __i__ < this.d.Capacity; __i__ += 1 ) {
					List<int> __var___ = new List<int>( reader.ReadUInt16() );
					for( int __j__ = 0; __j__ < __var___.Capacity; __j__ += 1 ) {
						{
							int __var__ = reader.ReadByte();
							__var___.Add( __var__ );
						}
					}
					this.d.Add( __var___ );
				}
			}
			{
				this.s = new List<List<int>>( reader.ReadUInt16() );
				for( int __i__ = 0; __i__ < this.s.Capacity; __i__ += 1 ) {
					List<int> __var___ = new List<int>( reader.ReadUInt16() );
					for( int __j__ = 0; __j__ < __var___.Capacity; __j__ += 1 ) {
						{
							int __var__ = reader.ReadByte();
							__var___.Add( __var__ );
						}
					}
					this.s.Add( __var___ );
				}
			}
			{
				this.e = new List<List<int>>( reader.ReadUInt16() );
				for( int __i__ = 0; __i__ < this.e.Capacity; __i__ += 1 ) {
					List<int> __var___ = new List<int>( reader.ReadUInt16() );
					for( int __j__ = 0; __j__ < __var___.Capacity; __j__ += 1 ) {
						{
							int __var__ = reader.ReadByte();
							__var___.Add( __var__ );
						}
					}
					this.e.Add( __var___ );
				}
			}
			{
				// The grid origin as named Int16 coordinates ("x", "y"), after the six grids.
				int originCount = reader.ReadUInt16();
				this.origin = new Dictionary<string, int>( originCount );
				for( int __i__ = 0; __i__ < originCount; __i__ += 1 ) {
					string key = reader.ReadString();
					this.origin[key] = reader.ReadInt16();
				}
			}
		}
	}
}
