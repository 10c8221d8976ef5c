/*
 * Adds a substring test under a given StringComparison, in which an empty search string always
 * matches.
 */
using System;

namespace Services.Extensions
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string other, StringComparison comparison)
        {
            return source.IndexOf(other, comparison) >= 0;
        }
    }
}
