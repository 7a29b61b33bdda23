/*
 * Renders every page of a PDF file to a PNG on disk with Android's PdfRenderer and returns the
 * written paths in page order. Each page is opened, drawn onto a white bitmap at the page's own
 * size, compressed to PNG in memory and then written to the destination folder. The bitmap and
 * page are released after each page, and the renderer once all pages are done.
 */
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Graphics.Pdf;
using Android.OS;
using ChartBuilder.Core.Interfaces;
using Java.IO;

namespace ChartBuilder.XForms.Droid.Services
{
    public class PdfProcessorService : IPdfProcessorService
    {
        /// <summary>
        /// Generates the PNG images for each page of the PDF, returning a collection of image file paths for downstream processing.
        /// Format of images is Prefix-Page-WidthxHeight.png.
        /// </summary>
        /// <param name="pdf">Pdf.</param>
        /// <param name="outputPrefix">Output prefix.</param>
        /// <param name="destination">Destination.</param>
        public IEnumerable<string> GetGeneratedImagesFromPdf(string pdf, string outputPrefix, string destination)
        {
            var images = new List<string>();

            var renderer = new PdfRenderer(ParcelFileDescriptor.Open(new Java.IO.File(pdf), ParcelFileMode.ReadOnly));  

            try
            {
            for (var i = 0; i < renderer.PageCount; i++)
            {
                // PdfRenderer allows only one open page at a time, so the finally below closes
                // this page before the next OpenPage.
                PdfRenderer.Page page = renderer.OpenPage(i); 

                Bitmap bitmap = null;
                try
                {
                bitmap = Bitmap.CreateBitmap(page.Width, page.Height, Bitmap.Config.Argb8888);
                // Filling with white first makes transparent areas of the page come out white
                // instead of transparent.
                bitmap.EraseColor(Color.White);
                page.Render(bitmap, null, null, PdfRenderMode.ForDisplay);

                using (var ms = new MemoryStream())
                {
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, ms);
                    var bitmapData = ms.ToArray();

                    // Page index is zero-based, so prefix "chart" with a 612x792 first page gives
                    // "chart-0-612x792.png".
                    var filename = $"{outputPrefix}-{i}-{page.Width}x{page.Height}.png";

                    var imgFilePath = System.IO.Path.Combine(destination, filename);

                    // FileMode.Create overwrites an existing file of the same name.
                    using (var fs = new FileStream(imgFilePath, FileMode.Create))
                    {
                        fs.Write(bitmapData, 0, bitmapData.Length);
                    }

                    images.Add(imgFilePath);
                }
                }
                finally
                {
                    // The bitmap stays null if CreateBitmap throws, hence the null check.
                    bitmap?.Recycle();

                page.Close();                           
                }
            }
            }
            finally
            {
                renderer.Close();
            }

            return images;
        }
    }
}
