/*
 * A chart page shown in place of chart content and built from a Chart domain object. Its sections
 * are measured fresh from the chart on every read. SongInfo joins tempo, time signature and key
 * into labelled lines and skips any empty value. The unlock and request commands are set by
 * whoever builds the page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Utility;
using PropertyChanged;

namespace ChartBuilder.XForms.Utility
{
	[AddINotifyPropertyChangedInterface]
	public class PlaceholderChartPage : BaseChartPage
	{
		public override ChartPageType ChartPageType => ChartPageType.Placeholder;

        public Chart Chart { get; set; }

        public string ChartKey { get; set; }

        public decimal ChartBpm { get; set; }

        public string ChartTimeSignature { get; set; }

        public string SongInfo { get => ResolveSongInfo(); }

        public ICommand UnlockChartCommand { get; set; }

        public ICommand RequestChartCommand { get; set; }

        /// <summary>
        /// This getter-only property has no initializer, so annotation support is always false
        /// here.
        /// </summary>
        public override bool SupportsAnnotations { get; }

        public override ICollection<FormsMeasuredSection> Sections => ResolveChartSections();

        /// <summary>
        /// Builds a new list on every Sections read, measuring each chart section with the app-wide
        /// customizations. A missing chart or a null section list gives an empty list.
        /// </summary>
        private List<FormsMeasuredSection> ResolveChartSections()
		{
            var sections = new List<FormsMeasuredSection>();
            if (Chart?.Sections == null)
            {
                return sections;
            }

            foreach(var s in Chart.Sections)
			{
                sections.Add(FormsMeasuredSection.FromSection(s, FormsApp.ChartCustomizations, false, false));
			}

            return sections;
        }

        private string ResolveSongInfo()
        {
            string songInfo = string.Empty;
            if (Chart != null)
            {
                // Each value is added only when non-empty, and a null Chart gives an empty string.
                // Example: a non-empty tempo string, signature "4/4" and an empty key give two
                // labelled lines, each ending in a newline, with no key line.
                string tempoString = ChartBpm.ToBpmString(true);
                songInfo += string.IsNullOrEmpty(tempoString) ? "" : $"{AppResources.TempoText}: {tempoString}" + Environment.NewLine;
                songInfo += string.IsNullOrEmpty(ChartTimeSignature) ? "" : $"{AppResources.TimeSignatureText}: {ChartTimeSignature}" + Environment.NewLine;
                songInfo += string.IsNullOrEmpty(ChartKey) ? "" : $"{AppResources.KeyText}: {ChartKey}";
            }

            return songInfo;
        }
    }
}
