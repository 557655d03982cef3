// Stands in for Java.Lang.Runtime.Exec and Java.Lang.Process: the stand-in phone runs no shell command and
// reaches no outside host; as its connectivity reports connected, a command ends with exit code 0.
namespace Java.Lang
{
    public class Runtime : Object
    {
        static readonly Runtime instance = new Runtime();

        public static Runtime GetRuntime() => instance;

        public Process Exec(string command)
        {
            return new Process();
        }
    }

    public class Process : Object
    {
        public int WaitFor()
        {
            return 0;
        }
    }
}
