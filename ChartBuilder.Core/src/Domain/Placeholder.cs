/*
 * A placeholder song with its metadata and section list, converted to and from a Chart. ToChart
 * turns each PlaceholderSection into a Section and passes the fields to
 * Chart.StubPlaceholderChart. FromChart copies a chart's fields back and converts its sections
 * with PlaceholderSection.FromSection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Domain
{
    public class Placeholder : IIdentity<int>
    {
        public Placeholder()
        {
            Sections = new List<PlaceholderSection>();
        }

        /// <summary>
        /// The identity is the song ID, so two placeholders for the same song share an ID.
        /// </summary>
        public int ID => SongID;
        public int SongID { get; set; }
        public int LibraryID { get; set; }
        public string Title { get; set; }
        public int OriginalKeyID { get; set; }
        public decimal Bpm { get; set; }
        public string OriginalKey { get; set; }
        /// <summary>
        /// Starts as an empty list from the constructor; outside code can change its items but
        /// cannot replace the list.
        /// </summary>
        public List<PlaceholderSection> Sections { get; protected set; }
        public string Writers { get; set; }
        public string Copyright { get; set; }
        public string Ccli { get; set; }
        public int Version { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string ImageURLThumb { get; set; }
        public string ImageURLFull { get; set; }
        public int TimeID { get; set; }
        public string TimeSignature { get; set; }
        public double Duration { get; set; }
        public bool HasRehearsalMix { get; set; }
        public ChartContentType ChartType { get; set; }

        public Chart ToChart()
        {
            // Sections are converted before the chart is built because the factory takes them as
            // its last argument.
            var sections = Sections.Select(s => s.ToSection()).ToList();
            var chart = Chart.StubPlaceholderChart(0, Version, Title, false, false, OriginalKeyID, OriginalKey,
                0, Artist, ImageURLFull, ImageURLThumb, Bpm, TimeID, TimeSignature, SongID, HasRehearsalMix, ChartType, sections);

            // LibraryID is not passed to the factory either, so it is set on the result afterward.
            chart.LibraryID = LibraryID;

            return chart;
        }

        public static Placeholder FromChart(Chart chart)
        {
            // Each Section becomes a new PlaceholderSection, so later edits to the placeholder's
            // sections do not touch the chart's sections.
            var sections = chart.Sections.Select(PlaceholderSection.FromSection).ToList();
            return new Placeholder
            {
                Album = chart.Album,
                Artist = chart.Artist,
                Bpm = chart.Bpm,
                Copyright = chart.Copyright,
                Ccli = chart.Ccli,
                ChartType = chart.ChartType,
                Duration = chart.Duration,
                HasRehearsalMix = chart.HasRehearsalMix,
                ImageURLFull = chart.ImageURLFull,
                ImageURLThumb = chart.ImageURLThumb,
                LibraryID = chart.LibraryID,
                OriginalKey = chart.OriginalKey,
                OriginalKeyID = chart.OriginalKeyID,
                Sections = sections,
                SongID = chart.SongID,
                TimeID = chart.TimeID,
                TimeSignature = chart.TimeSignature,
                Title = chart.Title,
                Version = chart.Version,
                Writers = chart.Writers
            };
        }
    }
}
