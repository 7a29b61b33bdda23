using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Utility;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ChartBuilder.XForms.Utility
{
    public class FormsMeasuredChart : Chart, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isActive;
        public ObservableCollection<FormsMeasuredSection> MeasuredSections { get; set; }
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive)));
                }
            }
        }

        /// <summary>
        /// Does nothing when no sections have been measured. A null isLooping leaves every
        /// section's looping flag as it already is.
        /// </summary>
        public void UpdateHighlightedSection(int highlightSectionID, bool? isLooping)
        {
            if (MeasuredSections != null)
            {
                foreach (var section in MeasuredSections)
                {
                    section.UpdateHighlightedSection(highlightSectionID, isLooping);
                }
            }
        }

        public static FormsMeasuredChart MeasureChart(Chart chart, ChartCustomizations chartCustomizations, int highlightedSectionId, bool isLooping)
        {
            return MeasureChart<FormsMeasuredChart>(chart, chartCustomizations, highlightedSectionId, isLooping);
        }
        /// <summary>
        /// The generic form lets subclasses reuse the same measuring and get their own type back,
        /// since CopyTo builds whatever T is asked for.
        /// </summary>
        protected static T MeasureChart<T>(Chart chart, ChartCustomizations chartCustomizations, int highlightedSectionId, bool isLooping) where T : FormsMeasuredChart, new()
        {
            var measuredChart = chart.CopyTo<T>();

            var flattenedFormsMeasuredSections = new ObservableCollection<FormsMeasuredSection>();
            foreach (var section in chart.Sections)
            {
                if (section.ShouldShow(chartCustomizations))
                {
                    // An ID of 0 means no section is highlighted. Otherwise either ID may match: 7
                    // highlights a section whose ID is 3 but whose SetlistSongSectionID is 7.
                    var isHighlightedSection = highlightedSectionId != 0 && (highlightedSectionId == section.ID || highlightedSectionId == section.SetlistSongSectionID);
                    flattenedFormsMeasuredSections.Add(FormsMeasuredSection.FromSection(section, chartCustomizations, isHighlightedSection, isLooping));
                }
            }

            if (chartCustomizations.ChartLayout.Type == Core.Enum.ChartLayout.Paging)
            {
                var copyright = chart.ResolveCopyrightText(chartCustomizations);
                if (!string.IsNullOrWhiteSpace(copyright) && flattenedFormsMeasuredSections.Any())
                {
                    var copyrightSection = new FormsCopyrightSection(copyright);
                    flattenedFormsMeasuredSections.Add(copyrightSection);
                }
            }
            measuredChart.MeasuredSections = flattenedFormsMeasuredSections;
            return measuredChart;
        }
    }
}
