// Stands in for Universal Image Loader's disk cache (IDiskCache, UnlimitedDiscCache, HashCodeFileNameGenerator):
// downloaded image bytes kept as files in the cache folder, named by the uri's Java hash code.
using System.IO;

namespace Com.Nostra13.Universalimageloader.Cache.Disc
{
    public interface IDiskCache
    {
        byte[] Get(string imageUri);
        void Save(string imageUri, byte[] bytes);
        bool Remove(string imageUri);
        void Clear();
    }
}

namespace Com.Nostra13.Universalimageloader.Cache.Disc.Naming
{
    public interface IFileNameGenerator
    {
        string Generate(string imageUri);
    }

    public class HashCodeFileNameGenerator : IFileNameGenerator
    {
        // Java's String.hashCode.
        public string Generate(string imageUri)
        {
            int hash = 0;
            foreach (char c in imageUri)
                hash = unchecked(31 * hash + c);
            return hash.ToString();
        }
    }
}

namespace Com.Nostra13.Universalimageloader.Cache.Disc.Impl
{
    using Com.Nostra13.Universalimageloader.Cache.Disc.Naming;

    public class UnlimitedDiscCache : IDiskCache
    {
        readonly string dir;
        readonly IFileNameGenerator names = new HashCodeFileNameGenerator();

        public UnlimitedDiscCache(Java.IO.File cacheDir)
        {
            dir = cacheDir.AbsolutePath;
        }

        string PathOf(string imageUri) => Path.Combine(dir, names.Generate(imageUri));

        /// <summary>
        /// Get returns the file's bytes or null, where the library's disk cache returns the File
        /// itself; Save takes bytes and returns nothing, not a stream and a success flag.
        /// </summary>
        public byte[] Get(string imageUri)
        {
            string path = PathOf(imageUri);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void Save(string imageUri, byte[] bytes)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(PathOf(imageUri), bytes);
        }

        public bool Remove(string imageUri)
        {
            string path = PathOf(imageUri);
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }

        public void Clear()
        {
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir))
                    File.Delete(file);
        }
    }
}
