/*
 * Markup extension that chooses between two XAML values by device width, then converts the chosen
 * value to the type of the target property. The width is read once, in device-independent units,
 * and compared with the numeric value of a Breakpoint.
 */
using System;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Extensions
{
    public class OnScreenSizeExtension : IMarkupExtension
    {
        public object DefaultValue { get; set; }
        public object ScreenSizeValue { get; set; }
        public Breakpoint ScreenSizeBreakPoint { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (DefaultValue == null && ScreenSizeValue == null)
            {
                throw new XamlParseException("OnScreenSizeExtension requires a non-null value to be specified for both the upper and lower bounds.");
            }
            var p = serviceProvider?.GetService<IProvideValueTarget>() ?? throw new ArgumentException();

            BindableProperty bindableProperty;
            PropertyInfo propertyInfo = null;
            // Inside a Style Setter the target object is the Setter itself, so the property comes
            // from setter.Property; otherwise the target is either a BindableProperty or a plain
            // PropertyInfo.
            if (p.TargetObject is Setter setter)
            {
                bindableProperty = setter.Property;
            }
            else
            {
                bindableProperty = p.TargetProperty as BindableProperty;
                propertyInfo = p.TargetProperty as PropertyInfo;
            }
            var targetType = bindableProperty?.ReturnType ?? propertyInfo?.PropertyType;
            if (targetType == null) throw new InvalidOperationException("Could not determine the property type to provide the value.");

            var val = OnScreenSize(ScreenSizeBreakPoint) ? ScreenSizeValue : DefaultValue;
            return val.ConvertTo(targetType, bindableProperty);
        }

        /// <summary>
        /// Computed once, when the class is first used, so later display changes are not picked up;
        /// a 1080-pixel-wide display at density 2.625 gives about 411.4.
        /// </summary>
        static double DeviceWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

        public static bool OnScreenSize(Breakpoint breakpoint)
        {
            // A width at or below the breakpoint counts as small: 411.4 against a breakpoint whose
            // value is 600 selects ScreenSizeValue.
            return DeviceWidth <= (int)breakpoint;
        }
    }
}
