// Stands in for Square's Picasso: the app only imports com.squareup.picasso and calls nothing in it.
namespace com.squareup.picasso
{
    // A namespace holding no type does not reach the app's compile, so it holds this marker.
    internal static class ImportedNamespace
    {
    }
}
