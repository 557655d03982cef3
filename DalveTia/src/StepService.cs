/*
 * Keeps today's step count in a static holder and raises PropertyChanged("StepsToday") on every
 * set, even when the value is unchanged. Bound clients receive a StepServiceBinder over this
 * service, and OnStartCommand returns Sticky so the system recreates the service after killing it.
 */
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;

namespace DalveTia
{
    /// <summary>
    /// Counts the phone's steps for today and tells bound clients when the count changes
    /// ("StepsToday").
    /// </summary>
    [Service]
    public class StepService : Service, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int StepsToday
        {
            get { return StepCounterSettingsHelper.CurrentDaySteps; }
            set
            {
                StepCounterSettingsHelper.CurrentDaySteps = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StepsToday"));
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return new StepServiceBinder(this);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }
    }

    public static class StepCounterSettingsHelper
    {
        /// <summary>
        /// A static value held in process memory only, so a new process starts it at 0.
        /// </summary>
        public static int CurrentDaySteps { get; set; }
    }
}
