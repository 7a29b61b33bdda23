/*
 * XAML markup extension that turns a resource file name into an image value, optionally picking a
 * language- and theme-specific variant by inserting prefixes into the embedded resource name. The
 * ImageType decides the kind of result: an ImageSource for PNG, an SvgImageSource for SVG, or a
 * plain path string for Lottie. Any other ImageType returns null.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using FFImageLoading.Svg.Forms;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Extensions
{
    [ContentProperty(nameof(Source))]
    public class ImageSourceExtension : IMarkupExtension
    {
        public string Source { get; set; }
        public bool ApplyLanguagePrefix { get; set; }
        public bool ApplyThemePrefix { get; set; }
        public ImageType ImageType { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            // A prefix that is not requested stays null and vanishes from the interpolated names;
            // with language "de" and the light theme, "icon.png" becomes
            // "ChartBuilder.Core.Resources.de.light.icon.png".
            string langPrefix = null;

            if(ApplyLanguagePrefix)
            {
                // The language comes from the ISystemInfoProvider registered in SimpleIoc, and its
                // BasicSystemInfo must be a TokenSystemInfo for the cast to succeed.
                var str = SimpleIoc.Default.GetInstance<ISystemInfoProvider>();
                langPrefix = $".{((TokenSystemInfo)str.BasicSystemInfo).Language}";
            }

            string themePrefix = null;
            if(ApplyThemePrefix)
            {
                themePrefix = $".{(FormsApp.CurrentTheme == ChartBuilder.Core.Enum.ApplicationTheme.Light ? "light" : "dark")}";
            }

            object outPath = null;
            switch(ImageType)
            {
                case ImageType.Png:
                    // Off Android, if a file exists at the prefixed resource name, the bare Source
                    // is loaded from file; otherwise the English embedded resource, with the same
                    // theme prefix, is used. Android always loads the language-specific embedded
                    // resource.
                    if (DeviceInfo.Platform != DevicePlatform.Android)
                    {
                        if (File.Exists($"ChartBuilder.Core.Resources{langPrefix}{themePrefix}.{Source}"))
                            outPath = ImageSource.FromFile(Source);
                        else
                            outPath = ImageSource.FromResource($"ChartBuilder.Core.Resources.en{themePrefix}.{Source}", typeof(AppResources).Assembly);
                    }
                    else
                    {
                        outPath = ImageSource.FromResource($"ChartBuilder.Core.Resources{langPrefix}{themePrefix}.{Source}", typeof(AppResources).Assembly);
                    }
                    break;
                case ImageType.Svg:
                    outPath = SvgImageSource.FromResource($"ChartBuilder.Core.Resources{langPrefix}{themePrefix}.{Source}", typeof(AppResources).Assembly, 0, 0, true, null);
                    break;
                case ImageType.Lottie:
                    // Lottie receives a path string rooted at "Resources" instead of an image
                    // source object, without the ChartBuilder.Core part of the name.
                    outPath = $"Resources{langPrefix}{themePrefix}.{Source}";
                    break;
            }

            return outPath;
        }
    }
}
