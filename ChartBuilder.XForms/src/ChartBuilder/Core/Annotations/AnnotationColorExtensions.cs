/*
 * Maps an AnnotationColor to a Xamarin.Forms Color by picking a fixed hex string for each case and
 * parsing it once at the end with Color.FromHex.
 */
using Xamarin.Forms;

namespace ChartBuilder.Core.Annotations
{
    using Color = Xamarin.Forms.Color;

    public static class AnnotationColorExtensions
    {
        public static Color ToFormsColor(this AnnotationColor color)
        {
            string hex;

            switch (color)
            {
                case AnnotationColor.Orange:
                    hex = "#FF7B30";
                    break;
                case AnnotationColor.Yellow:
                    hex = "#FFE730";
                    break;
                case AnnotationColor.Green:
                    hex = "#6FED74";
                    break;
                case AnnotationColor.Blue:
                    hex = "#5790FF";
                    break;
                case AnnotationColor.Purple:
                    hex = "#D357FF";
                    break;
                // Any enum value without its own case, including an integer cast to
                // AnnotationColor, falls back to this default hex.
                default:
                    hex = "#FF3B30";
                    break;
            }

            return Color.FromHex(hex);
        }
    }
}
