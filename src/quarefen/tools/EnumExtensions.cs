// In-house framework: stepping through an enum's values in declaration order.
using System;

namespace quarefen.tools
{
    public static class EnumExtensions
    {
        /// <summary>The value declared after this one; after the last, the first.</summary>
        public static T Next<T>(this T value) where T : struct, Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            int index = Array.IndexOf(values, value);
            return values[(index + 1) % values.Length];
        }
    }
}
