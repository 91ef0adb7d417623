/*
 * Holds one customer type's definition read from a binary stream, with the display name looked up
 * through the game's text service on each access. DeSerialize reads every field in one fixed order
 * and width, with no markers to skip or reorder. The stream's writer must therefore match it
 * exactly, or every later field is misread.
 */
using System.IO;

namespace Bellanor
{
	public class CustomerData
    {
		public string uid;
		public int level;
		public int flag;
		public int recruit;
		public string gender;
		public string classtype;
		public float multiplier;
		public int intelligence;
		public int sociability;
		public int patience;
		public string ws;
		public string wa;
		public string wd;
		public string wp;
		public string wm;
		public string wt;
		public string wb;
		public string wg;
		public string ah;
		public string am;
		public string al;
		public string hh;
		public string hl;
		public string gh;
		public string gl;
		public string bh;
		public string bl;
		public string s;
		public string uh;
		public string up;
		public string us;
		public string uw;
		public string xl;
		public string xp;
		public string xr;
		public string weapon;
		public string armor;
		public string body;
		public string usable;
		public string jewel;
		public int passByLvl;
		public int l1;
		public string l1P;
		public int l2;
		public string l2P;
		public int l3;
		public string l3P;
		public string miniAsset;
		public string hdAsset;
		public string hash;

		public string name
		{ 
			get { return Game.instance.text.GetCustomersText(this); }
		}
	  public CustomerData() {}
		public void DeSerialize(BinaryReader reader)
		{
			uid = reader.ReadString();
			// level and recruit come from signed 16-bit values and flag from a full 32-bit value,
			// each widened to int.
			level = (int)reader.ReadInt16();
			flag = reader.ReadInt32();
			recruit = (int)reader.ReadInt16();
			gender = reader.ReadString();
			classtype = reader.ReadString();
			// Four-byte single-precision float.
			multiplier = reader.ReadSingle();
			// These three stats are unsigned bytes, so each ranges from 0 to 255.
			intelligence = (int)reader.ReadByte();
			sociability = (int)reader.ReadByte();
			patience = (int)reader.ReadByte();
			// Twenty-five strings in a row; a swapped pair in the writer would load silently into
			// the wrong fields.
			ws = reader.ReadString();
			wa = reader.ReadString();
			wd = reader.ReadString();
			wp = reader.ReadString();
			wm = reader.ReadString();
			wt = reader.ReadString();
			wb = reader.ReadString();
			wg = reader.ReadString();
			ah = reader.ReadString();
			am = reader.ReadString();
			al = reader.ReadString();
			hh = reader.ReadString();
			hl = reader.ReadString();
			gh = reader.ReadString();
			gl = reader.ReadString();
			bh = reader.ReadString();
			bl = reader.ReadString();
			s = reader.ReadString();
			uh = reader.ReadString();
			up = reader.ReadString();
			us = reader.ReadString();
			uw = reader.ReadString();
			xl = reader.ReadString();
			xp = reader.ReadString();
			xr = reader.ReadString();
			weapon = reader.ReadString();
			armor = reader.ReadString();
			body = reader.ReadString();
			usable = reader.ReadString();
			jewel = reader.ReadString();
			passByLvl = (int)reader.ReadByte();
			// l1, l2 and l3 are each a byte, 0 to 255, read just before its paired string.
			l1 = (int)reader.ReadByte();
			l1P = reader.ReadString();
			l2 = (int)reader.ReadByte();
			l2P = reader.ReadString();
			l3 = (int)reader.ReadByte();
			l3P = reader.ReadString();
			
			miniAsset = reader.ReadString();
			hdAsset = reader.ReadString();
			hash = reader.ReadString();
		}
	}
}
