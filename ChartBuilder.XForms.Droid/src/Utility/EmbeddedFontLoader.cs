using System;
using System.IO;
using ChartBuilder.Core;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Utility
{
    public class EmbeddedFontLoader : global::Xamarin.Forms.IEmbeddedFontLoader
    {

        /// <summary>
        /// Attempts to load the font resource from disk.  If the font when attempting
        /// to load is not found, it will save it to disk for later loading.
        /// </summary>
        /// <returns>true, if the font was loaded or attempted to be loaded of the first time, false otherwise.</returns>
        /// <param name="font">Font.</param>
        public (bool, string) LoadFont(global::Xamarin.Forms.EmbeddedFont font)
        {
            var fontPath = System.IO.Path.Combine (
                FileSystem.AppDataDirectory,
                font.FontName);

            var fileInfo = new FileInfo (fontPath);

            if (fileInfo.Exists && fileInfo.Length == font.ResourceStream.Length) {
                return (true,fontPath);
            }

            try {
                using (var fileStream = File.Create (fontPath)) {
                    font.ResourceStream.CopyTo (fileStream);
                    return (true, fontPath);
                }
            } catch (Exception exc) {
                App.Logger().Error(exc, "Failed to load font file");
                // Unable to write font file to disk for Android to read later,
                // exit early and delete bad/corrupted copy
                File.Delete (fontPath);

            }

            return (false, null);
        }
    }
}
