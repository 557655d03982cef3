// Stands in for Google Play services' Common and GCM namespaces: the app only imports them (GCM gives no token, no push).
namespace Android.Gms.Common
{
    // A namespace holding no type does not reach the app's compile, so each holds this marker.
    internal static class ImportedNamespace
    {
    }
}

namespace Android.Gms.Gcm
{
    internal static class ImportedNamespace
    {
    }
}
