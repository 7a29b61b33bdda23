// Stand-in for FFImageLoading's ImageService: keeps the configuration and loads embedded images; downloading and caching are the platform renderers' work, which has no place here.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Config;
using FFImageLoading.Work;
using SkiaSharp;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Configuration Config { get; private set; } = new Configuration();

        public void Initialize(Configuration configuration)
        {
            Config = configuration;
        }

        /// <summary>
        /// Takes "resource://Name?assembly=AssemblyName" or a plain resource name of a loaded assembly.
        /// </summary>
        public TaskParameter LoadEmbeddedResource(string resourceUri)
        {
            var name = resourceUri.StartsWith("resource://") ? resourceUri.Substring("resource://".Length) : resourceUri;
            string assemblyName = null;
            var query = name.IndexOf("?assembly=", StringComparison.Ordinal);
            if (query >= 0)
            {
                assemblyName = name.Substring(query + "?assembly=".Length);
                name = name.Substring(0, query);
            }

            return new TaskParameter(() =>
            {
                var assemblies = assemblyName != null
                    ? new[] { Assembly.Load(new AssemblyName(assemblyName)) }
                    : AppDomain.CurrentDomain.GetAssemblies();
                var stream = assemblies.Where(a => !a.IsDynamic).Select(a => a.GetManifestResourceStream(name)).FirstOrDefault(s => s != null);
                return stream ?? throw new FileNotFoundException("Embedded resource not found", resourceUri);
            });
        }
    }

    public static class TaskParameterExtensions
    {
        /// <summary>
        /// Decodes the image and encodes it again as JPEG at the given quality (0-100).
        /// </summary>
        public static Task<Stream> AsJPGStreamAsync(this TaskParameter parameters, int quality = 90)
        {
            return Task.Run<Stream>(() =>
            {
                using (var source = parameters.OpenStream())
                using (var bitmap = SKBitmap.Decode(source))
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    return new MemoryStream(data.ToArray());
                }
            });
        }
    }
}

namespace FFImageLoading.Work
{
    /// <summary>
    /// A transformation a renderer applies to a loaded image.
    /// </summary>
    public interface ITransformation
    {
    }

    public class TaskParameter
    {
        internal TaskParameter(Func<Stream> openStream)
        {
            OpenStream = openStream;
        }

        internal Func<Stream> OpenStream { get; }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
        public bool ClearMemoryCacheOnOutOfMemory { get; set; }
        public bool ExecuteCallbacksOnUIThread { get; set; }
        public bool TryToReadDiskCacheDurationFromHttpHeaders { get; set; }
        public int HttpReadTimeout { get; set; } = 30;
        public TimeSpan DiskCacheDuration { get; set; } = TimeSpan.FromDays(30);
        public string DiskCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "FFImageLoading");
        public MD5Helper MD5Helper { get; set; } = new MD5Helper();
    }

    public class MD5Helper
    {
        /// <summary>
        /// The lower-case hex MD5 of the UTF-8 text: the name of a cached file.
        /// </summary>
        public string MD5(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
