/*
 * Holds a bindable add command and a setlist flag for song views; a tap on the add control runs
 * the command with the view's BindingContext as its parameter.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public abstract class SongView : TapCommandContentView
    {
        public static BindableProperty AddCommandProperty = BindableProperty.Create(nameof(AddCommand), typeof(ICommand), typeof(SongView));
        public ICommand AddCommand
        {
            get { return (ICommand)GetValue(AddCommandProperty); }
            set
            {
                // Bindings write through SetValue directly, so this equality guard only applies
                // when code assigns the property.
                if (object.Equals(AddCommand, value))
                    return;
                SetValue(AddCommandProperty, value);
                OnPropertyChanged(nameof(AddCommand));
            }
        }

        /// <summary>
        /// Defaults to false, so adding stays off until the flag is bound or set true.
        /// </summary>
        public static BindableProperty CanAddToSetlistProperty = BindableProperty.Create(nameof(CanAddToSetlist), typeof(bool), typeof(SongView), default(bool));
        public bool CanAddToSetlist
        {
            get { return (bool)GetValue(CanAddToSetlistProperty); }
            set
            {
                if (CanAddToSetlist == value)
                    return;
                SetValue(CanAddToSetlistProperty, value);
                OnPropertyChanged(nameof(CanAddToSetlist));
            }
        }

        protected void Add_Tapped(object sender, EventArgs e)
        {
            // When no command is bound, the tap does nothing.
            AddCommand?.Execute(BindingContext);
        }
    }
}
