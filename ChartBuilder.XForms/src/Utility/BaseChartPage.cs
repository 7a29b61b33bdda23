/*
 * Describes one page of a chart for display, either paged with left and right columns or scrolled
 * with a single list. Both kinds expose Sections, so callers can treat them alike. A paged page
 * joins its left and right sections into a new list on every read. A scrolled page returns an
 * empty collection when ScrollSections is null. ScrolledChartPage gets change notification from
 * the Fody attribute.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PropertyChanged;
using System;

namespace ChartBuilder.XForms.Utility
{
    public abstract class BaseChartPage
    {
        public int ContentID { get; set; }
        public int ChartID { get; set; }
        public int SetlistSongID { get; set; }
        public int? ChartIndex { get; set; }

        public int TotalPageCount { get; set; }
        public int PagePosition { get; set; }

        public event EventHandler<EventArgs> Disposed;

        public abstract ChartPageType ChartPageType { get; }
        public abstract ICollection<FormsMeasuredSection> Sections { get; }

        /// <summary>
        /// Only raises Disposed for listeners and releases nothing itself.
        /// </summary>
        internal void Dispose()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both default to true, and neither subclass shown here overrides them.
        /// </summary>
        public virtual bool SupportsAnnotations { get; } = true;
        public virtual bool SupportsUserSwipe { get; } = true;
    }

    public class PagedChartPage : BaseChartPage
    {
        public override ChartPageType ChartPageType => ChartPageType.Paged;

        public List<FormsMeasuredSection> LeftSections { get; set; }
        public List<FormsMeasuredSection> RightSections { get; set; }

        public override ICollection<FormsMeasuredSection> Sections => ResolveSectionList();

        /// <summary>
        /// Left sections come before right sections. Because a new list is built on every read,
        /// adding to or removing from it leaves LeftSections and RightSections unchanged.
        /// </summary>
        List<FormsMeasuredSection> ResolveSectionList()
        {
            List<FormsMeasuredSection> result = new List<FormsMeasuredSection>();
            if (LeftSections?.Count > 0)
            {
                result.AddRange(LeftSections);
            }
            if (RightSections?.Count > 0)
            {
                result.AddRange(RightSections);
            }
            return result;
        }
    }

    [AddINotifyPropertyChangedInterface]
    public class ScrolledChartPage : BaseChartPage
    {
        public override ChartPageType ChartPageType => ChartPageType.Scrolled;

        public string ChartFooter { get; set; }
        public ObservableCollection<FormsMeasuredSection> ScrollSections { get; set; }

        public bool IsChartPreview { get; set; }

        public bool IsAnnotating { get; set; }

        /// <summary>
        /// The empty fallback is made fresh on every read and never stored, so anything added to it
        /// is lost.
        /// </summary>
        public override ICollection<FormsMeasuredSection> Sections => ScrollSections ?? new ObservableCollection<FormsMeasuredSection>();
    }
}
