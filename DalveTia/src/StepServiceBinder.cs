/*
 * Lets MainScreenActivity bind to StepService. The binder carries the service instance, and the
 * connection hands that binder to the activity and tracks whether the binding is live.
 */
using System;
using Android.Content;
using Android.Bluetooth;
using Android.Widget;
using Android.Views;
using Android.OS;

namespace DalveTia
{
	public class StepServiceBinder : Binder
	{

		StepService stepService;

		public StepServiceBinder (StepService service)
		{
			stepService = service;
		}

		public StepService StepService {
			get { return stepService; }
		}
	}

	public class StepServiceConnection : Java.Lang.Object, IServiceConnection
	{
		private MainScreenActivity activity;

		public StepServiceConnection (MainScreenActivity activity)
		{
			this.activity = activity;
		}

		public void OnServiceConnected (ComponentName name, IBinder service)
		{
			// The cast gives null for any other binder type, and then the activity's state is left
			// unchanged.
			StepServiceBinder binder = service as StepServiceBinder;
			if (binder != null) {
				activity.stepsBinder = binder;
				activity.isBoundSteps = true;
			}
		}

		public void OnServiceDisconnected (ComponentName name)
		{
			// Only the bound flag is cleared; the activity keeps its stored binder.
			activity.isBoundSteps = false;
		}
	}

}
