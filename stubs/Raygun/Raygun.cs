// Stands in for Raygun4Net: the app only imports its namespaces and calls nothing in them; nothing is sent.
namespace Mindscape.Raygun4Net
{
    // A namespace holding no type does not reach the app's compile, so each holds this marker.
    internal static class ImportedNamespace
    {
    }
}

namespace Mindscape.Raygun4Net.Xamarin.Droid
{
    internal static class ImportedNamespace
    {
    }
}
