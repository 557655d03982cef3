// Stands in for Android.OS.IBinder and Binder: a local binder handed from a service to its clients.
namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
