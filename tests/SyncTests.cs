using System;
using System.IO;
using DalveTia;
using GalriVel;
using Xunit;

namespace Tests
{
    /// <summary>Background sync: what one phone logs reaches the service and comes back on another.</summary>
    public class SyncTests
    {
        const string LogIn = "tap btnLogin\ntype emailEditText sy@example.com\ntype passwordEditText secret1\ntap loginButton\nwait";

        [Fact]
        public void WaterAndAWeighInOnPhoneAShowOnTheDashboardOfPhoneB()
        {
            using (var session = new PhoneSession())
            {
                var login = session.Register("sy@example.com", "secret1", "sy");
                Assert.True(new ServiceHandler().RegisterDevice(login.Session.SessionId, new GalriVel.Device { DeviceCode = "A9:00:00:00:00:02", DeviceTypeId = 2 }));
                string dirA = Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dirA);
                File.WriteAllText(Path.Combine(dirA, "devices.txt"), "scale PL Smart Scale A9:00:00:00:00:02\nweigh 72.5\n");
                var a = session.StartPhone(dirA);
                // 13 oz on the hydration ruler, then a weigh-in, which uploads all of today's measurements.
                PhoneSession.Run(a, LogIn + "\ndrag textScrollView 400\nwait\ntap buttonSynWeightScale\nwait 6");
                a.Stop();

                var b = session.StartPhone();
                try
                {
                    string screen = PhoneSession.Run(b, LogIn + "\nscreen");
                    Assert.Contains("hydration_list_number TextView \"13 oz\"", screen);
                    Assert.Contains("wght_list_number TextView \"159.8 lbs\"", screen);
                }
                finally
                {
                    b.Stop();
                }
            }
        }

        /// <summary>The sync starts one hour before the 20-minute slot (from :59, :19 or :39) of its start time.</summary>
        [Fact]
        public void TheSyncStartsAnHourBeforeTheSlotOfItsStart()
        {
            Assert.Equal(new DateTime(2026, 3, 5, 9, 19, 0), MeasurementsHelper.GetStartTime(new DateTime(2026, 3, 5, 10, 25, 0)));
            Assert.Equal(new DateTime(2026, 3, 5, 8, 59, 0), MeasurementsHelper.GetStartTime(new DateTime(2026, 3, 5, 10, 5, 0)));
        }

        /// <summary>
        /// Each type and subtype the app stores (DBEnums codes) goes to the service under the id the service knows
        /// (Converter.ToMeasurementType) and comes back from it as the same type and subtype.
        /// </summary>
        [Theory]
        [InlineData(2, 0, 2)]                                           // Hydration
        [InlineData(3, 0, 8), InlineData(3, 1, 8), InlineData(3, 2, 8), InlineData(3, 3, 8)]   // Sleep, Light, Medium, Deep
        [InlineData(4, 0, 4)]                                           // Steps
        [InlineData(5, 0, 5), InlineData(5, 4, 5)]                      // Weight, Scale
        [InlineData(6, 0, 1)]                                           // Calories
        [InlineData(9, 0, 9)]                                           // Fat
        [InlineData(10, 5, 10), InlineData(10, 6, 10), InlineData(10, 7, 10), InlineData(10, 8, 10), InlineData(10, 9, 10)]   // Nutrition, Grains..Proteins
        public void AStoredTypeAndSubtypeGoToTheServicesIdAndComeBackAsStored(short type, short subtype, short serviceType)
        {
            var stored = new DbMeasurement { MeasurementTypeId = type, MeasurementSubtypeId = subtype, Value = 1, MeasurementStart = DateTime.Today, MeasurementEnd = DateTime.Today };
            var sent = stored.ToServiceContract();
            Assert.Equal(serviceType, sent.MeasurementTypeId);
            var back = sent.ToDBContract();
            Assert.Equal(type, back.MeasurementTypeId);
            Assert.Equal(subtype, back.MeasurementSubtypeId ?? 0);
        }
    }
}
