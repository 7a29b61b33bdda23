/*
 * Formats a byte count in the largest 1024-based unit it reaches, with at most two decimals in the
 * current culture.
 */
namespace ChartBuilder.Core.Utility
{
    public static class MemorySizeExtensions
    {
        public static string FormatMemory(this ulong size)
        {
            double memSize = 1.0 * size;
            double mbMultiplier = 1.0 * 1024 * 1024;
            double gbMultiplier = 1.0 * 1024 * 1024 * 1024;
            var megaBytes = memSize / mbMultiplier;
            var gigaBytes = memSize / gbMultiplier;

            // For example, 1,610,612,736 bytes gives "1.5 GB", 5,242,880 gives "5 MB" and 512
            // gives "512 Bytes".
            if (gigaBytes >= 1) return $"{gigaBytes:0.##} GB";
            if (megaBytes >= 1) return $"{megaBytes:0.##} MB";
            return $"{memSize:0.##} Bytes";
        }

        public static string FormatMemory(this long size)
        {
            return FormatMemory((ulong)size);
        }
    }
}
