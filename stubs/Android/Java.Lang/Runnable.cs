// Stands in for Java.Lang.IRunnable, Runnable and Thread.Sleep.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Sleep(-1) here blocks for ever; Java's Thread.sleep throws on negatives.
    /// </summary>
    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action handler;

        public Runnable(Action handler)
        {
            this.handler = handler;
        }

        public virtual void Run() => handler?.Invoke();
    }

    public class Thread : Object
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }
}
