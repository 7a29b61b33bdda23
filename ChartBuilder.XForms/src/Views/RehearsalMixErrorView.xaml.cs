/*
 * A Frame subclass whose constructor builds its content from the paired XAML markup.
 */
using ChartBuilder.XForms.ViewModels;

using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
  public partial class RehearsalMixErrorView : Frame
  {
    public RehearsalMixErrorView()
    {
      InitializeComponent();
    }
  }
}
