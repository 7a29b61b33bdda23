/*
 * Wraps FFImageLoading for two tasks: it loads a PNG embedded in the ChartBuilder.Core assembly
 * and re-encodes it as a JPEG stream, and it finds a downloaded image's file in FFImageLoading's
 * disk cache.
 */
using ChartBuilder.Core.Interfaces;
using FFImageLoading;
using System.IO;
using System.Threading.Tasks;

namespace ChartBuilder.XForms.Services
{
    public class ImageCacheService : IImageCacheService
    {
        public Task<Stream> GetEmbeddedImageAsStreamAsync(string imageName)
        {
            imageName = $"resource://ChartBuilder.Core.Resources.{imageName}.png?assembly=ChartBuilder.Core";            
            // If LoadEmbeddedResource returns null, the method returns null instead of a Task, so
            // callers must check before awaiting.
            return ImageService.Instance.LoadEmbeddedResource(imageName)?.AsJPGStreamAsync(80);
        }

        public string GetPathIfExists(string imageURLThumb)
        {
            // The file name is the MD5 of the URL, a dot, and the cache duration in whole seconds;
            // with a 30-day duration this is "<md5>.2592000".
            string downloadFilePath = $"{ImageService.Instance.Config.MD5Helper.MD5(imageURLThumb)}.{(long)ImageService.Instance.Config.DiskCacheDuration.TotalSeconds}";
            string textValue = Path.Combine(ImageService.Instance.Config.DiskCachePath, downloadFilePath);
            // Returns null when no such file is cached.
            if (!File.Exists(textValue))
                textValue = null;

            return textValue;
        }
    }
}
