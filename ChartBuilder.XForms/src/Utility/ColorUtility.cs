/*
 * Converts core colours to Forms colours and reads named colours from the application's resources.
 */
using ChartBuilder.XForms.Extensions;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Utility
{
    public static class ColorUtility
    {
        public static Color ToFormsColor(
            this Core.Color color)
        {
            // Each component is cast to int, dropping any fraction, and FromRgb reads the three
            // values on a 0–255 scale.
            return Color.FromRgb((int)color.R, (int)color.G, (int)color.B);
        }

        public static Color GetFromResource(string colorName)
        {
            // This default is returned when the name is missing, the lookup throws, or the
            // resource is neither a ColorReference nor a Color; a thrown lookup is logged as a
            // warning.
            var xamarinColor = new Color();

            try
            {
                var colorRef = Xamarin.Forms.Application.Current.Resources[colorName];

                if (colorRef is ColorReference a)
                {
                    xamarinColor = a.Color;
                }
                else if (colorRef is Color b)
                {
                    xamarinColor = b;
                }
            }
            catch
            {
                Core.App.Logger().Warn("Unable to get color " + colorName);
            }


            return xamarinColor;
        }
    }
}
