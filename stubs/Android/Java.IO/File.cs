// Stands in for Java.IO.File (a path) and Java.IO.IOException.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Unlike Java's getAbsolutePath, this stub also collapses "." and ".." segments.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }

    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message) : base(message) { }
    }
}
