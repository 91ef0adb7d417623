/*
 * Holds sixteen PvP coin reward amounts and returns one of them by its position.
 */
using System.IO;
using UnityEngine;

namespace Bellanor
{
    public class PvPCoinLevelData
    {
        public int coin0;
        public int coin1;
        public int coin2;
        public int coin3;
        public int coin4;
        public int coin5;
        public int coin6;
        public int coin7;
        public int coin8;
        public int coin9;
        public int coin10;
        public int coin11;
        public int coin12;
        public int coin13;
        public int coin14;
        public int coin15;

        /// <summary>
        /// Maps index 0–15 to the matching coin field, widened to long. Any other index, negative
        /// or above 15, returns -1 instead of throwing, so GetCoinReward(16) gives -1. A stored
        /// amount of -1 reads back the same way, so it cannot be told apart from an out-of-range
        /// index.
        /// </summary>
        public long GetCoinReward(int index)
        {
            switch (index)
            {
                case 0:
                    return coin0;
                case 1:
                    return coin1;
                case 2:
                    return coin2;
                case 3:
                    return coin3;
                case 4:
                    return coin4;
                case 5:
                    return coin5;
                case 6:
                    return coin6;
                case 7:
                    return coin7;
                case 8:
                    return coin8;
                case 9:
                    return coin9;
                case 10:
                    return coin10;
                case 11:
                    return coin11;
                case 12:
                    return coin12;
                case 13:
                    return coin13;
                case 14:
                    return coin14;
                case 15:
                    return coin15;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reads exactly sixteen Int32 values, 4 bytes each and 64 bytes in all, into coin0 through
        /// coin15. The stream must hold them in this order, with nothing between them.
        /// </summary>
        public void DeSerialize(BinaryReader reader)
        {
            coin0 = reader.ReadInt32();
            coin1 = reader.ReadInt32();
            coin2 = reader.ReadInt32();
            coin3 = reader.ReadInt32();
            coin4 = reader.ReadInt32();
            coin5 = reader.ReadInt32();
            coin6 = reader.ReadInt32();
            coin7 = reader.ReadInt32();
            coin8 = reader.ReadInt32();
            coin9 = reader.ReadInt32();
            coin10 = reader.ReadInt32();
            coin11 = reader.ReadInt32();
            coin12 = reader.ReadInt32();
            coin13 = reader.ReadInt32();
            coin14 = reader.ReadInt32();
            coin15 = reader.ReadInt32();
        }
    }
}
