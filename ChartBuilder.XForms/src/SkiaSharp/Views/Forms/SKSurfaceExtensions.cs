/*
 * Prepares a SkiaSharp surface for chart drawing. It clears the canvas, then scales it by the
 * caller's zoom times the screen density times the user's chart scale. When a left indent is
 * given, it also shifts the canvas left so the indent stays aligned as the zoom grows.
 * FormsApp.ChartCustomizations must already be set, because its ChartScale is read directly.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public static class SKSurfaceExtensions
    {
        public static void ApplyCanvasScale(this SKSurface surface, float scale = 1.0f, int leftPadding = 0)
        {
            var appliedScale = scale * (float) FormsApp.ScreenDensity * FormsApp.ChartCustomizations.ChartScale;

            SKCanvas canvas = surface.Canvas;
            canvas.Clear();
            canvas.Scale(appliedScale);
            if (leftPadding > 0)
            {
                //this messiness finds the correct distance to left-translate the canvas to account for the indent
                //the calculation here is to take the indent's size in dp, divide it (after multiplying by screen density)
                //by how wide the scaled picture will appear
                //(such that at 100% we move it left the expected amount, 
                //and at 150% zoom we move it left more because it will appear wider, etc)
                //and at the end sets to 0 if we're at the 100% zoom level
                double difference = (-((double)leftPadding / FormsApp.ScreenDensity) * (scale - 1));
                // Worked example: with leftPadding 30, density 2 and scale 1.5, difference is -(30
                // / 2) * 0.5 = -7.5, while scale 1 gives 0 and no visible shift.
                canvas.Translate((float)difference, 0);
            }
        }
    }
}
