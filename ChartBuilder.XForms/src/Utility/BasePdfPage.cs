/*
 * Shared base for PDF-backed chart pages. It holds the PDF identifier and the annotation flag, and
 * turns off user swiping.
 */
using PropertyChanged;

namespace ChartBuilder.XForms.Utility
{
	[AddINotifyPropertyChangedInterface]
	public abstract class BasePdfPage : BaseChartPage
	{
        public int PdfID { get; set; }

        public bool IsAnnotating { get; set; }

        public override bool SupportsUserSwipe { get; } = false;
	}
}
