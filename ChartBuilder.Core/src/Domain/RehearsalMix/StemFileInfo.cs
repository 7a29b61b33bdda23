/*
 * Describes a locally stored stem file, identified by its path, with a check for whether it has
 * expired.
 */
using ChartBuilder.Core.Interfaces;
using System;

namespace ChartBuilder.Core.Domain.RehearsalMix
{
    public class StemFileInfo : IIdentity < int >
    {
#pragma warning disable RCS1077 // Optimize LINQ method call.
        /// <summary>
        /// ID is the hash of Path, so Path must be set before ID is read.
        /// </summary>
        public int ID => Path.GetHashCode();
#pragma warning restore RCS1077 // Optimize LINQ method call.
        public int SongID { get; set; }
        public int StemID { get; set; }
        public int LocalKeyID { get; set; }
        public int RehearsalMixKeyID { get; set; }
        public string MixType { get; set; }
        public bool HasGuide { get; set; }
        public bool IsPreview { get; set; }
        public string Path { get; set; }
        
        public DateTime LastAccessTimeUtc { get; set; }
        public DateTime ExpirationDate { get; set; }
        public int SampleRate { get; set; }

        /// <summary>
        /// ToUniversalTime treats an Unspecified ExpirationDate as local time; an unset
        /// ExpirationDate counts as expired.
        /// </summary>
        public bool HasExpired => DateTime.UtcNow > ExpirationDate.ToUniversalTime();
    }
}
