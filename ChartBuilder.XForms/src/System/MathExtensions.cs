/*
 * Adds a generic Clamp that returns min below the range, max above it, and otherwise the value
 * itself.
 */
namespace System
{
    public static class MathExtensions
    {
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0)
                return min;

            if (val.CompareTo(max) > 0)
                return max;

            return val;
        }
    }
}
