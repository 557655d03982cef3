/*
 * Builds DbMeasurement rows for each kind of reading and passes them to DatabaseHelper, pulls one
 * day or a fourteen-day window of measurements from the service into the local database, pushes
 * and pulls goal settings, and supplies 20-minute slot arithmetic and unit-conversion strings.
 * Server pulls enter through AddSyncDay and AddSyncTwoWeeks. While ServiceHandler reports a pull
 * of that kind in progress, the request waits in a one-entry queue; otherwise it runs at once and
 * blocks on the service call. Each finished pull clears its busy flag and then runs the waiting
 * request. Broadcasts report progress, and selectingDate decides which pull announces the finish.
 */
using Android.Content;
using GalriVel;
using System;
using System.Collections.Generic;
using System.Linq;
using static GalriVel.Filters;
using Android.Content.PM;
using GalriVel.Delegate;
using Android.Locations;
using Android.Content.Res;

namespace DalveTia
{
    public static class MeasurementsHelper
    {
		/// <summary>
		/// Added to every result of GetNumberOfEpochs before the cap, so even a date from this very
		/// minute asks for 2 epochs.
		/// </summary>
		private const int AdditionalCheck = 2;

        /// <summary>
        /// Day waiting to be pulled while another day pull runs. AddSyncDay clears the list before
        /// each Add, so it holds zero or one date and only the most recent request survives.
        /// </summary>
        static List<DateTime> stackDay = new List<DateTime>();
        /// <summary>
        /// Two-week windows waiting to be pulled, kept to at most one entry in the same way as
        /// stackDay.
        /// </summary>
        static List<GalriVel.TwoWeeks> stackWeek = new List<GalriVel.TwoWeeks>();
		/// <summary>
		/// Sentinel meaning that no day is being pulled: fifty years before the date on which the
		/// class was initialised. AddSyncDay compares it by Year only, so any real recent date
		/// differs from it.
		/// </summary>
		public static DateTime nullDate = DateTime.Today.AddYears(-50);
		/// <summary>
		/// Day whose pull is running, or nullDate when none is running. It is set just before the
		/// service work and reset on success, in the catch, and when canContinueSyncDay finds the
		/// queue empty.
		/// </summary>
		private static DateTime _syncingDate = nullDate;
		/// <summary>
		/// Window whose pull is running, or null when none is running. It plays the same role for
		/// two-week pulls that _syncingDate plays for days.
		/// </summary>
		private static GalriVel.TwoWeeks _syncingWeeks = null;

		/// <summary>
		/// Public, writable bounds grouped by unit system: one metric and one imperial limit for
		/// weight, and the same pair for height.
		/// </summary>
		public static int MAX_METRIC_WEIGHT = 250;
		public static int MAX_IMPERIAL_WEIGHT = 550;
		public static int MAX_METRIC_HEIGHT = 300;
		public static int MAX_IMPERIAL_HEIGHT = 10;

        
        /// <summary>
        /// Stores one sleep reading whose subtype is derived from the movement count, and passes
        /// setDailyScore straight to InsertMeasurement.
        /// </summary>
        public static void InsertSleepMovements(
		    int sleepMovement,
		    DateTime start,
		    DateTime end,
		    int userId = 0,
		    string identifier = null,
            bool setDailyScore = false)
        {
            // Values below 0, or at 255 and above, are discarded with no record and no error.
            if (sleepMovement < 0 || sleepMovement >= 255)
            {
                return;
            }

            // Counts from 50 to 254 keep this Medium default. For example, 30 becomes Light and 7
            // becomes Deep.
            int subType = DBEnums.SleepMovements.Medium;

            if (sleepMovement < 10)
            {
                subType = DBEnums.SleepMovements.Deep;
            }
            else if (sleepMovement >= 10 & sleepMovement < 50)
            {
                subType = DBEnums.SleepMovements.Light;
            }

			// The raw count is stored as Value next to the derived subtype, with unit 2 and the
			// identifier as DeviceCode.
			var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Sleep, 
                MeasurementSubtypeId = (short)subType, 
                SynchronizationTime = DateTime.Now, 
                Value = (decimal)sleepMovement, 
                MeasurementUnit = 2, 
                MeasurementStart = start,
                MeasurementEnd = end,
                DeviceCode = identifier
			};

			DatabaseHelper.InsertMeasurement(measurement,setDailyScore);
		}
		
		/// <summary>
		/// Unlike the zero-guarded inserts further down, steps are written even when the count is 0
		/// or negative. Steps use unit 1.
		/// </summary>
		public static void InsertSteps(
            int steps, 
            DateTime start,
            DateTime end, int userId = 0, 
            string identifier = null,
            bool setDailyScore = false)
		{
			var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Steps, 
                SynchronizationTime = DateTime.Now, 
                Value = (decimal)steps, 
                MeasurementUnit = 1,
                MeasurementStart = start,
                MeasurementEnd = end,
                DeviceCode = identifier
			};

