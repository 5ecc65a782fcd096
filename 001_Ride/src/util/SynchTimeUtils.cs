/*
 * Sets the Windows clock from network time. GetNetDateTime makes an HTTPS request with a
 * three-second timeout and returns the response's Date header, or an empty string on any failure.
 * SynchTime parses that header, converts it between time zones, copies the fields into a
 * SYSTEMTIME and passes it to SetSystemTime. Errors are logged instead of thrown.
 */
using System;
using System.Runtime.InteropServices;

namespace Ride.util
{
	public static class SynchTimeUtils
	{
		/// <summary>
		/// Sequential layout keeps the fields in the order the Win32 SYSTEMTIME structure expects.
		/// SynchTime leaves DayOfWeek at 0.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEMTIME
		{
			public ushort Year; // 年
			public ushort Month; // 月
			public ushort DayOfWeek; // 星期几（一至日）
			public ushort Day; // 日
			public ushort Hour; // 时
			public ushort Minute; // 分
			public ushort Second; // 秒
			public ushort Milliseconds; // 毫秒
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetSystemTime(ref SYSTEMTIME st);

		public static void SynchTime(){
			try{
				string netTime = GetNetDateTime();
				// An empty result means the request or the header lookup failed, and the clock is
				// left unchanged.
				if (netTime.IsEmpty())
				{
					return;
				}

				// Parses the RFC 1123 form used in HTTP Date headers. The invariant culture lets
				// the English day and month names parse under any system locale.
				DateTimeOffset webTime =
					DateTimeOffset.ParseExact(netTime, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", System.Globalization.CultureInfo.InvariantCulture);
				TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("China Standard Time");
				DateTimeOffset webTimeConvert = TimeZoneInfo.ConvertTime(webTime, timeZone);
				// ToLocalTime converts to the machine's own time zone. The struct below is filled
				// from the fields of that value.
				webTimeConvert = webTimeConvert.ToLocalTime();

				var st = new SYSTEMTIME
				{
					Year = (ushort) webTimeConvert.Year,
					Month = (ushort) webTimeConvert.Month,
					Day = (ushort) webTimeConvert.Day,
					Hour = (ushort) webTimeConvert.Hour,
					Minute = (ushort) webTimeConvert.Minute,
					Second = (ushort) webTimeConvert.Second,
					Milliseconds = (ushort) webTimeConvert.Millisecond
				};
				SetSystemTime(ref st);
			}
			catch (Exception e){
				LogHelper.Info($"修改时间异常：{e.Message}");
			}
		}

		public static string GetNetDateTime(){
			System.Net.WebRequest wr = null;
			System.Net.WebResponse response=null;
			System.Net.WebHeaderCollection headerCollection=null;
			string dateTimeNetResult = string.Empty;
			try{
				wr =System.Net.WebRequest.Create("https://www.baidu.com");
				wr.Timeout = 3000;
				wr.Credentials = System.Net.CredentialCache.DefaultCredentials;

				response = wr.GetResponse();

				headerCollection = response.Headers;
				// Header names are compared exactly against "Date", and the first match is kept.
				foreach (string headerKey in headerCollection)
				{
					if (headerKey != @"Date") continue;
					dateTimeNetResult = headerCollection[headerKey];
					break;
				}
				
				return dateTimeNetResult;
			}
			catch (Exception){
				// Any network or timeout exception yields the empty string.
				return dateTimeNetResult;
			}
			finally{
				// Aborts the request and closes the response on every path, including failures.
				if (wr != null)
					wr.Abort();
				if (response != null)
					response.Close();
				if(headerCollection!=null)
					headerCollection.Clear();
			}
		}
	}
}
