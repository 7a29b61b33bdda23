/*
 * A content view that turns any tap on it into both a Tapped event and an execution of a bindable
 * command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class TapCommandContentView : ContentView
    {
        /// <summary>
        /// Defaults to null, so taps only raise Tapped until a command is set.
        /// </summary>
        public static BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(TapCommandContentView), null, BindingMode.OneWay);

        public TapCommandContentView() {
            var singleTapGesture = new TapGestureRecognizer();
            singleTapGesture.Tapped += View_Tapped;
            GestureRecognizers.Add(singleTapGesture);
        }

        public event EventHandler Tapped;
        public ICommand TapCommand
        {
            get { return (ICommand)GetValue(TapCommandProperty); }
            set
            {
                // Skips unchanged values so no extra PropertyChanged fires; bindings call SetValue
                // directly and bypass this check.
                if (Equals(TapCommand, value)) return;
                SetValue(TapCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Subscribers to Tapped run first, then the command receives the view's BindingContext as
        /// its parameter.
        /// </summary>
        protected void View_Tapped(object sender, EventArgs e)
        {
            Tapped?.Invoke(this, e);
            TapCommand?.Execute(BindingContext);
        }

    }
}
