/*
 * A rehearsal mix file kept by file name, with its bytes and last access date.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using System;

namespace ChartBuilder.Core.Domain
{
    public class RehearsalMixFile : IIdentity<string>
    {
        public string ID => FileName;
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        /// <summary>
        /// Integer division rounds down: 1,572,864 bytes gives 1, anything under 1 MiB gives 0, and
        /// null Content gives 0.
        /// </summary>
        public int SizeMB => (Content?.Length / 1024 / 1024) ?? 0;
        public DateTime AccessDate { get; set; }
    }
}
