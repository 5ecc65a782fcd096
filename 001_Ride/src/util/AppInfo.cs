/*
 * Reads the executing assembly's version string once, keeps it in a static field and returns the
 * stored value on later calls.
 */
using System.Reflection;

namespace Ride.util
{
	internal static class AppInfo
	{
		private static string sVerNo   = "";
		private static string sVerCode = "";
		
		public static string getVerNo()
		{
			if (string.IsNullOrEmpty(sVerNo)) {
				sVerNo = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			return sVerNo;
		}
	}
}