			DatabaseHelper.InsertMeasurement(measurement,setDailyScore);
		}
		
		/// <summary>
		/// Stores a calorie total with unit 2. There is no zero or range check, and setDailyScore
		/// goes straight to InsertMeasurement.
		/// </summary>
		public static void InsertCalories(
		    int calories, 
		    DateTime start, 
		    DateTime end, 
		    int userId = 0,
		    string identifier = null,
            bool setDailyScore = false)
		{
			var measurement = new DbMeasurement() 
            { 
                MeasurementTypeId = (short)DBEnums.MeasurementType.Calories, 
                SynchronizationTime = DateTime.Now, 
                MeasurementUnit = 2, 
                Value = (decimal)calories, 
                MeasurementStart = start, 
                MeasurementEnd = end,
                DeviceCode = identifier
			};

			DatabaseHelper.InsertMeasurement(measurement,setDailyScore);
		}
		
		/// <summary>
		/// Fat of exactly 0 is skipped. The record carries no unit and no DeviceCode, and daily
		/// scoring is never requested.
		/// </summary>
		public static void InsertFat(float fat, DateTime start, DateTime end, int userId = 0, string identifier = null)
		{
			if (fat == 0)
            {
				return;
			}

			var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Fat, 
                SynchronizationTime = DateTime.Now, 
                Value = (decimal)fat, 
                MeasurementStart = start, 
                MeasurementEnd = end
			};

			DatabaseHelper.InsertMeasurement(measurement, false);
		}

		/// <summary>
		/// Removes any weight already stored on the day of this start before inserting. Because the
		/// delete runs before the zero check, a weight of 0 clears the entry and adds nothing.
		/// </summary>
		public static void InsertWeightWithSubtype(
            decimal weight, 
            DateTime start, 
            DateTime end, 
            int userId = 0, 
            string identifier = null, 
            DBEnums.MeasureSubtype subtype = DBEnums.MeasureSubtype.Scale)
		{
			DatabaseHelper.DeleteMeasurementByType(DBEnums.MeasurementType.Weight,start);
			
			if (weight == 0) 
            {
				return;
			}

			var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Weight, 
                MeasurementSubtypeId = (short)subtype, 
                SynchronizationTime = DateTime.Now, 
                Value = weight, 
                MeasurementUnit = 2, 
                MeasurementStart = start, 
                MeasurementEnd = end,
                DeviceCode = identifier
			};

			DatabaseHelper.InsertMeasurement(measurement, false);
		}
		
		/// <summary>
		/// Adds a weight without removing an earlier weight for that day, unlike
		/// InsertWeightWithSubtype, and sets no subtype.
		/// </summary>
		public static void InsertWeight(decimal weight, DateTime start, DateTime end, int userId = 0, string identifier = null)
		{
			if (weight == 0) 
            {
				return;
			}

			var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Weight, 
                SynchronizationTime = DateTime.Now, 
                Value = weight, 
                MeasurementUnit = 2, 
                MeasurementStart = start, 
                MeasurementEnd = end,
                DeviceCode = identifier
			};

			DatabaseHelper.InsertMeasurement(measurement, false);
		}
		
		/// <summary>
		/// Inserts a hydration amount with unit 2. A value of 0 adds nothing, while negative values
		/// are stored as given.
		/// </summary>
		public static void InsertHydration(int hydration, DateTime start, DateTime end, int userId = 0, string identifier = null)
		{
			if (hydration == 0) 
            {
				return;
			}

			var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Hydration, 
                SynchronizationTime = DateTime.Now, 
                Value = (decimal)hydration, 
                MeasurementUnit = 2, 
                MeasurementStart = start, 
                MeasurementEnd = end,
                DeviceCode = identifier
			};

			DatabaseHelper.InsertMeasurement(measurement, false);
		}

        /// <summary>
        /// The grain, fruit, dairy, vegetable and protein inserts all store a Nutrition measurement
        /// that differs only by subtype. They go through InsertMeasurementWithSubType rather than
        /// InsertMeasurement, skip a zero amount, and set neither unit nor DeviceCode.
        /// </summary>
        public static void InsertGrain(
            decimal grain, 
            DateTime start,
            DateTime end, 
            int userId = 0, 
            string identifier = null)
        {
            if (grain == 0)
            {
                return;
            }

            var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Nutrition, 
                MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Grain, 
                SynchronizationTime = DateTime.Now, 
                Value = grain, 
                MeasurementStart = start, 
                MeasurementEnd = end
            };

            DatabaseHelper.InsertMeasurementWithSubType(measurement, false);
        }

        /// <summary>
        /// Same path as InsertGrain, tagged with the Fruit subtype.
        /// </summary>
        public static void InsertFruit(
            decimal fruit, 
            DateTime start,
            DateTime end, 
            int userId = 0, 
            string identifier = null)
        {
            if (fruit == 0)
            {
                return;
            }

            var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Nutrition, 
                MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Fruit, 
                SynchronizationTime = DateTime.Now, 
                Value = fruit, 
                MeasurementStart = start, 
                MeasurementEnd = end
            };

            DatabaseHelper.InsertMeasurementWithSubType(measurement, false);
        }

        /// <summary>
        /// Same path as InsertGrain, tagged with the Dairy subtype.
        /// </summary>
        public static void InsertDairy( 
            decimal dairy, 
            DateTime start,
            DateTime end, 
            int userId = 0, 
            string identifier = null)
        {
            if (dairy == 0)
            {
                return;
            }

            var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Nutrition, 
                MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Dairy, 
                SynchronizationTime = DateTime.Now, 
                Value = dairy, 
                MeasurementStart = start, 
                MeasurementEnd = end
            };

            DatabaseHelper.InsertMeasurementWithSubType(measurement, false);
        }

        /// <summary>
        /// Same path as InsertGrain, tagged with the Vegatable subtype.
        /// </summary>
        public static void InsertVegetables(
            decimal veggy, 
            DateTime start,
            DateTime end, 
            int userId = 0, 
            string identifier = null)
        {
            if (veggy == 0)
            {
                return;
            }

            var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Nutrition, 
                MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Vegatable, 
                SynchronizationTime = DateTime.Now, 
                Value = veggy, 
                MeasurementStart = start, 
                MeasurementEnd = end
            };

            DatabaseHelper.InsertMeasurementWithSubType(measurement, false);
        }

        /// <summary>
        /// Same path as InsertGrain, tagged with the Protein subtype.
        /// </summary>
        public static void InsertProtein(
            decimal protein, 
            DateTime start,
            DateTime end, 
            int userId = 0, 
            string identifier = null)
        {
            if (protein == 0)
            {
                return;
            }

            var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Nutrition, 
                MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Protein, 
                SynchronizationTime = DateTime.Now, 
                Value = protein, 
                MeasurementStart = start, 
                MeasurementEnd = end
            };

            DatabaseHelper.InsertMeasurementWithSubType(measurement, false);
        }

		/// <summary>
		/// Builds a fresh record and calls InsertMeasurement exactly as InsertHydration does. No
		/// existing row is looked up or removed first.
		/// </summary>
		public static void UpdateHydration(int hydration, DateTime start, DateTime end, int userId = 0, string identifier = null)
		{
			if (hydration == 0) 
            {
				return;
			}

            var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Hydration, 
                SynchronizationTime = DateTime.Now, 
                Value = (decimal)hydration, 
                MeasurementUnit = 2, 
                MeasurementStart = start, 
                MeasurementEnd = end,
                DeviceCode = identifier
            };

            DatabaseHelper.InsertMeasurement(measurement, false);
		}
		
		/// <summary>
		/// Same path as InsertWeight: a new weight row without a subtype is inserted, and a weight
		/// of 0 adds nothing.
		/// </summary>
		public static void UpdateWeight(decimal weight, DateTime start, DateTime end, int userId = 0, string identifier = null)
		{
			if (weight == 0) 
            {
				return;
			}

			var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Weight, 
                SynchronizationTime = DateTime.Now, 
                Value = weight, 
                MeasurementUnit = 2, 
                MeasurementStart = start, 
                MeasurementEnd = end,
                DeviceCode = identifier
            };

            DatabaseHelper.InsertMeasurement(measurement, false);
		}
		
		/// <summary>
		/// Like InsertWeightWithSubtype, but without first deleting that day's weight. A weight of
		/// 0 is ignored instead of clearing the day.
		/// </summary>
		public static void UpdateWeightWithSubtype(
            decimal weight, 
            DateTime start, 
            DateTime end, 
			int userId = 0, 
            string identifier = null, 
            DBEnums.MeasureSubtype subtype = DBEnums.MeasureSubtype.Scale)
		{
			if (weight == 0) 
            {
				return;
			}

			var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Weight, 
                MeasurementSubtypeId = (short)subtype, 
                SynchronizationTime = DateTime.Now, 
                Value = weight, 
                MeasurementUnit = 2, 
                MeasurementStart = start, 
                MeasurementEnd = end,
                DeviceCode = identifier
			};

            DatabaseHelper.InsertMeasurement(measurement, false);
		}

        /// <summary>
        /// Converts every service Measurement one to one, keeping order, and hands the whole list
        /// to DeleteAndInsertMeasurementsInDB. SyncMeasurementsWithLocalDB uses this for its full
        /// paged download.
        /// </summary>
        public static void SaveMeasurementsToLocalDB(List<Measurement> measurements)
        {

            List<DbMeasurement> dbMeasurements = measurements.ConvertAll(x => Converter.ToDBContract(x));

            DatabaseHelper.DeleteAndInsertMeasurementsInDB(dbMeasurements);
        }

        /// <summary>
        /// Same conversion as above, but the list goes to InsertMeasurements. The day pull and the
        /// two-week pull store what the service returns through this path.
        /// </summary>
        public static void SaveTwoWeekMeasurementsToLocalDB(List<Measurement> measurements)
        {
            List<DbMeasurement> dbMeasurements =
                measurements.Select(item => Converter.ToDBContract(item)).ToList();

            DatabaseHelper.InsertMeasurements(dbMeasurements);
        }

		/// <summary>
		/// Requests both the single-day pull and the pull of the fourteen-day window that contains
		/// date. When neither is busy, the day pull finishes, including any waiting follow-up,
		/// before the window pull starts, because both run synchronously.
		/// </summary>
		public static void SyncDataWithServer(Context ctx, DateTime date, bool isNeedShowLoading)
		{
            AddSyncDay(ctx, date, isNeedShowLoading);
			AddSyncTwoWeeks (ctx, date, isNeedShowLoading);
		}
 
        /// <summary>
        /// Queues date or pulls it now, depending on ServiceHandler.isSyncingDayData. Example while
        /// Monday is running: a request for Monday is dropped, Tuesday is queued, then Wednesday
        /// replaces Tuesday, so only Wednesday is pulled after Monday ends.
        /// </summary>
        public static void AddSyncDay(Context ctx, DateTime date, bool isNeedShowLoading)
        {
            if(ServiceHandler.isSyncingDayData)
            {
                // The Year test tells a real in-flight day apart from the nullDate sentinel before
                // calendar dates are compared.
                if(_syncingDate.Year != nullDate.Year && _syncingDate.Date == date.Date)
                {
                    Console.WriteLine("--------------  we are syncing this day:  "+date.ToString());
                    return;
                }
                // A date that is already waiting is not queued twice. With the single-entry queue,
                // this loop checks at most one item.
                foreach(DateTime dTime in stackDay)
                {
                    if(dTime.Date == date.Date)
                    {
                        Console.WriteLine("++++++++++++++  Already have date: "+dTime.ToString());
                        return;
                    }
                }
                Console.WriteLine("++++++++++++++  Add into Day Stack : "+date.ToString());
                /* USE ONLY LAST ONE DAY */
                stackDay.Clear();
                stackDay.Add(date);
            }
            else
            {
                // When nothing is busy, the pull runs synchronously on the calling thread,
                // including any login and the network call.
                SyncDayDataWithServer(ctx, date, isNeedShowLoading);
            }
        }

		/// <summary>
		/// Window version of AddSyncDay. Requests are keyed by the start date of the TwoWeeks built
		/// from date, so two dates that fall in the same window count as one request.
		/// </summary>
		public static void AddSyncTwoWeeks(Context ctx, DateTime date, bool isNeedShowLoading)
		{
			if (ServiceHandler.isSyncingTwoWeedData) 
            {
				GalriVel.TwoWeeks twoWeeks = new GalriVel.TwoWeeks (date);
				// Drops the request when the running window starts on the same day. A null
				// _syncingWeeks means no window pull is running.
				if (_syncingWeeks != null && _syncingWeeks.startDate.Date == twoWeeks.startDate.Date) 
                {
					Console.WriteLine ("--------------  we are syncing this week " + twoWeeks.startDate.ToString ()+"   end: "+twoWeeks.endDate.ToString () );
					return;
				}
				foreach (GalriVel.TwoWeeks week in stackWeek) 
                {
					if (twoWeeks.startDate.Date == week.startDate.Date) 
                    {
						Console.WriteLine ("--------------  Already have start: " + week.startDate.ToString ()+"   end: "+week.endDate.ToString () );
						return;
					}
				}
				Console.WriteLine ("------------------  Add into Week Stack : " + twoWeeks.startDate.ToString ()+"   end: "+twoWeeks.endDate.ToString () );

				/* USE ONLY LAST ONE DAY */
				stackWeek.Clear ();
				stackWeek.Add (twoWeeks);
			} 
            else 
            {
				// When nothing is busy, the window is built here and pulled synchronously.
				var twoWeeks = new GalriVel.TwoWeeks(date);
				SyncTwoWeekDataWithServer(ctx,twoWeeks,isNeedShowLoading);
			}
		}

		/// <summary>
		/// Pulls one day's changes from the service into the local database. The steps run in
		/// order: busy check, network check, optional login, then the pull. The finish notification
		/// is broadcast only when day equals selectingDate's date.
		/// </summary>
		public static void SyncDayDataWithServer(Context ctx, DateTime day, bool isNeedShowLoading)
		{
			// A direct call that arrives while a day pull runs is not queued. Only the shown day
			// gets its finish notice, and nothing else happens.
			if (ServiceHandler.isSyncingDayData) {
				Console.WriteLine ("*****************************   isSyncingDayData please wait");
				if (selectingDate.Date == day.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
				}
				return;
			}

			Session currentSession = GlobalBundle.session;

			// When offline, nothing is pulled or queued, and only the shown day gets its finish
			// notice.
			if ( !HelperMethods.IsNetworkConnectionOn (ctx,false) ) {
				if (selectingDate.Date == day.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
				}
				return;
			}

			// Signs in with the locally stored user when there is no session and no other login is
			// running. Any exception in this sequence is only logged, and the session test below
			// then decides whether to pull.
			if ( GlobalBundle.session == null && !ServiceHandler.isLoggingIn) {
				try {
					/* GET LOCAL USER */
					var user = DatabaseHelper.GetCurrentUser();
					/* PERFORM LOGING */
					var login = new Login ();
					login.Email = user.Email;
					login.OtherTruth = user.Password;
					login.CallerApp = ((int)GlobalBundle.CallerApp).ToString();
					login.AppAccessDeviceType = (byte)GlobalBundle.AccessDeviceType;
					String gcmToken = UserDefaultsHelper.GetDeviceToken ();
					if (gcmToken != string.Empty)
						login.AppAccessDeviceToken = gcmToken;
					var loginReturn = ServiceHandler.Instance.Login (login);

					// A login reply without a session leaves GlobalBundle unchanged, so the check
					// after this block takes its else branch.
					if (loginReturn.Session != null) {
						/* SET SERVICE SESSION */
						GlobalBundle.session = loginReturn.Session;
						GlobalBundle.loginReturn = loginReturn;

						if (loginReturn.User != null) {
							var devices = loginReturn.User.Devices;
							// The local device table is emptied and rebuilt from the user's
							// devices on every successful login. A null or empty device list
							// leaves the table empty.
							DatabaseHelper.DeleteAllDevices ();
							if (devices != null && devices.Count > 0) {
								foreach (var device in devices) {
									DbDevice modelDevice = Converter.ToDBContract (device);
									DatabaseHelper.InsertOrUpdateDevice (modelDevice);
								}
							}
						}
					}
				} catch (Exception ex) {
					Console.WriteLine ("*****************************  day ex: " + ex.ToString ());
				}
			}

			// Both the session and the stored login result are required. A session without
			// loginReturn leads to the else branch and no pull.
			if (GlobalBundle.session != null && GlobalBundle.loginReturn != null) 
			{
				// The busy flag and _syncingDate are set before any work, so AddSyncDay queues
				// requests made during this call. Both are reset on success and in the catch.
				GalriVel.ServiceHandler.isSyncingDayData = true;
				_syncingDate = day;
				try 
				{
					List<SyncDate> syncDate = new List<SyncDate>();

					syncDate.Clear();

					// The request pairs the day, formatted with DATE_FORMAT_TO_SERVER, with the
					// last-sync date the local database records for that day.
					var lastSynceDate = DatabaseHelper.GetMeasurementsLastSynceDateFromDate (day);
					var currDates = new SyncDate (day.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER), lastSynceDate);

					syncDate.Add (currDates);

                    // The started broadcast is optional. Queued pulls started by
                    // canContinueSyncDay always pass false.
                    if( isNeedShowLoading )
                    {
    					SendNotification (ctx, UserDefaultsHelper.UIServiceSyncStartedNotification,"");
                    } 

					DateTime startTime = DateTime.Now;
					// Blocking service call. Its wall-clock duration and row count are only
					// logged.
					var measurements = GalriVel.ServiceHandler.Instance.GetMeasurementsLastSynceDateFromDate (GlobalBundle.session.SessionId, syncDate);
					DateTime endTime = DateTime.Now;
					var duration = endTime.Subtract (startTime);
					Console.WriteLine ("*********************************+ lastSyncDate: "+lastSynceDate);
					Console.WriteLine ("******************** time: "+duration.TotalSeconds +"************ day : "+ day.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER)+" ** rows: "+measurements.Count);
					Console.WriteLine ("**************************************************************");
					

					// Only a non-empty result touches the database. The ended broadcast carries an
					// empty message for the shown day; otherwise, and also when nothing came back,
					// the message is the action name itself.
					if (measurements.Count > 0) 
					{
						SaveTwoWeekMeasurementsToLocalDB (measurements);

						if (selectingDate.Date == day.Date) 
						{
							SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification,"");
						} else {
							SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification,UserDefaultsHelper.UIServiceSyncEndedNotification);
						}
					} else {
						SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification,UserDefaultsHelper.UIServiceSyncEndedNotification);
					}
					
					// The flag must be cleared before canContinueSyncDay runs. The queued call
					// re-enters SyncDayDataWithServer and would otherwise return at the busy
					// check.
					GalriVel.ServiceHandler.isSyncingDayData = false;
					_syncingDate = nullDate;
					// Runs the waiting day, if any, synchronously. As a result, the finish notice
					// for this day is broadcast only after that nested pull returns.
					canContinueSyncDay (ctx);

					if (selectingDate.Date == day.Date) {
						SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
					}
				} catch (Exception ex2) {
					// Any failure in the pull or the save resets the same state as the success
					// path and runs the queue. The pull is then reported as ended, with the action
					// name as the message.
					Console.WriteLine ("fail --------------------- 123");
					GalriVel.ServiceHandler.isSyncingDayData = false;
					_syncingDate = nullDate;
					canContinueSyncDay (ctx);
					SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, UserDefaultsHelper.UIServiceSyncEndedNotification);

					if (selectingDate.Date == day.Date) {
						SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
					}
				}
			} else {
				// No usable session means nothing was pulled; only the shown day is told that the
				// sync finished.
				if (selectingDate.Date == day.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
				}
			}
		}

		/* partial copy to week */
		public static void SyncTwoWeekDataWithServer(Context ctx, TwoWeeks twoWeeks, bool isNeedShowLoading)
		{
			// Mirrors SyncDayDataWithServer for a fourteen-day window. This busy check compares
			// selectingDate with the window's own date, while the later checks compare the start
			// of selectingDate's window with twoWeeks.startDate.
			if (ServiceHandler.isSyncingTwoWeedData) {
				Console.WriteLine ("*****************************   isSyncingTwoWeedData please wait");
				if (selectingDate.Date == twoWeeks.date.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
				}
				return;
			}
			Session currentSession = GlobalBundle.session;

			if ( !HelperMethods.IsNetworkConnectionOn (ctx,false) ) {
				// A window counts as shown when selectingDate falls in a TwoWeeks with the same
				// start date.
				TwoWeeks selectedData = new TwoWeeks(selectingDate);
				if (selectedData.startDate.Date == twoWeeks.startDate.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
				}
				return;
			}

			// Same login sequence as the day pull. Failures are logged with a week tag and
			// otherwise ignored.
			if ( GlobalBundle.session == null && !ServiceHandler.isLoggingIn) {
				try {
					/* GET LOCAL USER */
					var user = DatabaseHelper.GetCurrentUser();
					/* PERFORM LOGING */
					var login = new Login ();
					login.Email = user.Email;
					login.OtherTruth = user.Password;
					login.CallerApp = ((int)GlobalBundle.CallerApp).ToString();
					login.AppAccessDeviceType = (byte)GlobalBundle.AccessDeviceType;
					String gcmToken = UserDefaultsHelper.GetDeviceToken ();
					if (gcmToken != string.Empty)
						login.AppAccessDeviceToken = gcmToken;
					var loginReturn = ServiceHandler.Instance.Login (login);

					if (loginReturn.Session != null) {
						/* SET SERVICE SESSION */
						GlobalBundle.session = loginReturn.Session;
						GlobalBundle.loginReturn = loginReturn;

						if (loginReturn.User != null) {
							var devices = loginReturn.User.Devices;
							DatabaseHelper.DeleteAllDevices ();
							if (devices != null && devices.Count > 0) {
								foreach (var device in devices) {
									DbDevice modelDevice = Converter.ToDBContract (device);
									DatabaseHelper.InsertOrUpdateDevice (modelDevice);
								}
							}
						}
					} 
				} catch (Exception ex) {
					Console.WriteLine ("*****************************  week ex: " + ex.ToString ());
				}
			}

			if (GlobalBundle.session != null && GlobalBundle.loginReturn != null) 
			{
				// Marks the window busy before the requests are built, so AddSyncTwoWeeks queues
				// overlapping requests.
				GalriVel.ServiceHandler.isSyncingTwoWeedData = true;
				_syncingWeeks = twoWeeks;
				try 
				{
					List<SyncDate> syncDate = new List<SyncDate>();

					// One SyncDate per day from startDate through startDate plus 13 days, each
					// with that day's local last-sync date, all sent in a single call. For a
					// window starting on the 1st, the entries run from the 1st to the 14th.
					for (int i = 0; i < 14; i++) {
						DateTime day = twoWeeks.startDate.AddDays (i);
						var lastSynceDate = DatabaseHelper.GetMeasurementsLastSynceDateFromDate (day);
						var currDates = new SyncDate (day.ToString (UserDefaultsHelper.DATE_FORMAT_TO_SERVER), lastSynceDate);
						syncDate.Add (currDates);
					}
                   
                    if( isNeedShowLoading )
                    {
    					SendNotification (ctx, UserDefaultsHelper.UIServiceSyncStartedNotification,"");
                    }

					DateTime startTime = DateTime.Now;
					var measurements = GalriVel.ServiceHandler.Instance.GetMeasurementsLastSynceDateFromDate (GlobalBundle.session.SessionId, syncDate);
					string dates = "";
					foreach( SyncDate date in syncDate ) dates = dates+" , "+date.LastSynDate;
					DateTime endTime = DateTime.Now;
					var duration = endTime.Subtract (startTime);
					Console.WriteLine ("******************** time: "+duration.TotalSeconds +"******************** week rows: "+measurements.Count);
					Console.WriteLine ("**************************************************************");

					// Same notification rule as the day pull, but window start dates are compared
					// instead of days.
					if (measurements.Count > 0) 
					{
						SaveTwoWeekMeasurementsToLocalDB (measurements);

                        TwoWeeks selectedData = new TwoWeeks(selectingDate);
                        if( selectedData.startDate.Date == twoWeeks.startDate.Date)
                        {
                            SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification,"");
                        }
                        else
                        {
                            SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification,UserDefaultsHelper.UIServiceSyncEndedNotification);
                        }
					}
					else
					{
						SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification,UserDefaultsHelper.UIServiceSyncEndedNotification);	
					}

					// Cleared before canContinueSyncTwoWeekData for the same re-entry reason as in
					// the day pull.
					GalriVel.ServiceHandler.isSyncingTwoWeedData = false;
					_syncingWeeks = null;
					canContinueSyncTwoWeekData (ctx);

					TwoWeeks selectedData2 = new TwoWeeks (selectingDate);
					if (selectedData2.startDate.Date == twoWeeks.startDate.Date) {
						SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
					}
				} catch (Exception ex) {
					Console.WriteLine ("fail --------------------- 123");
					// On failure, the window state is reset, the queue runs, and the pull is
					// reported as ended, just as on the day path.
					GalriVel.ServiceHandler.isSyncingTwoWeedData = false;
					_syncingWeeks = null;
					canContinueSyncTwoWeekData (ctx);
					SendNotification (ctx, UserDefaultsHelper.UIServiceSyncEndedNotification, UserDefaultsHelper.UIServiceSyncEndedNotification);

					TwoWeeks selectedData = new TwoWeeks(selectingDate);
					if (selectedData.startDate.Date == twoWeeks.startDate.Date) {
						SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
					}
				}
			} else {
				TwoWeeks selectedData = new TwoWeeks(selectingDate);
				if (selectedData.startDate.Date == twoWeeks.startDate.Date) {
					SendNotification (ctx, UserDefaultsHelper.UIFinishSyncingNotification, "");
				}
			}
		}

        /// <summary>
        /// Runs the waiting day, if any, and reports whether it did. The entry is removed before
        /// the call, so the nested pull starts with an empty queue. With no entry, _syncingDate is
        /// reset and false is returned.
        /// </summary>
        public static bool canContinueSyncDay( Context ctx )
        {
            if(stackDay.Count > 0)
            {
                DateTime date = stackDay.Last();
                stackDay.RemoveAt(stackDay.Count-1);
				SyncDayDataWithServer (ctx,date, false);
                return true;
            }
            else
            {
				_syncingDate = nullDate;
                return false;
            }
        }

		/// <summary>
		/// Window version of canContinueSyncDay. It removes and pulls the waiting window, or resets
		/// _syncingWeeks when none is waiting.
		/// </summary>
		public static bool canContinueSyncTwoWeekData(Context ctx)
		{
			if (stackWeek.Count > 0) {
				TwoWeeks data = stackWeek.Last ();
				stackWeek.RemoveAt (stackWeek.Count - 1);
				SyncTwoWeekDataWithServer (ctx,data, false);
				return true;
			} else {
				_syncingWeeks = null;
				return false;
			}
		}

        /// <summary>
        /// Sends an ordered broadcast with the given action, carrying message under
        /// MessageLoadDataNotification. The null receiver permission means receivers need no
        /// permission to get it.
        /// </summary>
        public static void SendNotification(Context ctx, string action, string message)
        {
            intent = new Intent(action);
            intent.PutExtra(UserDefaultsHelper.MessageLoadDataNotification, message);
            ctx.SendOrderedBroadcast(intent, null);
        }
        
        /// <summary>
        /// Holds only the intent of the latest broadcast, because each SendNotification call
        /// replaces it.
        /// </summary>
        static Intent intent;
		/// <summary>
		/// The date the UI is showing, written outside this class. It decides which pulls send the
		/// finish notice, and it stays DateTime.MinValue until assigned.
		/// </summary>
		public static DateTime selectingDate;
        
        /// <summary>
        /// Downloads every page of the current user's measurements for the optional range and
        /// stores them locally. It then recomputes daily totals for steps, activity, calories and
        /// sleep from the registration date to now. Without a network connection or a session it
        /// throws, with the same message in both cases.
        /// </summary>
        public static void SyncMeasurementsWithLocalDB(Context context, DateTime? startDate = null, DateTime? endDate = null)
        {

            var session = DalveTia.GlobalBundle.session;

            if (DalveTia.HelperMethods.IsNetworkConnectionOn(context, false) && session != null)
            {
                // The offset goes into the filter before it is incremented, so requests use 0, 1,
                // 2 and so on, with a window size of 250. The loop ends on the first empty result,
                // which costs one extra request.
                int offset = 0;
                var measurements = new List<Measurement>();
                var measurementsBatch = new List<Measurement>();

                if (session != null)
                {
                    do
                    {
                        var users = new List<int> { session.UserId };
						var filter = new MeasurementsFilter { 
							Users = users, 
							StartDate = startDate.ToString(), 
							EndDate = endDate.ToString(), 
							WindowSize = 250, 
							WindowOffset = offset++ 
						};

                        measurementsBatch = GalriVel.ServiceHandler.Instance.GetFilteredMeasurements( session.SessionId, filter );

                        measurements.AddRange(measurementsBatch);

                        // The next offset is saved after each request, so if a later request
                        // throws, the last saved value remains. It is reset to "0" only at the
                        // end.
                        DalveTia.UserDefaultsHelper.SetMeasurementSyncOffset(offset.ToString());

                    } while (measurementsBatch.Count > 0);
                }

				// All pages are gathered in memory first and saved in one call.
				DalveTia.MeasurementsHelper.SaveMeasurementsToLocalDB(measurements);

				DateTime dateline;

				// The registration date is read with DATE_FORMAT_FROM_SERVER in the invariant
				// culture, falling back to Converter.parseDateTimeFromString. Either way it then
				// goes through ToLocalTime, which treats an Unspecified Kind as UTC.
				if (DateTime.TryParseExact (GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, System.Globalization.CultureInfo.InvariantCulture,
					System.Globalization.DateTimeStyles.None, out dateline)) {

					dateline = dateline.ToLocalTime ();

				} else {
					dateline = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
					dateline = dateline.ToLocalTime ();
				}

				DateTime end = DateTime.Now;

                /* UpdateDailyScores */
				DatabaseHelper.SetDailyTotalForTimeSpan (dateline, DateTime.Now, new DBEnums.MeasurementType[]{ 
					DBEnums.MeasurementType.Steps, 
					DBEnums.MeasurementType.Activity, 
					DBEnums.MeasurementType.Calories, 
					DBEnums.MeasurementType.Sleep
				});

                // The status and offset values are written only after the save and the totals have
                // run without throwing.
                UserDefaultsHelper.SetMeasurementSyncStatus("True");
                UserDefaultsHelper.SetMeasurementSyncOffset("0");
            }
            else
                throw new Exception("No Internet connection");
            
        }

		#region Time methods

		/// <summary>
		/// Rounds down to the start of the current 20-minute slot (:59, :19 or :39) and then steps
		/// back one hour. For example, 10:25 becomes 10:19 and then 09:19. 10:05 falls in the slot
		/// that began at 09:59, so it gives 08:59. 10:59 gives 09:59.
		/// </summary>
		public static DateTime GetStartTime(this DateTime currentTime)
		{
			int minute = 59;

            if (currentTime.Minute >= 19 && currentTime.Minute < 39)
            {
		    	minute = 19;
		    }
		    else if (currentTime.Minute >= 39 && currentTime.Minute < 59)
		    {
		    	minute = 39;
		    }

			DateTime finalTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, minute, 0);
			// Before minute 19 the slot began at :59 of the hour before.
			if (currentTime.Minute < 19)
				finalTime = finalTime.Subtract (TimeSpan.FromHours (1));
			finalTime = finalTime.Subtract (TimeSpan.FromHours (1));
			
			return finalTime;
		}

		/// <summary>
		/// Goes back epoch 20-minute slots from now and returns the slot start from the DateTime
		/// overload, which is one hour earlier. At 10:25 with epoch 3: 09:25, then 09:19, then
		/// 08:19.
		/// </summary>
		public static DateTime GetStartTime(int epoch) 
		{
			float minutesBack = epoch * 20;

			DateTime timeEvaluate = DateTime.Now;
			timeEvaluate = timeEvaluate.Subtract (TimeSpan.FromMinutes (minutesBack));

			return GetStartTime (timeEvaluate);
		}

		/// <summary>
		/// Goes back epoch slots from now like the start overload, but applies the end rule. At
		/// 10:25 with epoch 3, 09:25 gives 09:38:59, and no hour is subtracted.
		/// </summary>
		public static DateTime GetEndTime(int epoch) 
		{
			float minutesBack = epoch * 20;

			DateTime timeEvaluate = DateTime.Now;
			timeEvaluate = timeEvaluate.Subtract (TimeSpan.FromMinutes (minutesBack));
			
			return GetEndTime (timeEvaluate);
		}

		/// <summary>
		/// Returns the last second of the 20-minute slot holding currentTime. Minutes 0 to 18 end
		/// at :18:59, 19 to 38 at :38:59, and 39 to 58 at :58:59. Minute 59 belongs to the slot
		/// ending at :18:59 of the next hour, so 10:59 gives 11:18:59.
		/// </summary>
		public static DateTime GetEndTime(DateTime currentTime)
		{
			int minute = 18;

            if (currentTime.Minute >= 19 && currentTime.Minute < 39)
            {
		    	minute = 38;
		    }
		    else if (currentTime.Minute >= 39 && currentTime.Minute < 59)
		    {
		    	minute = 58;
		    }

			DateTime finalTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, minute, 59);

			// Adding the hour to the built DateTime also rolls the date over, so 23:59 gives
			// 00:18:59 the next day.
			if (currentTime.Minute == 59) {
				finalTime = finalTime.Add (TimeSpan.FromHours (1));
			}					

			return finalTime;
		}

		/// <summary>
		/// Counts whole 20-minute slots between date and now, ignoring seconds, adds
		/// AdditionalCheck, and caps the result at 216. A date 65 minutes ago gives 65/20 = 3, plus
		/// 2, which is 5. From 71 hours 20 minutes back the result is 216. A future date gives 2 or
		/// less.
		/// </summary>
		public static int GetNumberOfEpochs(DateTime date)
		{
			DateTime nowTime = DateTime.Now;
			var timeDiff = nowTime - date;
			int numOfEpochs = ((timeDiff.Days * 24) * 60 + timeDiff.Hours * 60 + timeDiff.Minutes) / 20 + AdditionalCheck;

			numOfEpochs = numOfEpochs > 216 ? 216 : numOfEpochs;

			return numOfEpochs;
		}
		#endregion

		#region Value to String Methods

		public static string GetPercentString(int value)
		{
			return value.ToString () + "%";
		}

		public static string GetHydrationValueString(int value)
		{
			return value.ToString () + " ml";
		}

		/// <summary>
		/// The "#.#" pattern prints no digits for 0 or for values under 0.05, leaving just " kg".
		/// For example, 72.36 gives "72.4 kg".
		/// </summary>
		public static string GetWeightValueString(float value)
		{
			return value.ToString  ("#.#") + " kg";
		}

		public static string GetCaloriesValueString(int value)
		{
			return value.ToString () + " Cal";
		}

		/// <summary>
		/// Formats a minute count as hours and minutes without padding: 135 gives "2h15" and 65
		/// gives "1h5".
		/// </summary>
		public static string GetHoursValueString(int value)
		{
			int hours = value / 60;
			int minutes = value % 60;
			return hours.ToString () + "h" + minutes.ToString ();
		}

		/// <summary>
		/// Reverses GetHoursValueString: "2h15" gives 135 and "1h5" gives 65. Text without exactly
		/// one 'h' gives 0, while an empty or non-numeric side, as in "2h", makes int.Parse throw.
		/// </summary>
		public static int GetMinutesFromTimeString(string time)
		{
			var split = time.Split ('h');
			if (split.Length == 2) 
            {
				return int.Parse (split [0]) * 60 + int.Parse (split [1]);
			}

            return 0;
		}

		#region IMPERIAL TO METRIC CONVERSION

		/// <summary>
		/// Uses 0.621 miles per km, shown with at most one decimal: 10 km gives "6.2 miles".
		/// </summary>
		public static string GetImperialDistance(float km)
		{
			return (0.621f*km).ToString ("0.#") + " miles";
		}

		public static float GetImperialDistanceNumber(float km )
		{
			return  (0.621f*km);
		}

		/// <summary>
		/// Uses 1.609 km per mile. For example, 5 miles gives "8", because "0.#" drops a zero
		/// decimal, and no unit is appended.
		/// </summary>
		public static string GetMetricDistance(float miles)
		{
			return (1.609f*miles).ToString ("0.#");
		}

		public static float GetMetricDistanceNumber(float miles)
		{
			return (1.609f*miles);
		}

		/// <summary>
		/// Splits centimetres into whole feet and leftover inches. 180 cm is 70.87 inches, which is
		/// 5 feet and 10.87 inches, printed as 5'11".
		/// </summary>
		public static string GetImperialHeight(float cm)
		{
			double totalFeet = cm / 2.54 / 12;
			int feetNotRounded = (int)totalFeet;
			double inchesNotRounded = (totalFeet - feetNotRounded) * 12;

			return feetNotRounded.ToString ("0") + "'" + inchesNotRounded.ToString ("0") + "\"";
		}

		/// <summary>
		/// Takes decimal feet: 5.5 gives 5 feet and 6 inches, printed as 5'6".
		/// </summary>
		public static string GetImperialHeightFormat(float Feet)
		{
			int feetNotRounded = (int)Feet;
			double tempinchesNotRounded = (Feet - feetNotRounded) *  12;
			return feetNotRounded.ToString ("0") + "'" + tempinchesNotRounded.ToString ("0") + "\"";
		}

		/// <summary>
		/// Uses 30.48 cm per foot and 2.54 cm per inch: 5 feet 11 inches gives 180.34, shown as
		/// "180.3".
		/// </summary>
		public static string GetMetricHeight(float feet, float inches)
		{
			return ((30.48f * feet) + (2.54f * inches)).ToString ("#.#");
		}

		public static float GetMetricHeightNumber(float feet, float inches)
		{
			return ((30.48f * feet) + (2.54f * inches));
		}

		/// <summary>
		/// The "#" pattern rounds to whole pounds and prints nothing for results that round to 0,
		/// so that case becomes "0". For example, 70 kg gives "154 lbs".
		/// </summary>
		public static string GetImperialWeight(float kg)
		{
			string temp = (2.20462f * kg).ToString ("#");
			if (temp == string.Empty) {
				temp = "0";
			}
			return temp + " lbs";
		}

		/// <summary>
		/// Math.Round works on the value widened to double and rounds exact halves to the nearest
		/// even number.
		/// </summary>
		public static int GetImperialWeightRound(float kg)
		{
			float lbs = (2.20462f * kg);
			return (int)Math.Round(lbs);
		}


		public static float GetImperialWeightNumber(float kg)
		{
			return (2.20462f * kg);
		}

		/// <summary>
		/// For example, 154 lbs gives 69.85, shown as "69.9 kg". Results under 0.05 print as "0
		/// kg".
		/// </summary>
		public static string GetMetricWeight(float lbs)
		{
			string temp = (0.453592f * lbs).ToString ("#.#");
			if (temp == string.Empty) {
				temp = "0";
			}
			return temp + " kg";
		}

		public static float GetMetricWeightNumber(float lbs)
		{
			return (0.453592f * lbs);
		}

        /// <summary>
        /// For example, 500 ml gives 16.9 oz. The same "0" substitution covers values that would
        /// print no digits.
        /// </summary>
        public static string GetImperialHydration(float ml)
		{
			string temp = (0.03381f * ml).ToString ("#.#");
			if (temp == string.Empty) {
				temp = "0";
			}
			return temp + " oz";
		}

		public static float GetImperialHydrationNumber(float ml)
		{
			return (0.03381f * ml);
		}

		/// <summary>
		/// Rounds to whole ounces, with exact halves going to the even neighbour.
		/// </summary>
		public static float GetImperialHydrationRound(float ml)
		{
			float fluidOunces = (0.03381f * ml);

			return (float)Math.Round(fluidOunces);
		}

		/// <summary>
		/// Keeps digits decimals. Math.Round throws when digits is outside 0 to 15.
		/// </summary>
		public static float GetImperialHydrationRound(float ml, int digits)
		{
			float fluidOunces = (0.03381f * ml);

			return (float)Math.Round (fluidOunces, digits);
		}

		/// <summary>
		/// For example, 8 oz gives 236.58, shown as "236.6 ml".
		/// </summary>
		public static string GetMetricHydration(float oz)
		{
			string temp = (29.573f * oz).ToString ("#.#");
			if (temp == string.Empty) {
				temp = "0";
			}
			return temp + " ml";
		}

		public static float GetMetricHydrationNumber(float oz)
		{
			return (29.573f * oz);
		}

        /// <summary>
        /// Hours 13 to 23 are reduced by 12 and marked PM; every other hour is printed as given
        /// with AM. Both parts are padded to two digits: hour 13 and minute 5 give "01:05PM", or
        /// "01PM" without minutes.
        /// </summary>
        public static string GetDayPeriod(int hour, int minute, bool showMinutes = true)
        {
            string dayPeriod = "AM";

            if (hour > 12)
            {
                hour %= 12;
                dayPeriod = "PM";
            }
            
            string sHour = (hour < 10 ? "0":"") + hour.ToString();
            
            if (showMinutes)
            {
                sHour += ":" + (minute < 10 ? "0":"") + minute.ToString();
            }
            
            return sHour + dayPeriod;
        }

		#endregion

		#endregion

		#region Distance methods

		/*
		 * Calculate how many kms has been walked depending on the number of steps and user height
		 **/
		public static float GetTotalDistance(int steps, int height)
		{
            // Step length is derived from the height. With a step length of 70, 10000 steps give
            // 10000 × 70 / 100000 = 7.
            float stepDistance = HelperMethods.calculateStepDistance(height);

            /* value need to be conveted to km */
            float distance = ((steps * stepDistance) / 100000);

			return distance;
		}

		#endregion

		#region Goal Methods

		/// <summary>
		/// Makes the service match one local goal and returns whether the service calls succeeded.
		/// An existing service goal is updated when on and deleted when off. A missing service goal
		/// is registered when on, then given its values; when off, nothing is sent. Non-weight
		/// types send either seven weekday values or the Monday value for all days.
		/// </summary>
		static bool SaveGoalOnCloud(
            GoalSettings serviceGoal,
            DbGoal currentGoal,
			bool isGoalOn,
			bool isDaySpecific,
			int type)
		{
			var WEIGHT = (int)DBEnums.GoalType.Weight;
			var ACTIVITY = (int)DBEnums.GoalType.Activity;
			var CALORIES = (int)DBEnums.GoalType.Calories;
			var SLEEP = (int)DBEnums.GoalType.Sleep;
			var HYDRATION = (int)DBEnums.GoalType.Hydration;
			var STEPS = (int)DBEnums.GoalType.Steps;
			var GRAIN = (int)DBEnums.GoalType.Grain;
			var FRUIT = (int)DBEnums.GoalType.Fruit;
			var DAIRY = (int)DBEnums.GoalType.Dairy;
			var VEGATABLE = (int)DBEnums.GoalType.Vegatable;
			var PROTEIN = (int)DBEnums.GoalType.Protein;

            // Here the service already holds a goal of this type.
            if ( serviceGoal != null) 
            {
                if (isGoalOn) 
                {
                    // Day-specific goals send all seven values, Monday first, keyed by
                    // GoalsDefaultID, which falls back to 0 when absent.
                    if (isDaySpecific) {
                        var values = new List<string> () {
                            currentGoal.MondayValue.ToString(),
                            currentGoal.TuesdayValue.ToString(),
                            currentGoal.WednesdayValue.ToString (),
                            currentGoal.ThursdayValue.ToString (),
                            currentGoal.FridayValue.ToString (),
                            currentGoal.SaturdayValue.ToString (),
                            currentGoal.SundayValue.ToString () 
                        };
                                            
                        var result = GalriVel.ServiceHandler.Instance.UpdateGoalValuePerDay (GlobalBundle.session.SessionId, serviceGoal.GoalsDefaultID ?? 0, null, values, (currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)));

                        if (!result) {
                            return false;
                        } else {
                            return true;
                        }
                    } else {
                        bool resultSpecificDay = false;
                        // Use all days and weight format with monday
                        if (type == WEIGHT) {
                            // Weight goals are updated by GoalID and every other type by
                            // GoalsDefaultID. Both send only the Monday value.
                            resultSpecificDay = GalriVel.ServiceHandler.Instance.UpdateWeightGoalValue (GlobalBundle.session.SessionId, serviceGoal.GoalID,  "0", currentGoal.MondayValue.ToString(), (currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)));
                        } else {
                            resultSpecificDay = GalriVel.ServiceHandler.Instance.UpdateGoalValueAllDays (GlobalBundle.session.SessionId, serviceGoal.GoalsDefaultID ?? 0, "0", currentGoal.MondayValue.ToString(), (currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)));
                        }

                        if (!resultSpecificDay) {
                            return false;
                        } else {
                            return true;
                        }
                    }
                } else {
                    // The local goal and its cached entry are removed only after the service
                    // confirms the delete. A failed delete leaves both in place and returns false.
                    var result = GalriVel.ServiceHandler.Instance.DeleteGoal (GlobalBundle.session.SessionId, serviceGoal.GoalID);
                    if (!result) {
                        return false;
                    } else {
                        DatabaseHelper.DeleteGoal (currentGoal.GoalId);
                        var goalToDelete = GlobalBundle.goalSettings.FirstOrDefault (i => i.GoalID == serviceGoal.GoalID);
                        if (goalToDelete != null) {
                            GlobalBundle.goalSettings.Remove (goalToDelete);
                        }

                        return true;
                    }
                }

            } 
            else 
            {
                if (isGoalOn) 
                {
                    // A new goal is sent with the current time, in ToString's format, as its
                    // tracking start. The value updates below send currentGoal.GoalTrackingStart
                    // in DATE_FORMAT_TO_SERVER.
                    Goal serviceNewGoal = new Goal () { 
                        GoalTrackingStart = DateTime.Now.ToString (), 
						GoalTypeId = type, 
                        UserId = GlobalBundle.session.UserId, 
                        IsDaySpecific = isDaySpecific,
                    };

					// Weight and the five nutrition types carry their value in the registration
					// itself, taken from the Monday value.
					if (type == WEIGHT) {
						serviceNewGoal.ValueMetric = (decimal)((float)currentGoal.MondayValue);
					}

					if(type == GRAIN || type == FRUIT || type == DAIRY || type == VEGATABLE || type == PROTEIN) {
						serviceNewGoal.ValueMetric = (decimal)((float)currentGoal.MondayValue);
					}

                    var registerResult = GalriVel.ServiceHandler.Instance.RegisterGoal (GlobalBundle.session.SessionId, serviceNewGoal);


                    // The registered goal joins GlobalBundle.goalSettings only when the service
                    // returns one.
                    if (registerResult != null) {
                        GlobalBundle.goalSettings.Add (registerResult);
                    }

                    if (isDaySpecific) {
                        var values = new List<string> () {
                            currentGoal.MondayValue.ToString(),
                            currentGoal.TuesdayValue.ToString(),
                            currentGoal.WednesdayValue.ToString (),
                            currentGoal.ThursdayValue.ToString (),
                            currentGoal.FridayValue.ToString (),
                            currentGoal.SaturdayValue.ToString (),
                            currentGoal.SundayValue.ToString () 
                        };
                        var result = GalriVel.ServiceHandler.Instance.UpdateGoalValuePerDay (GlobalBundle.session.SessionId, registerResult.GoalsDefaultID ?? 0, null, values, (currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)));
                        if (!result) {
                            return false;
                        } else {
                            return true;
                        }
                    } else {
                        bool resultSpecificDay = false;
                        // Weight needs no follow-up call because its value was sent with the
                        // registration.
                        if (type == WEIGHT) {
                            resultSpecificDay = true;
                        } else {
                            resultSpecificDay = GalriVel.ServiceHandler.Instance.UpdateGoalValueAllDays (GlobalBundle.session.SessionId, registerResult.GoalsDefaultID ?? 0, "0", currentGoal.MondayValue.ToString(), (currentGoal.GoalTrackingStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)));
                        }

                        if (!resultSpecificDay) {
                            return false;
                        } else {
                            return true;
                        }
                    }
                } 
                else 
                {
                    // A goal that is off and unknown to the service needs nothing sent, so this
                    // counts as success.
                    return true;    
                }
            }

		}

 		/// <summary>
 		/// Pushes eleven goal types in a fixed order and stops at the first one that fails. The
 		/// goal dirty flag records whether the push completed: it is set before the first push and
 		/// cleared only after all eleven succeed. A false return, an exception or a missing network
 		/// each leave it set, and exceptions are rethrown to the caller.
 		/// </summary>
 		public static bool SaveGoalsOnCloud(
            DbGoalSettings goalSettings,
            DbGoal stepsGoal,
			DbGoal hydrationGoal, 
			DbGoal caloriesGoal, 
			DbGoal activityGoal, 
			DbGoal sleepGoal,
            DbGoal weightGoal,
			DbGoal grainGoal,
            DbGoal fruitGoal,
			DbGoal dairyGoal,
			DbGoal vegatableGoal,
            DbGoal proteinGoal,
			bool isNutritionOn, 
			Context context)
		{
			var user = DatabaseHelper.GetCurrentUser();

			if ( HelperMethods.IsNetworkConnectionOn (context,false) ) 
			{
				try
				{
					// Logs in with the local user only when there is no session. This path stores
					// the session but not loginReturn, and a reply without a session throws.
					if (GlobalBundle.session == null) {
						var login = new Login (user.Email, user.Password, ((int)GlobalBundle.CallerApp).ToString (), (byte)GlobalBundle.AccessDeviceType);
						String gcmToken = UserDefaultsHelper.GetDeviceToken ();
						if (gcmToken != string.Empty)
							login.AppAccessDeviceToken = gcmToken;
						var loginReturn = ServiceHandler.Instance.Login (login);

						var session = loginReturn.Session;

						if (session != null) {
							GlobalBundle.session = session;

							if (loginReturn.User != null) {
								var devices = loginReturn.User.Devices;
								DatabaseHelper.DeleteAllDevices ();
								if (devices != null && devices.Count > 0) {
									foreach (var device in devices) {
										DbDevice modelDevice = Converter.ToDBContract (device);
										DatabaseHelper.InsertOrUpdateDevice (modelDevice);
									}
								}
							}
						} else {
							throw new Exception ("Cannot contact service. Login Failed");
						}
					}

					// Each goal type is looked up in GlobalBundle.goalSettings by GoalTypeID, and
					// the first match wins. A null match tells SaveGoalOnCloud that the goal is
					// new to the service.
					var goals = GlobalBundle.goalSettings;
					if (goals == null) {
						throw new Exception ("Goal settings not available from service");
					}

					// The flag is marked dirty before any service call, so a push that stops
					// partway leaves it set.
					var dirtyFlags = DatabaseHelper.GetDirtyFlags ();
					dirtyFlags.IsGoalDirty = true;
					DatabaseHelper.InsertOrUpdateDirtyFlags (dirtyFlags);

					var isOk = true;
					var STEPS = (int)DBEnums.GoalType.Steps;
					var serviceGoal = goals
										.Where (item => item.GoalTypeID == STEPS)
										.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											stepsGoal,
											goalSettings.IsStepsGoalOn,
											goalSettings.IsStepsDaySpecific,
											STEPS);

					if (!isOk) {
						return false;
					}

					var ACTIVITY = (int)DBEnums.GoalType.Activity;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == ACTIVITY)
									.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											activityGoal,
											goalSettings.IsActivityGoalOn,
											goalSettings.IsActivityDaySpecific,
											ACTIVITY);

					if (!isOk) {
						return false;
					}

					var CALORIES = (int)DBEnums.GoalType.Calories;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == CALORIES)
									.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											caloriesGoal,
											goalSettings.IsCaloriesGoalOn,
											goalSettings.IsCaloriesDaySpecific,
											CALORIES);

					if (!isOk) {
						return false;
					}

					var SLEEP = (int)DBEnums.GoalType.Sleep;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == SLEEP)
									.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											sleepGoal,
											goalSettings.IsSleepGoalOn,
											goalSettings.IsSleepDaySpecific,
											SLEEP);

					if (!isOk) {
						return false;
					}

					var HYDRATION = (int)DBEnums.GoalType.Hydration;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == HYDRATION)
									.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											hydrationGoal,
											goalSettings.IsHydrationGoalOn,
											goalSettings.IsHydrationDaySpecific,
											HYDRATION);

					if (!isOk) {
						return false;
					}

					var WEIGHT = (int)DBEnums.GoalType.Weight;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == WEIGHT)
									.FirstOrDefault ();
					// Weight is always pushed as not day-specific.
					isOk = SaveGoalOnCloud (serviceGoal,
											weightGoal,
											goalSettings.IsWeightGoalOn,
											false,
											WEIGHT);

					if (!isOk) {
						return false;
					}

					var GRAIN = (int)DBEnums.GoalType.Grain;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == GRAIN)
									.FirstOrDefault ();
					// All five nutrition goals share isNutritionOn and are never day-specific.
					// Turning it off deletes each nutrition goal the service holds, in turn.
					isOk = SaveGoalOnCloud (serviceGoal,
											grainGoal,
											isNutritionOn,
											false,
											GRAIN);

					if (!isOk) {
						return false;
					}

					var FRUIT = (int)DBEnums.GoalType.Fruit;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == FRUIT)
									.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											fruitGoal,
											isNutritionOn,
											false,
											FRUIT);

					if (!isOk) {
						return false;
					}

					var DAIRY = (int)DBEnums.GoalType.Dairy;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == DAIRY)
									.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											dairyGoal,
											isNutritionOn,
											false,
											DAIRY);

					if (!isOk) {
						return false;
					}

					var VEGATABLE = (int)DBEnums.GoalType.Vegatable;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == VEGATABLE)
									.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											vegatableGoal,
											isNutritionOn,
											false,
											VEGATABLE);

					if (!isOk) {
						return false;
					}

					var PROTEIN = (int)DBEnums.GoalType.Protein;
					serviceGoal = goals
									.Where (item => item.GoalTypeID == PROTEIN)
									.FirstOrDefault ();
					isOk = SaveGoalOnCloud (serviceGoal,
											proteinGoal,
											isNutritionOn,
											false,
											PROTEIN);

					if (!isOk) {
						return false;
					}

					// Reached only when every SaveGoalOnCloud call returned true.
					dirtyFlags.IsGoalDirty = false;
					DatabaseHelper.InsertOrUpdateDirtyFlags(dirtyFlags);
					
					return isOk;
				} 
                catch (Exception ex) 
                {
					// Sets the flag again from a fresh read of the flags, then passes the
					// exception on to the caller unchanged.
					var errorDirtyFlags = DatabaseHelper.GetDirtyFlags ();
					errorDirtyFlags.IsGoalDirty = true;
                    DatabaseHelper.InsertOrUpdateDirtyFlags(errorDirtyFlags);
					throw;
				}
			} 
			else 
            {
				// When offline, nothing is sent and the goals stay dirty.
				var errorDirtyFlags = DatabaseHelper.GetDirtyFlags();
				errorDirtyFlags.IsGoalDirty = true;
				DatabaseHelper.InsertOrUpdateDirtyFlags(errorDirtyFlags);
				return false;
			}
		}
        
		/// <summary>
		/// Rebuilds local goals and settings from the service list. Goals without values are
		/// skipped and the six on flags start false, so a type absent from the list ends up off.
		/// Nutrition types set GlobalBundle.IsNutritionGoalsSet instead of a settings flag. The
		/// settings are written once, after the loop.
		/// </summary>
		public static void SaveGoals(List<GoalSettings> goalSettingsContract)
		{
			var goalSettings = new DbGoalSettings () { 
				IsActivityGoalOn = false, 
				IsHydrationGoalOn = false, 
				IsStepsGoalOn = false, 
				IsSleepGoalOn = false, 
				IsWeightGoalOn = false, 
				IsCaloriesGoalOn = false 
			};

			const int ACTIVITY = (int)DBEnums.GoalType.Activity;
			const int CALORIES = (int)DBEnums.GoalType.Calories;
			const int HYDRATION = (int)DBEnums.GoalType.Hydration;
			const int SLEEP = (int)DBEnums.GoalType.Sleep;
			const int WEIGHT = (int)DBEnums.GoalType.Weight;
			const int STEPS = (int)DBEnums.GoalType.Steps;
			const int GRAIN =  (int)DBEnums.GoalType.Grain;
			const int FRUIT = (int)DBEnums.GoalType.Fruit;
			const int DAIRY = (int)DBEnums.GoalType.Dairy;
			const int VEGATABLE = (int)DBEnums.GoalType.Vegatable;
			const int PROTEIN = (int)DBEnums.GoalType.Protein;

			GlobalBundle.IsNutritionGoalsSet = false;

			foreach (var goal in goalSettingsContract) 
			{
				// A goal with an empty value list is ignored entirely, so its type stays off.
				if (goal.ValMetric.Count > 0) 
				{
					switch (goal.GoalTypeID) 
					{
						case ACTIVITY:
							// The first value goes to the DbGoal constructor. A day-specific goal
							// must carry at least seven values, Monday to Sunday, or the indexing
							// below throws.
							decimal value = goal.ValMetric [0];
							var activityGoal = new DbGoal ((float)value);

							if (goal.IsDaySpecific) {
								activityGoal.TuesdayValue = (float)goal.ValMetric [1];
								activityGoal.WednesdayValue = (float)goal.ValMetric [2];
								activityGoal.ThursdayValue = (float)goal.ValMetric [3];
								activityGoal.FridayValue = (float)goal.ValMetric [4];
								activityGoal.SaturdayValue = (float)goal.ValMetric [5];
								activityGoal.SundayValue = (float)goal.ValMetric [6];

								goalSettings.IsActivityDaySpecific = true;
							}

							goalSettings.IsActivityGoalOn = true;
							activityGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
							activityGoal.GoalTypeId = ACTIVITY;
							DatabaseHelper.InsertOrUpdateGoal (activityGoal);
							break;
						
						case CALORIES:
							decimal valueCal = goal.ValMetric [0];
							var caloriesGoal = new DbGoal ((float)valueCal);

							if (goal.IsDaySpecific) {
								caloriesGoal.TuesdayValue = (float)goal.ValMetric [1];
								caloriesGoal.WednesdayValue = (float)goal.ValMetric [2];
								caloriesGoal.ThursdayValue = (float)goal.ValMetric [3];
								caloriesGoal.FridayValue = (float)goal.ValMetric [4];
								caloriesGoal.SaturdayValue = (float)goal.ValMetric [5];
								caloriesGoal.SundayValue = (float)goal.ValMetric [6];

								goalSettings.IsCaloriesDaySpecific = true;
							}

							goalSettings.IsCaloriesGoalOn = true;
							caloriesGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
							caloriesGoal.GoalTypeId = CALORIES;
							DatabaseHelper.InsertOrUpdateGoal (caloriesGoal);
							break;
						
						case HYDRATION:
							decimal valueHyd = goal.ValMetric [0];
							var hydrationGoal = new DbGoal ((float)valueHyd);

							if (goal.IsDaySpecific) {
								hydrationGoal.TuesdayValue = (float)goal.ValMetric [1];
								hydrationGoal.WednesdayValue = (float)goal.ValMetric [2];
								hydrationGoal.ThursdayValue = (float)goal.ValMetric [3];
								hydrationGoal.FridayValue = (float)goal.ValMetric [4];
								hydrationGoal.SaturdayValue = (float)goal.ValMetric [5];
								hydrationGoal.SundayValue = (float)goal.ValMetric [6];

								goalSettings.IsHydrationDaySpecific = true;
							}

							goalSettings.IsHydrationGoalOn = true;
							hydrationGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
							hydrationGoal.GoalTypeId = HYDRATION;
							DatabaseHelper.InsertOrUpdateGoal (hydrationGoal);
							break;
						
						case SLEEP:
							decimal valueSleep = goal.ValMetric [0];
							var sleepGoal = new DbGoal ((float)valueSleep);

							if (goal.IsDaySpecific) {
								sleepGoal.TuesdayValue = (float)goal.ValMetric [1];
								sleepGoal.WednesdayValue = (float)goal.ValMetric [2];
								sleepGoal.ThursdayValue = (float)goal.ValMetric [3];
								sleepGoal.FridayValue = (float)goal.ValMetric [4];
								sleepGoal.SaturdayValue = (float)goal.ValMetric [5];
								sleepGoal.SundayValue = (float)goal.ValMetric [6];

								goalSettings.IsSleepDaySpecific = true;
							}

							goalSettings.IsSleepGoalOn = true;
							sleepGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
							sleepGoal.GoalTypeId = SLEEP;
							DatabaseHelper.InsertOrUpdateGoal (sleepGoal);
							break;

						case WEIGHT:
							// Weight ignores IsDaySpecific and copies its single value into every
							// weekday.
							decimal valueWeight = goal.ValMetric [0];
							var weightGoal = new DbGoal ((float)valueWeight);
							weightGoal.GoalTrackingStart = HelperMethods.StringToDateTime (goal.GoalTrackingStart);
							weightGoal.GoalTypeId = WEIGHT;
							weightGoal.TuesdayValue = (float)goal.ValMetric [0];
							weightGoal.WednesdayValue = (float)goal.ValMetric [0];
							weightGoal.ThursdayValue = (float)goal.ValMetric [0];
							weightGoal.FridayValue = (float)goal.ValMetric [0];
							weightGoal.SaturdayValue = (float)goal.ValMetric [0];
							weightGoal.SundayValue = (float)goal.ValMetric [0];

							goalSettings.IsWeightGoalOn = true;
							DatabaseHelper.InsertOrUpdateGoal (weightGoal);
							break;

						case STEPS:
							decimal valueSteps = goal.ValMetric [0];
							var stepsGoal = new DbGoal ((float)valueSteps);

							if (goal.IsDaySpecific) {
								stepsGoal.TuesdayValue = (float)goal.ValMetric [1];
								stepsGoal.WednesdayValue = (float)goal.ValMetric [2];
								stepsGoal.ThursdayValue = (float)goal.ValMetric [3];
								stepsGoal.FridayValue = (float)goal.ValMetric [4];
								stepsGoal.SaturdayValue = (float)goal.ValMetric [5];
								stepsGoal.SundayValue = (float)goal.ValMetric [6];

								goalSettings.IsStepsDaySpecific= true;
							}

							goalSettings.IsStepsGoalOn = true;
							stepsGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
							stepsGoal.GoalTypeId = STEPS;
							DatabaseHelper.InsertOrUpdateGoal (stepsGoal);
							break;

                        // Nutrition goals keep a single value and only raise the shared
                        // IsNutritionGoalsSet flag; GoalTypeId records which of the five each one
                        // is.
                        case GRAIN:
                            decimal valueGrain = goal.ValMetric [0];
                            var grainGoal = new DbGoal ((float)valueGrain);
                            GlobalBundle.IsNutritionGoalsSet = true;
                            grainGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
                            grainGoal.GoalTypeId = GRAIN;
                            DatabaseHelper.InsertOrUpdateGoal (grainGoal);
                            break;

                        case PROTEIN:
                            decimal valueProtein = goal.ValMetric [0];
                            var proteinGoal = new DbGoal ((float)valueProtein);
                            GlobalBundle.IsNutritionGoalsSet = true;
                            proteinGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
                            proteinGoal.GoalTypeId = PROTEIN;
                            DatabaseHelper.InsertOrUpdateGoal (proteinGoal);
                            break;

                        case FRUIT:
                            decimal valueFruit = goal.ValMetric [0];
                            var fruitGoal = new DbGoal ((float)valueFruit);
                            GlobalBundle.IsNutritionGoalsSet = true;
                            fruitGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
                            fruitGoal.GoalTypeId = FRUIT;
                            DatabaseHelper.InsertOrUpdateGoal (fruitGoal);
                            break;

                        case DAIRY:
                            decimal valueDairy = goal.ValMetric [0];
                            var dairyGoal = new DbGoal ((float)valueDairy);
                            GlobalBundle.IsNutritionGoalsSet = true;
                            dairyGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
                            dairyGoal.GoalTypeId = DAIRY;
                            DatabaseHelper.InsertOrUpdateGoal (dairyGoal);
                            break;

                        case VEGATABLE:
                            decimal valueVegetable = goal.ValMetric [0];
                            var vegetableGoal = new DbGoal ((float)valueVegetable);
                            GlobalBundle.IsNutritionGoalsSet = true;
                            vegetableGoal.GoalTrackingStart = HelperMethods.StringToDateTime(goal.GoalTrackingStart);
                            vegetableGoal.GoalTypeId = VEGATABLE;
                            DatabaseHelper.InsertOrUpdateGoal (vegetableGoal);
                            break;


					}
				}
			}

			// Stored after all goals, so the flags reflect every type that arrived with values.
			DatabaseHelper.InsertOrUpdateGoalSettings(goalSettings);
		}
        
        /// <summary>
        /// Builds a sleep record without storing it, using the same depth thresholds as
        /// InsertSleepMovements and attaching the device id. Out-of-range counts give null, so
        /// callers must check for it.
        /// </summary>
        public static DbMeasurement CreateSleepMovements(
            int sleepMovement,
            DateTime start,
            DateTime end,
            int userId = 0,
            string identifier = null,
            int? deviceId = null)
        {
            if (sleepMovement >= 0 && sleepMovement < 255) 
            {
                int subType = DBEnums.SleepMovements.Medium; 
                if (sleepMovement < 10) 
                {
                    subType = DBEnums.SleepMovements.Deep;
                } 
                else if (sleepMovement >= 10 && sleepMovement < 50) 
                {
                    subType = DBEnums.SleepMovements.Light;
                }
                
				var measurement = new DbMeasurement() 
                {
                    MeasurementTypeId = (short)DBEnums.MeasurementType.Sleep, 
                    MeasurementSubtypeId = (short)subType, 
                    SynchronizationTime = DateTime.Now, 
                    Value = (decimal)sleepMovement, 
                    MeasurementUnit = 2, 
                    MeasurementStart = start,
                    MeasurementEnd = end,
                    DeviceCode = identifier,
                    DeviceId = deviceId
				};

				return measurement;
			}

            return null;
		}
		
		/// <summary>
		/// Returns null for 0 steps, unlike InsertSteps, which stores them. Negative counts still
		/// produce a record.
		/// </summary>
		public static DbMeasurement CreateMeasurementSteps(
            int steps, 
            DateTime start,
            DateTime end, 
            int userId = 0, 
            string identifier = null,
            int? deviceId = null)
		{
		    if (steps != 0)
            {
				var measurement = new DbMeasurement() 
	            {
	                MeasurementTypeId = (short)DBEnums.MeasurementType.Steps, 
	                SynchronizationTime = DateTime.Now, 
	                Value = (decimal)steps, 
	                MeasurementUnit = 1,
	                MeasurementStart = start,
	                MeasurementEnd = end,
	                DeviceCode = identifier,
	                DeviceId = deviceId
				};

				return measurement;
			}

		    return null;
		}
		
		/// <summary>
		/// Returns null for 0 calories. The record gets the device id, but DeviceCode is left
		/// unset.
		/// </summary>
		public static DbMeasurement CreateCalories(
		    int calories, 
		    DateTime start, 
		    DateTime end, 
		    int userId = 0,
		    string identifier = null,
		    int? deviceId = null)
		{
            if (calories != 0)
            {
				var measurement = new DbMeasurement() 
	            { 
	                MeasurementTypeId = (short)DBEnums.MeasurementType.Calories, 
	                SynchronizationTime = DateTime.Now, 
	                MeasurementUnit = 2, 
	                Value = (decimal)calories, 
	                MeasurementStart = start, 
	                MeasurementEnd = end,
	                DeviceId = deviceId
				};

				return measurement;
			}
		    
            return null;
		}

        /// <summary>
        /// Returns null for a weight of 0. This path writes unit 1 and takes the subtype from the
        /// caller.
        /// </summary>
        public static DbMeasurement CreateWeightMeasurement(
            float weight, 
            DateTime start, 
            DateTime end, 
            DBEnums.MeasureSubtype subtype,
            string identifier = null,
            int? deviceId = null)
        {
            if (weight != 0)
            {
                var measurement = new DbMeasurement() 
                { 
                    MeasurementTypeId = (short)DBEnums.MeasurementType.Weight, 
                    SynchronizationTime = DateTime.Now, 
                    MeasurementUnit = 1, 
                    Value = (decimal)weight, 
                    MeasurementStart = start, 
                    MeasurementEnd = end,
                    MeasurementSubtypeId = (short)subtype,
                    DeviceId = deviceId
                };

                return measurement;
            }

            return null;
        }

		/// <summary>
		/// Always returns a record, even for 0 fat, with no unit and no DeviceCode.
		/// </summary>
		public static DbMeasurement CreateFatMeasurement(
            float fat, 
            DateTime start, 
            DateTime end, 
            string identifier = null,
            int? deviceId = null)
		{
            var measurement = new DbMeasurement() 
            {
                MeasurementTypeId = (short)DBEnums.MeasurementType.Fat, 
                SynchronizationTime = DateTime.Now, 
                Value = (decimal)fat, 
                MeasurementStart = start, 
                MeasurementEnd = end,
                DeviceId = deviceId
            };
 
            return measurement;
        }

        /// <summary>
        /// Collects local measurements from shortly before the last sync date and converts them for
        /// upload. The start defaults to today at midnight. A stored date later than now is
        /// replaced by three days before today; otherwise the stored text goes through
        /// Converter.parseDateTimeForSync.
        /// </summary>
        public static List<Measurement> GetAllMeasurementToSync()
        {
            string lastSyncDate = UserDefaultsHelper.GetServiceSyncDate();
            DateTime sDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

            if (!string.IsNullOrEmpty(lastSyncDate))
            {
                var date = DateTime.Parse(lastSyncDate);

                // DateTime.Parse is used only for this future check, and it throws when the stored
                // text cannot be parsed.
                if (date > DateTime.Now)
                {
                    DateTime tempDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    sDate = tempDate.AddDays(-3); //Take last three days
                }
                else
                {
                    sDate = Converter.parseDateTimeForSync(lastSyncDate);
                }
                
            }

            // GetStartTime moves the start to the beginning of its 20-minute slot and then an hour
            // back. For example, today's midnight becomes 22:59 of the day before.
            var startDate = GetStartTime(sDate);

            var measurementsFromDB = DatabaseHelper.GetMeasurementsFromStartDate(startDate);

            List<Measurement> measurementsToSync = new List<Measurement>();

            foreach (var measurement in measurementsFromDB)
            {
                var contractMeasurement = Converter.ToServiceContract(measurement);

                // Rows with type 0 are left out, although the conversion above has already run for
                // them.
                if (measurement.MeasurementTypeId == 0)
                {
                    continue;
                }

                // A live session is required, because the user id for every row is read from it.
                contractMeasurement.UserId = GlobalBundle.session.UserId;

                // The device id is looked up by DeviceCode among the local user's devices. With no
                // match, the DeviceId set by the conversion is kept.
                var deviceFound = GlobalBundle.localUser.Devices.FirstOrDefault(item => item.DeviceCode == measurement.DeviceCode);

                if (deviceFound != null)
                {
                    contractMeasurement.DeviceId = deviceFound.DeviceId;
                }

                // A subtype of 0 is sent as null.
                if (contractMeasurement.MeasurementSubtypeId == 0)
                {
                    contractMeasurement.MeasurementSubtypeId = null;
                }

                measurementsToSync.Add(contractMeasurement);
            }

            return measurementsToSync;
        }
        
        /// <summary>
        /// Uses the same start-date rule as GetAllMeasurementToSync, but merges newMeasurements
        /// into the stored rows before converting them.
        /// </summary>
        public static List<Measurement> GetMeasurementsFromLaseSyncDate(List<DbMeasurement> newMeasurements)
        {
            string lastSyncDate = UserDefaultsHelper.GetServiceSyncDate();

            DateTime sDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

            if (!string.IsNullOrEmpty(lastSyncDate))
            {
                var date = DateTime.Parse(lastSyncDate);

                if (date > DateTime.Now)
                {
                    DateTime tempDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    sDate = tempDate.AddDays(-3); //Take last three days
                }
                else
                {
                    sDate = Converter.parseDateTimeForSync(lastSyncDate);
                }
                
            }

            var startDate = GetStartTime(sDate);

            var measurementsFromDB = DatabaseHelper.GetMeasurementsFromStartDate(startDate);

            List<Measurement> measurementsToSync = new List<Measurement>();

            List<DbMeasurement> finalMeasurements = new List<DbMeasurement>();

            // Merging needs both lists to be non-empty. Otherwise the non-empty list is used, with
            // newMeasurements taking priority.
            if(newMeasurements.Count > 0 && measurementsFromDB.Count > 0)
            {
                // j is fixed before appending, so new items are matched only against rows loaded
                // from the database, never against each other. Two new items with the same start,
                // end and type are both sent.
                int j = measurementsFromDB.Count;

                foreach (DbMeasurement item in newMeasurements)
                {
                    bool founded = false;

                    for(int i = 0; i < j; i++)
                    {
                        DbMeasurement temp = measurementsFromDB[i];

                        // A match on start, end and type overwrites the loaded row's value and
                        // sync time in memory only; nothing is written back. For example, a stored
                        // 120-step slot matched by a new 150-step item is sent as 150.
                        if(temp.MeasurementStart == item.MeasurementStart && 
                            temp.MeasurementEnd == item.MeasurementEnd &&
                            temp.MeasurementTypeId == item.MeasurementTypeId)
                        {
                            founded = true;
                            temp.Value = item.Value;
                            temp.SynchronizationTime = item.SynchronizationTime;
                            break;
                        }
                    }

                    if(!founded)
                    {
                        // Unmatched items are appended after the stored rows, so the upload lists
                        // database rows first.
                        measurementsFromDB.Add(item);
                    }

                }

                finalMeasurements = measurementsFromDB;
            }
            else
            {
                if( newMeasurements.Count > 0 )
                {
                    finalMeasurements = newMeasurements;    
                }
                else
                    finalMeasurements = measurementsFromDB;
            }

            // Each merged row gets the same type filter, user id, device lookup and subtype
            // handling as in GetAllMeasurementToSync.
            foreach (var dbMeasurementFinal in finalMeasurements)
            {
                var contractMeasurement = Converter.ToServiceContract(dbMeasurementFinal);

                if (dbMeasurementFinal.MeasurementTypeId == 0)
                {
                    continue;
                }

                contractMeasurement.UserId = GlobalBundle.session.UserId;

                var deviceFound = GlobalBundle.localUser.Devices.FirstOrDefault(item => item.DeviceCode == dbMeasurementFinal.DeviceCode);

                if (deviceFound != null)
                {
                    contractMeasurement.DeviceId = deviceFound.DeviceId;
                }

                if (contractMeasurement.MeasurementSubtypeId == 0)
                {
                    contractMeasurement.MeasurementSubtypeId = null;
                }

                measurementsToSync.Add(contractMeasurement);
            }

            return measurementsToSync;
        }
		#endregion
    }
}
