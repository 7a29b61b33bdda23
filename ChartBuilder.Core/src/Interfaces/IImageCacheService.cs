/*
 * Loads embedded images as streams and returns a cached image's path if one exists.
 */
using System.IO;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Interfaces
{
    public interface IImageCacheService
    {
        Task<Stream> GetEmbeddedImageAsStreamAsync(string placeholderName);
        string GetPathIfExists(string imageURLThumb);
    }
}
