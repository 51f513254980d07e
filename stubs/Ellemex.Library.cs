// Stand-in for Ellemex.Library: only the extension method that the library calls.

using System.Collections.Generic;
using System.Linq;

namespace Ellemex.Library.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// True when both sequences hold equal elements in the same order.
        /// </summary>
        public static bool EqualAll<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            return first.SequenceEqual(second);
        }
    }
}
