// Stands in for Universal Image Loader's BaseImageDecoder: decodes the bytes with BitmapFactory.
using Android.Graphics;

namespace Com.Nostra13.Universalimageloader.Core.Decode
{
    public interface IImageDecoder
    {
        Bitmap Decode(byte[] bytes);
    }

    public class BaseImageDecoder : IImageDecoder
    {
        public BaseImageDecoder(bool loggingEnabled)
        {
        }

        public virtual Bitmap Decode(byte[] bytes) => BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
    }
}
