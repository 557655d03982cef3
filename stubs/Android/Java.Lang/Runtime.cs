// Stands in for Java.Lang.Runtime.Exec and Java.Lang.Process: runs the command on this machine, as exec does on the phone.
using System.Linq;

namespace Java.Lang
{
    public class Runtime : Object
    {
        static readonly Runtime instance = new Runtime();

        public static Runtime GetRuntime() => instance;

        public Process Exec(string command)
        {
            var parts = command.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            var info = new System.Diagnostics.ProcessStartInfo(parts[0], string.Join(" ", parts.Skip(1)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            try
            {
                return new Process(System.Diagnostics.Process.Start(info));
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new Java.IO.IOException(e.Message);
            }
        }
    }

    public class Process : Object
    {
        readonly System.Diagnostics.Process process;

        internal Process(System.Diagnostics.Process process)
        {
            this.process = process;
        }

        public int WaitFor()
        {
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
