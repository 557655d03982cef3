/*
 * Reports a valid login whenever GlobalBundle.session is not null, and holds a public force-logout
 * flag.
 */
using GalriVel;
using Newtonsoft.Json;
using Android.Util;
using Android.Content;
using Android.App;
namespace DalveTia
{
	public static class LoginHelper
	{
		public static bool ValidLoginExists()
		{
			if (GlobalBundle.session == null)
				return false;
			if (GlobalBundle.session.SessionId != null)
				return true;
			return true;
		}
		public static bool isForceLogOut = false;
	}
}
