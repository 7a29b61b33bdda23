/*
 * Shows a chart-preferences panel whose binding context is a preferences view model taken from the
 * SimpleIoc container and loaded when the view is built. The parent binds ChartViewModel so the
 * panel can close the popover. Done saves the settings and Cancel reloads them. Tapping the
 * background closes every drop-down.
 */
using System;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class ChartPreferencesView : ContentView
    {
        private IChartPreferencesViewModel _viewModel;

        public ChartPreferencesView()
        {
            _viewModel = SimpleIoc.Default.GetInstance<IChartPreferencesViewModel>();
            _viewModel.InitializeAsync(null);
            BindingContext = _viewModel;
            InitializeComponent();
        }

        public IChartViewModel ChartViewModel
        {
            get => (IChartViewModel) GetValue(ChartViewModelProperty);
            set
            {
                // Skips SetValue and the change notice when the same view model is assigned again.
                if (Equals(ChartViewModel, value)) return;
                SetValue(ChartViewModelProperty, value);
                OnPropertyChanged();
            }
        }

        public void CloseDropDowns()
        {
            _chartLayoutsDropDown.IsOpen = false;
            _pdfChartLayoutsDropDown.IsOpen = false;
            _chartTypesDropDown.IsOpen = false;
            _chordDisplaysDropDown.IsOpen = false;
            _sectionTypesDropDown.IsOpen = false;
        }

        private void PopoverDoneButton_Clicked(object sender, EventArgs e)
        {
            // With no ChartViewModel bound, Done does nothing: the popover stays open and nothing
            // is saved.
            if (ChartViewModel != null)
            {
                ChartViewModel.IsPopoverMenuOpen = false;
                _viewModel.SaveSettings();
            }
        }

        private async void PopoverCancelButton_Clicked(object sender, EventArgs e)
        {
            if (ChartViewModel != null)
            {
                ChartViewModel.IsPopoverMenuOpen = false;
                // Reloading the stored settings replaces any unsaved edits in the preferences view
                // model.
                await _viewModel.InitializeAsync(null);
            }
        }

        private void DropDownBackground_Tapped(object sender, EventArgs e) => CloseDropDowns();
    }
}
