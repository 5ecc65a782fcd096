/*
 * Converts between the Unix epoch and DateTime values, and formats the current time as strings.
 * Timestamps count from 1970-01-01 UTC. The parsing overloads convert their results to the
 * machine's local time zone.
 */
using System;

namespace Ride.util;

public static class DateUtils
{
    public static long getTimeStamp()
    {
        // Convert.ToInt64 rounds the fractional milliseconds to the nearest whole value instead of
        // truncating them.
        return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
    }

    public static long getTimeStampSeconds()
    {
        return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
    }

    public static DateTime FormatDate(string timeStamp, bool isSeconds = false)
    {
        var dtStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Appending zeros scales the digits into 100-nanosecond ticks: seconds get seven zeros
        // (×10,000,000) and milliseconds get four (×10,000), so "1500" in milliseconds becomes
        // 15,000,000 ticks.
        var lTime = long.Parse(timeStamp + (isSeconds ? "0000000" : "0000"));
        var toNow = new TimeSpan(lTime);
        return dtStart.Add(toNow).ToLocalTime();
    }

    public static string GetCurFormatDate()
    {
        var dtStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Whole seconds since the epoch are scaled to ticks by appending seven zeros, so the
        // result has no sub-second part.
        var lTime = long.Parse(getTimeStampSeconds() + "0000000");
        var toNow = new TimeSpan(lTime);
        return dtStart.Add(toNow).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
    }
    
    public static string GetCurFormatDateTo()
    {
        // The epoch is shifted into local time first, so adding the elapsed seconds gives a local
        // clock reading in compact yyyyMMddHHmmss form.
        var dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        var lTime = long.Parse(getTimeStampSeconds() + "0000000");
        var toNow = new TimeSpan(lTime);
        return dtStart.Add(toNow).ToString("yyyyMMddHHmmss");
    }
    
    public static string SimpleFormat(this DateTime dt)
    {
        return dt.ToString("yyyy-MM-dd");
    }
    
    public static string SimpleFormat()
    {
        return DateTime.Now.ToString("HH:mm:ss");
    }

    public static string GetCurDate()
    {
        return DateTime.Now.ToString("yyyy-MM-dd");
    }
    
    public static string FormatDate(DateTime dt, string format = "yyyy-MM-dd")
    {
        return dt.ToString(format);
    }
    
    public static DateTime FormatDate(long unixTimestamp)
    {
        var dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        dt = dt.AddSeconds(unixTimestamp);
        dt = dt.ToLocalTime();
        return dt;
    }

}
