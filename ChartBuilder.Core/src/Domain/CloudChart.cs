/*
 * Holds the summary of a chart used on the cloud side, identified by an integer ID. FromChart
 * copies a chart's identity, version, title, key, placeholder flag and BPM, and takes the time
 * signature, artist and album URL from the chart's placeholder-prefixed properties.
 */
using ChartBuilder.Core.Interfaces;
using System;

namespace ChartBuilder.Core.Domain
{
    public class CloudChart : IIdentity<int>
    {
        public int ID { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string AlbumUrl { get; set; }
        public int OriginalKeyID { get; set; }
        public string OriginalKey { get; set; }
        public DateTime DateCreation { get; set; }
        public bool IsPlaceholder { get; set; }
        public decimal Bpm { get; set; }
        public string TimeSignature { get; set; }
        public double Duration { get; set; }

        /// <summary>
        /// DateCreation and Duration are not assigned here, so they keep their default values.
        /// </summary>
        public static CloudChart FromChart(Chart chart)
        {
            return new CloudChart
            {
                ID = chart.ID,
                Version = chart.Version,
                Title = chart.Title,
                OriginalKeyID = chart.OriginalKeyID,
                OriginalKey = chart.OriginalKey,
                IsPlaceholder = chart.IsPlaceholder,
                Bpm = chart.Bpm,
                TimeSignature = chart.PlaceholderTimeSignature,
                Artist = chart.PlaceholderArtist,
                AlbumUrl = chart.PlaceholderAlbumUrl
            };
        }
    }
}
