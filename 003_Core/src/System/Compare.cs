/*
 * Picks the larger or smaller of two values through IComparable<T>; on a tie, both methods return
 * the second argument.
 */
using System;

namespace System
{
    public static class Compare
    {
        public static T Max<T>(T first, T second) where T : IComparable<T>
        {
            return first.CompareTo(second) > 0 ? first : second;
        }

        public static T Min<T>(T first, T second) where T : IComparable<T>
        {
            return first.CompareTo(second) < 0 ? first : second;
        }
    }
}
