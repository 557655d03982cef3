// Holds namespaces the app imports without using a type from them (Android keeps types there).
namespace Android.Graphics.Drawables.Shapes
{
    internal static class NamespaceHolder { }
}

namespace Android.Graphics.Pdf
{
    internal static class NamespaceHolder { }
}
