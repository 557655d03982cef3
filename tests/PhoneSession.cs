using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GalriVel;
using Microsoft.AspNetCore.Builder;
using Phone;
using Xunit;

// The app's jobs run through the Phone against the Backend, with the process-wide HOME and endpoint: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The Backend on a free loopback port for one test, phones on fresh data folders against it, and accounts
    /// registered through the Backend's own endpoint with the app's client.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        readonly WebApplication backend;
        public readonly string Endpoint;

        public PhoneSession()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            backend = Backend.BackendServer.Start("http://127.0.0.1:" + port);
            Endpoint = "http://127.0.0.1:" + port + "/Backend.svc/secure/";
            Environment.SetEnvironmentVariable("DALVETIA_ENDPOINT", Endpoint);
        }

        /// <summary>A phone on a new data folder (or the given one, to start the app again on it).</summary>
        public IsolatedDevice StartPhone(string dataDir = null)
        {
            dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));
            return new IsolatedDevice(dataDir);
        }

        /// <summary>Registers an account with the service, as the registration screens would.</summary>
        public LoginReturn Register(string email, string password, string profileName, string firstName = "Test", string lastName = "User")
        {
            var user = new User
            {
                Email = email,
                Password = password,
                ProfileName = profileName,
                FirstName = firstName,
                LastName = lastName,
                Gender = true,
                HeightMetric = 180,
                WeightMetric = 80,
                DateOfBirth = "1990-01-01T00:00:00",
                City = "Austin",
                State = "TX",
                Devices = new System.Collections.Generic.List<GalriVel.Device>()
            };
            return new ServiceHandler().RegisterUserDevice(user, CallerApps.ObbeTec);
        }

        /// <summary>Moves an account's registration back by days, as if it had been registered then.</summary>
        public void Backdate(LoginReturn account, int days)
        {
            var service = backend.Services.GetService(typeof(Backend.BackendServer).Assembly.GetType("Backend.Service"));
            var users = (System.Collections.IDictionary)service.GetType().GetField("users", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            ((User)users[account.User.UserId.Value]).RegistrationDate = DateTime.UtcNow.AddDays(-days).ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>Runs the phone's commands one a line and returns what the last one printed.</summary>
        public static string Run(IsolatedDevice phone, string commands)
        {
            string output = "";
            foreach (var line in commands.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                output = phone.Run(line);
            }
            return output;
        }

        public void Dispose()
        {
            backend.StopAsync().Wait();
        }
    }

    /// <summary>
    /// The app's database in this process, for the tests of its rules: one folder for the whole run, set as
    /// HOME before each such test (the phones set HOME to their own folders meanwhile).
    /// </summary>
    public static class LocalDatabase
    {
        static readonly string home = Path.Combine(Path.GetTempPath(), "dalvetia-db-" + Guid.NewGuid().ToString("N"));

        public static void Use()
        {
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            DalveTia.DatabaseHelper.CreateDatabase();
        }
    }
}
