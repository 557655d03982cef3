// Stands in for Android.Graphics.Bitmap and BitmapFactory: a size and the encoded image it came from, no pixels.
// Scaling and rotating change the size only; Compress writes the encoded bytes the bitmap came from.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.Res;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        public enum Config
        {
            Argb8888
        }

        public enum CompressFormat
        {
            Jpeg,
            Png
        }

        internal Bitmap(int width, int height, byte[] encoded)
        {
            Width = width;
            Height = height;
            Encoded = encoded;
        }

        public int Width { get; }

        public int Height { get; }

        internal byte[] Encoded { get; set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height, null);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            bool quarterTurn = m != null && Math.Abs(m.Rotation) % 180 == 90;
            // x and y are ignored and any angle other than a quarter turn keeps the size, while
            // Android grows it to the rotated bounds; the source's encoded bytes are kept whole,
            // not cropped or turned.
            return new Bitmap(quarterTurn ? height : width, quarterTurn ? width : height, source.Encoded);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(dstWidth, dstHeight, src.Encoded);

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // A bitmap made by CreateBitmap has no encoded bytes, so it cannot be compressed here,
            // unlike on Android.
            if (Encoded == null)
                return false;
            // format and quality are ignored: the original bytes are written unchanged.
            stream.Write(Encoded, 0, Encoded.Length);
            return true;
        }
    }

    public static class BitmapFactory
    {
        // Reads the size from a PNG or JPEG header; anything else does not decode (null), as on Android.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var b = new byte[length];
            Array.Copy(data, offset, b, 0, length);
            if (length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return new Bitmap(BigEndian(b, 16, 4), BigEndian(b, 20, 4), b);
            if (length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                for (int i = 2; i + 9 < length && b[i] == 0xFF; i += 2 + BigEndian(b, i + 2, 2))
                {
                    byte marker = b[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return new Bitmap(BigEndian(b, i + 7, 2), BigEndian(b, i + 5, 2), b);
                }
            }
            return null;
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                var bytes = ms.ToArray();
                return DecodeByteArray(bytes, 0, bytes.Length);
            }
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        // Sets the options' full size; with InJustDecodeBounds returns no bitmap, else one InSampleSize times smaller.
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var bitmap = DecodeStream(stream);
            if (bitmap == null || opts == null)
                return bitmap;
            // Always the full size, whereas Android gives the sampled size when InJustDecodeBounds
            // is false.
            opts.OutWidth = bitmap.Width;
            opts.OutHeight = bitmap.Height;
            int sample = Math.Max(1, opts.InSampleSize);
            return opts.InJustDecodeBounds ? null : new Bitmap(bitmap.Width / sample, bitmap.Height / sample, bitmap.Encoded);
        }

        // Finds the app's Resources/drawable*/NAME.* image embedded in the app assembly.
        public static Bitmap DecodeResource(Resources res, int id)
        {
            string name = AndroidHost.ResourceName(id)?.Split('/').Last();
            string logical = AndroidHost.EmbeddedNames().FirstOrDefault(n => n.StartsWith("Resources/drawable")
                && System.IO.Path.GetFileNameWithoutExtension(n).Equals(name, StringComparison.OrdinalIgnoreCase));
            if (logical == null)
                return null;
            using (var s = AndroidHost.OpenEmbedded(logical))
                return DecodeStream(s);
        }

        static int BigEndian(byte[] b, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++)
                v = v << 8 | b[at + i];
            return v;
        }
    }
}
