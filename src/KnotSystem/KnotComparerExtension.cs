/*
 * Orders knots by TypeId, then by SerialNumber. Only the same instance compares as equal. The
 * tracked sets and children sets use this comparer.
 */
using System;
using System.Collections.Generic;

namespace BRABEREN.KnotSystem
{
    [Serializable]
    public class KnotComparerExtension: IComparer<Knot>
    {
        public int Compare(Knot x, Knot y)
        {
            if (x == y) return 0;
            if (x.TypeId != y.TypeId) return x.TypeId - y.TypeId;
            if (x.SerialNumber - y.SerialNumber > 0) return 1; else return -1;
        }
    }
}
