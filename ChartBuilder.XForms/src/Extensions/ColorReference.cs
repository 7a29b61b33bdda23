/*
 * Wraps a Forms Color in a mutable, observable holder so bindings can follow colour changes; it
 * starts as Transparent and converts implicitly to Color wherever a plain Color is expected.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Extensions
{
    public class ColorReference : INotifyPropertyChanged
    {
        public Color Color
        {
            get => color;
            set
            {
                // PropertyChanged is raised only on a real change, so assigning the same colour
                // again causes no binding updates.
                if (color == value)
                    return;

                color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public static implicit operator Color(ColorReference colorReference) => colorReference.Color;

        Color color = Color.Transparent;
    }
}
