/*
 * Code-behind for a chart title view that keeps its binding context as a ChartViewModelBase and
 * forwards ellipse taps to its submenu toggle command. It also recomputes LeftGridWidth on each
 * layout pass. Taps rely on OnBindingContextChanged having stored the view model first.
 */
using System;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartTitleView
    {
        public ChartTitleView()
        {
            InitializeComponent();
        }

        private ChartViewModelBase _currentViewModel;
        private ChartViewModelBase _viewModel
        {
            get => _currentViewModel;
            set
            {
                // object.Equals treats two nulls as equal, so setting null again raises no
                // notification.
                if (object.Equals(_currentViewModel, value))
                    return;
                _currentViewModel = value;
                OnPropertyChanged(nameof(_viewModel));
            }
        }

        private double _leftGridWidth;
        public double LeftGridWidth
        {
            get
            {
                return _leftGridWidth;
            }
            private set
            {
                if (_leftGridWidth == value)
                    return;
                _leftGridWidth = value;
                OnPropertyChanged(nameof(LeftGridWidth));
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Phones get -1; other idioms copy _rightIconGrid's width from this layout pass.
            LeftGridWidth = Device.Idiom == TargetIdiom.Phone ? -1 : _rightIconGrid.Width;
            // Raises the notification even when the setter skipped an unchanged value.
            OnPropertyChanged(nameof(LeftGridWidth));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A context of another type throws InvalidCastException here; null is stored as null.
            _viewModel = (ChartViewModelBase)BindingContext;
        }

        private void Ellipse_Tapped(object sender, EventArgs e)
        {
            _viewModel.ToggleShowSubmenuCommand.Execute(null);
        }
    }
}
