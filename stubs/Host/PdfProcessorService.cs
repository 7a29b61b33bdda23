// Stand-in for the Android head's PDF renderer (ChartBuilder.XForms.Droid): pdftoppm (Debian's poppler-utils) draws each page; without it, each page is a blank image of the page's size.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ChartBuilder.Core;
using ChartBuilder.Core.Interfaces;
using SkiaSharp;

namespace ChartBuilder.Host
{
    public class PdfProcessorService : IPdfProcessorService
    {
        // One PNG a page, at 72 dpi as the phone renders it, named Prefix-Page-WidthxHeight.png.
        public IEnumerable<string> GetGeneratedImagesFromPdf(string pdf, string outputPrefix, string destination)
        {
            var pages = Render(pdf) ?? BlankPages(pdf);
            var images = new List<string>();
            for (var i = 0; i < pages.Count; i++)
            {
                using (var bitmap = SKBitmap.Decode(pages[i]))
                {
                    var imgFilePath = Path.Combine(destination, $"{outputPrefix}-{i}-{bitmap.Width}x{bitmap.Height}.png");
                    File.WriteAllBytes(imgFilePath, pages[i]);
                    images.Add(imgFilePath);
                }
            }
            return images;
        }

        private static List<byte[]> Render(string pdf)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("pdftoppm", $"-png -r 72 \"{pdf}\" \"{Path.Combine(folder.FullName, "page")}\"") { RedirectStandardError = true }))
                {
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        return null;
                }
                return folder.GetFiles("page-*.png").OrderBy(f => f.Name.Length).ThenBy(f => f.Name).Select(f => File.ReadAllBytes(f.FullName)).ToList();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                App.Logger().Warn("pdftoppm not found: PDF pages are blank");
                return null;
            }
            finally
            {
                folder.Delete(true);
            }
        }

        // White pages of each page's MediaBox size (in points).
        private static List<byte[]> BlankPages(string pdf)
        {
            var text = Encoding.Latin1.GetString(File.ReadAllBytes(pdf));
            return Regex.Matches(text, @"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]").Cast<Match>().Select(m =>
            {
                var width = (int)Math.Round(Math.Abs(double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) - double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)));
                var height = (int)Math.Round(Math.Abs(double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture) - double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)));
                using (var bitmap = new SKBitmap(Math.Max(width, 1), Math.Max(height, 1)))
                {
                    bitmap.Erase(SKColors.White);
                    return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
                }
            }).ToList();
        }
    }
}
