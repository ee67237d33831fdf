/*
 * Equality for whole sequences, so lists with the same elements in the same order count as equal.
 * The hash folds the hashes of non-null elements, so it stays consistent with that equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AGInterfaces.Models
{
    public class IEnumerableComparer<T> : IEqualityComparer<IEnumerable<T>>
    {
        public bool Equals(IEnumerable<T> x, IEnumerable<T> y)
        {
            return ReferenceEquals(x, y) || (x != null && y != null && x.SequenceEqual(y));
        }

        public int GetHashCode(IEnumerable<T> obj)
        {
            // Starts at 17 and takes 23 * running + element hash for each element. For hashes 1
            // and 2 that gives (23*17+1)*23+2. A null obj throws, unlike Equals.
            return obj.Where(e => e != null)
                      .Select(e => e.GetHashCode())
                      .Aggregate(17, (a, b) => 23 * a + b);
        }
    }
}
