// Stands in for Android.OS.Handler, Looper and Message: work queued on the one UI thread's looper
// (AndroidHost's queue), delayed by real time.
using System;
using Android.App;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => AndroidHost.IsUiThread ? MainLooper : null;


    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
        public Handler Target { get; set; }
        public Bundle Data { get; set; } = new Bundle();

        public static Message Obtain() => new Message();

        public static Message Obtain(Handler h, int what) => new Message { Target = h, What = what };

        public void SendToTarget() => Target.SendMessage(this);
    }

    public class Handler : Java.Lang.Object
    {
        public interface ICallback
        {
            bool HandleMessage(Message msg);
        }

        readonly ICallback callback;

        public Handler() { }

        public Handler(Looper looper) { }

        public Handler(ICallback callback) { this.callback = callback; }

        public Handler(Looper looper, ICallback callback) { this.callback = callback; }

        public Looper Looper => Looper.MainLooper;

        public virtual void HandleMessage(Message msg) { }

        public void DispatchMessage(Message msg)
        {
            if (callback != null && callback.HandleMessage(msg))
                return;
            HandleMessage(msg);
        }

        public bool Post(Action action)
        {
            AndroidHost.PostAt(action, AndroidHost.UptimeMillis, this, action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            AndroidHost.PostAt(action, AndroidHost.UptimeMillis + Math.Max(0, delayMillis), this, action);
            return true;
        }

        public void RemoveCallbacks(Action action) => AndroidHost.RemovePosted(this, t => Equals(t, action));

        public void RemoveMessages(int what) => AndroidHost.RemovePosted(this, t => t is Message m && m.What == what);

        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => AndroidHost.RemovePosted(this, null);

        public bool HasMessages(int what) => AndroidHost.HasPosted(this, t => t is Message m && m.What == what);

        public Message ObtainMessage() => new Message { Target = this };
        public Message ObtainMessage(int what) => new Message { Target = this, What = what };
        public Message ObtainMessage(int what, Java.Lang.Object obj) => new Message { Target = this, What = what, Obj = obj };
        public Message ObtainMessage(int what, int arg1, int arg2) => new Message { Target = this, What = what, Arg1 = arg1, Arg2 = arg2 };
        public Message ObtainMessage(int what, int arg1, int arg2, Java.Lang.Object obj) =>
            new Message { Target = this, What = what, Arg1 = arg1, Arg2 = arg2, Obj = obj };

        public bool SendMessage(Message msg) => SendMessageDelayed(msg, 0);

        public bool SendMessageDelayed(Message msg, long delayMillis)
        {
            msg.Target = this;
            AndroidHost.PostAt(() => DispatchMessage(msg), AndroidHost.UptimeMillis + Math.Max(0, delayMillis), this, msg);
            return true;
        }

        public bool SendEmptyMessage(int what) => SendMessage(ObtainMessage(what));

        public bool SendEmptyMessageDelayed(int what, long delayMillis) => SendMessageDelayed(ObtainMessage(what), delayMillis);
    }
}
