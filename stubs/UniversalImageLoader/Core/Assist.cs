// Stands in for Universal Image Loader's Assist and Listener namespaces (the app imports Listener and uses nothing in it).
namespace Com.Nostra13.Universalimageloader.Core.Assist
{
    public enum QueueProcessingType
    {
        Fifo,
        Lifo
    }
}

namespace Com.Nostra13.Universalimageloader.Core.Listener
{
    // A namespace holding no type does not reach the app's compile, so it holds this marker.
    internal static class ImportedNamespace
    {
    }
}
