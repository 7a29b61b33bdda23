/*
 * Holds the text, foreground image and background image of one onboarding page; ImageSize is
 * computed on every read rather than stored.
 */
using FFImageLoading.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels
{
    public partial class Page
    {
        public string HeaderText { get; set; }

        public string DetailText { get; set; }

        public string ImageSource { get; set; }

        public double ImageSize => ResolveImageSize();

        public string BackgroundImageSource { get; set; }

        /// <summary>
        /// The onboarding picture is as high as the first-launch one: 212 on phones, 290 elsewhere.
        /// </summary>
        private static double ResolveImageSize() => Device.Idiom == TargetIdiom.Phone ? 212 : 290;
    }
}
