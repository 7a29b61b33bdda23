using System;
using System.ComponentModel;
using ChartBuilder.Core;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    ///<summary>
    /// The ChartSettingsView contains chart settings such as Fret lines, Languages, and Selecting other chart types.
    ///</summary>
    public partial class ChartSettingsView : ContentView
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ChartBuilder.XForms.Views.ChartSettingsView"/> class.
        /// </summary>
        public ChartSettingsView()
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(_fretList, new DataTemplate(CreateFretButton));
            BindableLayout.SetItemTemplate(_fretKeyList, CreateFretKeyTemplate());
            BindableLayout.SetItemTemplate(_languagesList, CreateLanguageTemplate());
        }

        #region Bindings
        ///<summary>
        /// The Bindable Property that links this View to a Chart Builder View Model.
        ///</summary>
        public static BindableProperty ChartViewModelProperty = BindableProperty.Create(nameof(ChartViewModel), typeof(IChartViewModel), typeof(ChartSettingsView));

        /// <summary>
        /// Gets or sets the <see cref="IChartViewModel"/> this view is bound to.
        /// </summary>
        /// <value>The view model.</value>
        public IChartViewModel ChartViewModel
        {
            get { return (IChartViewModel)GetValue(ChartViewModelProperty); }
            set
            {
                if (Equals(ChartViewModel, value)) return;

                SetValue(ChartViewModelProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        ///<summary>
        /// Closes the 3 drop downs on the chart settings.
        ///</summary>   
        public void CloseDropDowns()
        {
            _chartSelectionDropDown.IsOpen = false;
            _annotationsDropDown.IsOpen = false;
            _arrangmentsDropDown.IsOpen = false;
        }

        private void PopoverDoneButton_Clicked(object sender, EventArgs e)
        {
            if (ChartViewModel != null)
            {
                if (BindingContext is ChartSettingsViewModel settingsViewModel)
                {
                    settingsViewModel.SaveSettings();
                }

                ChartViewModel.IsPopoverMenuOpen = false;
            }
        }

        private void DropDownBackground_Tapped(object sender, EventArgs e)
        {
            CloseDropDowns();
        }

        private void CheckForChartUpdatesButton_Clicked(object sender, EventArgs e)
        {
            if (ChartViewModel != null && BindingContext is ChartSettingsViewModel settingsViewModel)
            {
                settingsViewModel.CheckForChartUpdates();
                ChartViewModel.IsPopoverMenuOpen = false;
            }
        }
    }
}
