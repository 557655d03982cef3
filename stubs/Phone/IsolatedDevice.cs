// A phone of its own for the tests: the app and the stand-ins are loaded afresh into their own load context,
// so that the app's static state (database path, session, caches) of one phone is not another's.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Phone
{
    public sealed class IsolatedDevice
    {
        readonly object device;
        readonly MethodInfo run, stop;

        public IsolatedDevice(string dataDir)
        {
            string dir = Path.GetDirectoryName(typeof(IsolatedDevice).Assembly.Location);
            var context = new PhoneLoadContext(dir);
            var phone = context.LoadFromAssemblyPath(Path.Combine(dir, "Phone.dll"));
            var type = phone.GetType("Phone.Device");
            device = Activator.CreateInstance(type);
            run = type.GetMethod("Run");
            stop = type.GetMethod("Stop");
            type.GetMethod("Start", new[] { typeof(string) }).Invoke(device, new object[] { dataDir });
        }

        public string Run(string command) => (string)run.Invoke(device, new object[] { command });

        public void Stop() => stop.Invoke(device, null);

        sealed class PhoneLoadContext : AssemblyLoadContext
        {
            readonly string dir;

            public PhoneLoadContext(string dir)
            {
                this.dir = dir;
            }

            // The app's own assemblies and the stand-ins load here; the framework's and the test's stay shared.
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(dir, name.Name + ".dll");
                if (name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name.StartsWith("xunit") || !File.Exists(path))
                    return null;
                return LoadFromAssemblyPath(path);
            }
        }
    }
}
