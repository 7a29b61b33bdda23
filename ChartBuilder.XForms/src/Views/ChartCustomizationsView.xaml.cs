/*
 * Resolves an uncached customizations view model from the IoC container as its binding context and
 * exposes a bindable ChartViewModel supplied by the parent. The popover's done button saves
 * settings through its own view model and then closes the popover on the chart view model.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ChartCustomizationsView : ContentView
  {
    // Members
    private IChartCustomizationsViewModel _viewModel;


    // Constructor
    public ChartCustomizationsView()
    {
      // Get an instance of the view model
      _viewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IChartCustomizationsViewModel>();
      // Set before InitializeComponent so XAML bindings find the view model when created.
      BindingContext = _viewModel;

      // Initialize the view
      InitializeComponent();
    }


    // Public properties
    public static BindableProperty ChartViewModelProperty =
      BindableProperty.Create("ChartViewModel", typeof(IChartViewModel), typeof(ChartCustomizationsView), null, BindingMode.OneWay);
    public IChartViewModel ChartViewModel
    {
      get { return (IChartViewModel)GetValue(ChartViewModelProperty); }
      set
      {
        // Equal values return early, raising no change notification.
        if (Equals(ChartViewModel, value)) { return; }

        SetValue(ChartViewModelProperty, value);
        OnPropertyChanged(nameof(ChartViewModel));
      }
    }


    // Event handlers
    private void PopoverDoneButton_Clicked(object sender, EventArgs e)
    {
      // Without a bound chart view model, settings are neither saved nor the popover closed.
      if (ChartViewModel != null)
      {
        _viewModel.SaveSettings();
        ChartViewModel.IsPopoverMenuOpen = false;
      }
    }
  }
}
