// Stands in for Android.Content.Res.AssetManager: files under DalveTia/Assets, embedded in the app
// assembly as "Assets/<path>".
using System.IO;
using Android.App;

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName)
        {
            var s = AndroidHost.OpenEmbedded("Assets/" + fileName.Replace('\\', '/'));
            if (s == null)
                throw new FileNotFoundException(fileName);
            return s;
        }
    }

    public class Configuration : Java.Lang.Object
    {
    }
}
