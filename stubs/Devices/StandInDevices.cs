// Stands in for the band and scale lying beside the phone: reads them from the readings file devices.txt in
// the Phone's data folder, puts them into the phone's radio, and reads the file again whenever it changes.
//
// devices.txt, one item a line; blank lines and lines starting with # are skipped:
//   band <name> <mac> <systemId-hex> [battery <percent>]    a band (name must hold LifeTracker1,
//                                                           Pivotal Tracker 1 or ObbeTecBand)
//   epoch <yyyy-MM-ddTHH:mm> <steps> <calories> <movement>  one 20-minute epoch of the band above, by its
//                                                           start in local time; the newest is epoch 0
//   scale <name> <mac>                                      a scale (name must hold PL Smart Scale)
//   weigh <kg> [fat%] [impedance]                           who stands on the scale above (the last such
//                                                           line; none: nobody, so no weighing)
// No file or no device line: nothing is in range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Bluetooth;

namespace Devices
{
    public static class StandInDevices
    {
        public const string FileName = "devices.txt";
        const int PollMs = 200;

        static readonly object gate = new object();
        static readonly Regex Mac = new Regex("^([0-9A-Fa-f]{2}:){5}[0-9A-Fa-f]{2}$");
        static List<StandInDevice> devices = new List<StandInDevice>();
        static string path;
        static string stamp;
        static Timer poll;

        // Called by the Phone at start: the devices of dataDir/devices.txt come into range.
        public static void Load(string dataDir)
        {
            lock (gate)
            {
                poll?.Dispose();
                foreach (var d in devices)
                    Leave(d);
                devices = new List<StandInDevice>();
                path = Path.Combine(dataDir, FileName);
                stamp = null;
                Refresh();
                poll = new Timer(_ => Refresh(), null, PollMs, PollMs);
            }
        }

        public static IReadOnlyList<StandInDevice> All
        {
            get
            {
                lock (gate)
                    return devices.ToList();
            }
        }

        // The first band and the first scale of the file.
        public static Band Band => All.OfType<Band>().FirstOrDefault();

        public static Scale Scale => All.OfType<Scale>().FirstOrDefault();

        public static StandInDevice Find(string mac) => All.FirstOrDefault(d => string.Equals(d.Address, mac, StringComparison.OrdinalIgnoreCase));

        // Reads the file again if it changed since the last read.
        internal static void Refresh()
        {
            lock (gate)
            {
                if (path == null)
                    return;
                var file = new FileInfo(path);
                string now = file.Exists ? file.LastWriteTimeUtc.Ticks + "/" + file.Length : "";
                if (now == stamp)
                    return;
                string[] lines;
                try
                {
                    lines = file.Exists ? File.ReadAllLines(path) : new string[0];
                }
                catch (IOException)
                {
                    return;
                }
                stamp = now;
                var seen = new List<StandInDevice>();
                Read(lines, seen);
                foreach (var gone in devices.Except(seen))
                    Leave(gone);
                foreach (var d in seen.Except(devices))
                    BluetoothRadio.Add(d);
                devices = seen;
            }
        }

        static void Leave(StandInDevice d)
        {
            d.InRange = false;
            BluetoothRadio.Remove(d);
        }

        static void Read(string[] lines, List<StandInDevice> seen)
        {
            StandInDevice current = null;
            var epochs = new Dictionary<Band, List<Band.Epoch>>();
            var weighings = new Dictionary<Scale, Scale.Weighing?>();
            for (int n = 0; n < lines.Length; n++)
            {
                var t = lines[n].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0 || t[0].StartsWith("#"))
                    continue;
                try
                {
                    switch (t[0])
                    {
                        case "band":
                        case "scale":
                            int m = Array.FindIndex(t, 1, s => Mac.IsMatch(s));
                            if (m < 2)
                                throw new FormatException("expected <name> <mac>");
                            string name = string.Join(" ", t, 1, m - 1), mac = t[m].ToUpperInvariant();
                            var old = devices.FirstOrDefault(d => d.Address == mac && d.GetType().Name.ToLowerInvariant() == t[0]);
                            if (t[0] == "band")
                            {
                                var b = (Band)old ?? new Band(name, mac);
                                b.SystemId = Convert.FromHexString(t[m + 1]);
                                b.Battery = t.Length > m + 3 && t[m + 2] == "battery" ? int.Parse(t[m + 3]) : 100;
                                epochs[b] = new List<Band.Epoch>();
                                current = b;
                            }
                            else
                            {
                                var s = (Scale)old ?? new Scale(name, mac);
                                weighings[s] = null;
                                current = s;
                            }
                            current.Name = name;
                            current.InRange = true;
                            seen.Add(current);
                            break;
                        case "epoch":
                            epochs[(Band)current].Add(new Band.Epoch
                            {
                                Start = DateTime.ParseExact(t[1], "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture),
                                Steps = int.Parse(t[2]),
                                Calories = int.Parse(t[3]),
                                Movement = int.Parse(t[4])
                            });
                            break;
                        case "weigh":
                            weighings[(Scale)current ?? throw new FormatException("weigh before a scale")] = new Scale.Weighing
                            {
                                Kg = double.Parse(t[1], CultureInfo.InvariantCulture),
                                FatPercent = t.Length > 2 ? double.Parse(t[2], CultureInfo.InvariantCulture) : 0,
                                Impedance = t.Length > 3 ? int.Parse(t[3]) : 0
                            };
                            break;
                        default:
                            throw new FormatException("unknown item " + t[0]);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("W/StandInDevices: " + FileName + " line " + (n + 1) + " skipped: " + e.Message);
                }
            }
            foreach (var e in epochs)
                e.Key.Epochs = e.Value.OrderByDescending(x => x.Start).ToList();
            foreach (var w in weighings)
                w.Key.OnScale = w.Value;
        }
    }
}
