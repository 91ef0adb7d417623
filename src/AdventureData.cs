/*
 * Holds one adventure's definition as read from a binary stream, with the display name looked up
 * through the game's text service on every access instead of being stored. DeSerialize has no
 * field markers, so the writer must emit the same fields in the same order and widths.
 */
using System.IO;

namespace Bellanor
{
	public class AdventureData 
	{
		public string uid;
		public string parent;
		public int difficulty;
		public int duration;
		public string reward1;
		public string reward2;
		public string reward3;
		public string reward4;
		public string reward5;
		public string chest;
		public int ex1;
		public int ex2;
		public int ex3;
		public int ex4;
		public int ex5;
		public string hash;

		public string name
		{ 
			get { return Game.instance.text.GetAdventuresText(this); }
		}

		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString ();
			parent = reader.ReadString ();
			// A signed byte, so difficulty spans -128 to 127.
			difficulty = reader.ReadSByte ();
			duration = reader.ReadInt32 ();
			reward1 = reader.ReadString ();
			reward2 = reader.ReadString ();
			reward3 = reader.ReadString ();
			reward4 = reader.ReadString ();
			reward5 = reader.ReadString ();
			chest = reader.ReadString ();
			// Explore clears needed before each of the five bosses.
			ex1 = reader.ReadUInt16 ();
			ex2 = reader.ReadUInt16 ();
			ex3 = reader.ReadUInt16 ();
			ex4 = reader.ReadUInt16 ();
			ex5 = reader.ReadUInt16 ();
			hash = reader.ReadString ();
		}
	}
}
