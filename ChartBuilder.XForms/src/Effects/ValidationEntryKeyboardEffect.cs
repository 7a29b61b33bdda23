/*
 * Routing effect that asks for a specialised keyboard on an entry; its nested KeyboardType enum
 * offers only IpAddress.
 */
using ChartBuilder.Core.Enum;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Effects
{
    public class ValidationEntryKeyboardEffect : RoutingEffect
    {
        public ValidationEntryKeyboardEffect() : base("ChartBuilder.ValidationEntryKeyboardEffect")
        {
        }
        public KeyboardType Keyboard { get; set; }

        public enum KeyboardType
        {
            IpAddress
        }
    }
}
