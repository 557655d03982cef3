// Stands in for Android.Util.Log: writes "LEVEL/tag: message" to standard error, as logcat would show it.
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            string line = level + "/" + tag + ": " + msg;
            System.Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}
