// Holds namespaces the app imports without using a type from them (Android and Java keep types there).
namespace Java.Text { internal static class NamespaceHolder { } }
namespace Java.Net { internal static class NamespaceHolder { } }
namespace Java.Security { internal static class NamespaceHolder { } }
namespace Java.Sql { internal static class NamespaceHolder { } }
namespace Java.Util.Concurrent.Atomic { internal static class NamespaceHolder { } }
namespace Java.Util.Zip { internal static class NamespaceHolder { } }
namespace Java.Lang.Ref { internal static class NamespaceHolder { } }
namespace Android.Media { internal static class NamespaceHolder { } }
namespace Android.Locations { internal static class NamespaceHolder { } }
namespace Android.Webkit { internal static class NamespaceHolder { } }
namespace Android.Database { internal static class NamespaceHolder { } }
namespace Android.Database.Sqlite { internal static class NamespaceHolder { } }
namespace Android.Telephony { internal static class NamespaceHolder { } }
namespace Android.Hardware { internal static class NamespaceHolder { } }
