// Stands in for Java.Lang.Throwable and the Java exceptions the app catches.
namespace Java.Lang
{
    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }
    }

    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException() { }

        public IllegalArgumentException(string message) : base(message) { }
    }
}
