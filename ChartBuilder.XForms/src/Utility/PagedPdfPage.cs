/*
 * A PDF chart page holding a single PDF view model, plus the song sections it exposes through
 * Sections.
 */
using System.Collections.Generic;
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.Utility
{
	public class PagedPdfPage : BasePdfPage
	{
        public override ChartPageType ChartPageType => ChartPageType.PagedPdf;

        public PdfViewModel PdfViewModel { get; set; }

        public List<FormsMeasuredSection> SongSections { get; set; }

        /// <summary>
        /// A null SongSections yields a new empty list on each read.
        /// </summary>
        public override ICollection<FormsMeasuredSection> Sections => SongSections ?? new List<FormsMeasuredSection>();
	}
}
