/*
 * A PDF chart page whose content is a list of PDF view models, and which exposes its song sections
 * through the base Sections property.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.XForms.Utility
{
	public class ScrolledPdfPage : BasePdfPage
	{
        public override ChartPageType ChartPageType => ChartPageType.ScrolledPdf;

        public ObservableCollection<ViewModels.PdfViewModel> PdfViewModels { get; set; }

        public List<FormsMeasuredSection> SongSections { get; set; }

		/// <summary>
		/// A null SongSections gives a new empty list on each read, so callers never get null.
		/// </summary>
		public override ICollection<FormsMeasuredSection> Sections => SongSections ?? new List<FormsMeasuredSection>();
    }
}
