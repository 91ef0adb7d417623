/*
 * Defines three store catalogue records: BPF packages, charm packages and charm definitions. Each
 * is filled from a binary stream by its own DeSerialize. The reads are positional, so field order
 * and integer widths must match the writer exactly; any mismatch shifts every later field.
 */
using System.IO;
using UnityEngine;

namespace Bellanor
{
    /// <summary>
    /// Package record holding a bpf amount alongside gem, kreds and usd price fields; usd is kept
    /// as a string rather than a number.
    /// </summary>
    public class BpfPackageData
    {
        public string uid;
        public int priority;
        public string items;
        public int gems;
        public int gemPrice; //price of gem package in Gems
        public int bpf;
        public int kreds;
        public string usd;
        public string hash;

        /// <summary>
        /// Reads uid, priority, items, gems, gemPrice, bpf, kreds, usd and hash in that order; each
        /// of the five Int32 values takes 4 bytes.
        /// </summary>
        public void DeSerialize(BinaryReader reader)
        {
            uid = reader.ReadString();
            priority = reader.ReadInt32();
            items = reader.ReadString();
            gems = reader.ReadInt32();
            gemPrice = reader.ReadInt32();
            bpf = reader.ReadInt32();
            kreds = reader.ReadInt32();
            usd = reader.ReadString();
            hash = reader.ReadString();
        }
    }

    /// <summary>
    /// Same layout as BpfPackageData without gemPrice and bpf, so one record type's data cannot be
    /// read with the other's DeSerialize.
    /// </summary>
    public class CharmPackageData
    {
        public string uid;
        public int priority;
        public string items;
        public int gems;
        public int kreds;
        public string usd;
        public string hash;

        public void DeSerialize(BinaryReader reader)
        {
            uid = reader.ReadString();
            priority = reader.ReadInt32();
            items = reader.ReadString();
            gems = reader.ReadInt32();
            kreds = reader.ReadInt32();
            usd = reader.ReadString();
            hash = reader.ReadString();
        }
    }

    
    /// <summary>
    /// Charm definition with 64-bit costs and one rate increase for each quality from 1 to 16.
    /// </summary>
    public class CharmsData
    {
        public string uid;
        public string type;
        public long costGem;
        public long costGold;
        public float quality1RateIncrease;
        public float quality2RateIncrease;
        public float quality3RateIncrease;
        public float quality4RateIncrease;
        public float quality5RateIncrease;
        public float quality6RateIncrease;
        public float quality7RateIncrease;
        public float quality8RateIncrease;
        public float quality9RateIncrease;
        public float quality10RateIncrease;
        public float quality11RateIncrease;
        public float quality12RateIncrease;
        public float quality13RateIncrease;
        public float quality14RateIncrease;
        public float quality15RateIncrease;
        public float quality16RateIncrease;
        public string hash;

        /// <summary>
        /// Costs are read as Int64 at 8 bytes each and the sixteen rates as Single at 4 bytes each,
        /// so 16 + 64 = 80 bytes of numbers lie between type and hash.
        /// </summary>
        public void DeSerialize(BinaryReader reader)
        {
            uid = reader.ReadString();
            type = reader.ReadString();
            costGem = reader.ReadInt64();
            costGold = reader.ReadInt64();
            quality1RateIncrease = reader.ReadSingle();
            quality2RateIncrease = reader.ReadSingle();
            quality3RateIncrease = reader.ReadSingle();
            quality4RateIncrease = reader.ReadSingle();
            quality5RateIncrease = reader.ReadSingle();
            quality6RateIncrease = reader.ReadSingle();
            quality7RateIncrease = reader.ReadSingle();
            quality8RateIncrease = reader.ReadSingle();
            quality9RateIncrease = reader.ReadSingle();
            quality10RateIncrease = reader.ReadSingle();
            quality11RateIncrease = reader.ReadSingle();
            quality12RateIncrease = reader.ReadSingle();
            quality13RateIncrease = reader.ReadSingle();
            quality14RateIncrease = reader.ReadSingle();
            quality15RateIncrease = reader.ReadSingle();
            quality16RateIncrease = reader.ReadSingle();
            hash = reader.ReadString();
        }
    }

}
