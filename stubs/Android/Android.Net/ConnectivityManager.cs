// Stands in for Android.Net.ConnectivityManager and NetworkInfo: the phone is on a connected network.
namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        readonly NetworkInfo active = new NetworkInfo();

        public NetworkInfo ActiveNetworkInfo => active;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }
}
