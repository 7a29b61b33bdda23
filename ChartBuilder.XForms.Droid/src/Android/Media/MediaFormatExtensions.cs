/*
 * Reads integer or long keys from a MediaFormat and falls back to the caller's default when the
 * Java getter throws NullPointerException.
 */
using Java.Lang;

namespace Android.Media
{
    public static class MediaFormatExtensions
    {
        public static int TryGetInteger(this MediaFormat format, string name, int defaultValue)
        {
            // Only NullPointerException is caught, so any other exception still reaches the
            // caller.
            try
            {
                return format.GetInteger(name);
            }
            catch (NullPointerException)
            {
                return defaultValue;
            }
        }

        public static long TryGetLong(this MediaFormat format, string name, long defaultValue)
        {
            try
            {
                return format.GetLong(name);
            }
            catch (NullPointerException)
            {
                return defaultValue;
            }
        }
    }
}
