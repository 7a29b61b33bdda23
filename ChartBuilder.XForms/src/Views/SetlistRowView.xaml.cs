/*
 * Row view in which tapping the menu runs a bindable command for the row's item, while a second
 * bindable flag controls the menu's visibility; both setters store through the bindable properties
 * and notify only on real changes.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetlistRowView : TapCommandContentView
    {
        public ICommand MenuCommand
        {
            get
            {
                return (ICommand)GetValue(MenuCommandProperty);
            }
            set
            {
                // Equal values return early, so no SetValue runs and listeners get no duplicate
                // notification.
                if (object.Equals(MenuCommand, value))
                {
                    return;
                }
                SetValue(MenuCommandProperty, value);
                // Raised after SetValue so that handlers read the new value.
                OnPropertyChanged(nameof(MenuCommand));
            }
        }

        public bool IsMenuVisible
        {
            get
            {
                return (bool)GetValue(IsMenuVisibleProperty);
            }
            set
            {
                if (IsMenuVisible == value)
                {
                    return;
                }
                SetValue(IsMenuVisibleProperty, value);
                OnPropertyChanged(nameof(IsMenuVisible));
            }
        }

        public SetlistRowView()
        {
            InitializeComponent();
        }

        void Menu_Tapped(object sender, EventArgs e)
        {
            // The row's BindingContext is the command parameter, so one command shared by many
            // rows can tell which item was tapped; with no command set, the tap does nothing.
            MenuCommand?.Execute(BindingContext);
        }
    }
}
