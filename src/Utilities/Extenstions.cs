/*
 * IsBitSet converts a convertible value to a 64-bit integer and tests one bit; for example, 5 with
 * pos 2 gives true.
 */
using System;

namespace Utilities
{
    public static class Extenstions
    {
        public static bool IsBitSet<T>(this T t, int pos) where T : struct, IConvertible
        {
            var value = t.ToInt64(System.Globalization.CultureInfo.CurrentCulture);
            return (value & (1L << pos)) != 0;
        }
    }
}
