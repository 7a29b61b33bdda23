/*
 * Base view that gives subclasses three bindable properties: a command, its parameter and a busy
 * flag. Each CLR wrapper reads its BindableProperty, skips the write when the new value is equal,
 * then sets it and raises PropertyChanged under the property's own name. Every change to the busy
 * flag, whether it comes from a binding or from the setter, goes through the static
 * OnIsBusyChanged callback and then into the virtual OnCommandBusyChanged hook.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class CommandView : ContentView
    {
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                if (Equals(Command, value)) return;

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set
            {
                if (Equals(CommandParameter, value)) return;

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public bool CommandIsBusy
        {
            get { return (bool)GetValue(CommandIsBusyProperty); }
            set
            {
                if (CommandIsBusy == value) return;

                SetValue(CommandIsBusyProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Empty by default. Subclasses override it to react to busy-state changes, for example by
        /// disabling input.
        /// </summary>
        protected virtual void OnCommandBusyChanged() { }

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(Object), typeof(CommandView));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof(ICommand), typeof(CommandView));

        public static readonly BindableProperty CommandIsBusyProperty =
            BindableProperty.Create("CommandIsBusy", typeof(bool), typeof(CommandView), propertyChanged:OnIsBusyChanged);

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as CommandView;

            view.OnCommandBusyChanged();
        }
    }
}
