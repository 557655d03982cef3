// The console phone: `dotnet run --project stubs/Phone -- --data DIR`, then one command a line on stdin.
using System;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "phone-data";
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--data")
                    data = args[i + 1];
            // The app's own console output goes to stderr; stdout carries only what the phone prints.
            var output = Console.Out;
            Console.SetOut(Console.Error);
            var device = new Device();
            device.Start(data);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line == "quit")
                    break;
                output.WriteLine(device.Run(line));
                output.Flush();
            }
            device.Stop();
            return 0;
        }
    }
}
