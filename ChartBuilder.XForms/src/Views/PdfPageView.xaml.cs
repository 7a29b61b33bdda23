/*
 * Hosts a compiled-XAML view and exposes its annotation drawing view through a read-only property.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Transformations;

namespace ChartBuilder.XForms.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class PdfPageView
  : CustomContentView
  {
    public PdfAnnotationDrawingView AnnotationsView { get => _annotationsView; }

    /// <summary>
    /// Builds the XAML-defined content when the view is constructed.
    /// </summary>
    public PdfPageView() => InitializeComponent();
	}
}
