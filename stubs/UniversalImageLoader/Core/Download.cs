// Stands in for Universal Image Loader's BaseImageDownloader: http(s) through HttpClient, file:// and plain paths from disk.
using System;
using System.IO;
using System.Net.Http;
using Android.Content;

namespace Com.Nostra13.Universalimageloader.Core.Download
{
    public interface IImageDownloader
    {
        Stream GetStream(string imageUri, object extra);
    }

    public class BaseImageDownloader : IImageDownloader
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        public BaseImageDownloader(Context context)
        {
        }

        public virtual Stream GetStream(string imageUri, object extra)
        {
            if (imageUri.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || imageUri.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var response = http.GetAsync(imageUri).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
            }
            if (imageUri.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                imageUri = new Uri(imageUri).LocalPath;
            // Any other uri opens as a path; the library rejects unknown schemes.
            return File.OpenRead(imageUri);
        }
    }
}
