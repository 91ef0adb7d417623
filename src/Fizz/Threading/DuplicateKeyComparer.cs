/*
 * Orders keys by CompareTo but never reports two keys as equal: Compare(5, 5) returns 1, so a
 * sorted collection accepts a duplicate key instead of rejecting it.
 */
using System;
using System.Collections.Generic;

namespace Fizz.Threading
{
    public class DuplicateKeyComparer<TKey> : IComparer<TKey> where TKey : IComparable
    {
        #region IComparer<TKey> Members

        public DuplicateKeyComparer()
        {
        }

        public int Compare(TKey x, TKey y)
        {
            int result = x.CompareTo(y);

            return result == 0 ? 1 : result;
        }
        #endregion
    }
}
