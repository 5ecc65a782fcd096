/*
 * Parses, rounds, cuts and formats numbers for display and calculation. The parse helpers swallow
 * every exception and return zero. The Trim family rounds half away from zero. Down floors
 * instead, and parse2fen truncates after rounding.
 */
using System;
using System.Globalization;

namespace Ride.util;

public static class DecimalUtils
{
    public static int ParseInt(string value)
    {
        // Any parse failure, including null or "abc", yields 0 through Safe instead of throwing.
        return Safe(() => int.Parse(value));
    }
    
    public static long ParseLong(string value)
    {
        return Safe(() => long.Parse(value));
    }

    public static float Parse(string value)
    {
        return Safe(() => float.Parse(value));
    }

    public static float Trim(this double value, int decimals = 2)
    {
        // Midpoints go away from zero: 0.125 to two decimals gives 0.13 rather than the banker's
        // 0.12.
        return (float)Math.Round(value, decimals, MidpointRounding.AwayFromZero);
    }
    
    public static float Trim(decimal value, int decimals = 2)
    {
        return (float)(float)Math.Round(value, decimals, MidpointRounding.AwayFromZero);
    }

    public static decimal Trim2decimal(double value, int decimals = 2)
    {
        return Math.Round((decimal)value, decimals, MidpointRounding.AwayFromZero);
    }
    
    public static decimal Trim2decimal(string value, int decimals = 2)
    {
        // Unlike the Parse helpers, this one uses the invariant culture and is not wrapped in
        // Safe, so bad input throws.
        return Math.Round(decimal.Parse(value, CultureInfo.InvariantCulture), decimals, MidpointRounding.AwayFromZero);
    }

    public static decimal Diff(double v1, double v2, int decimals = 2)
    {
        return Trim2decimal(v1 - v2, decimals);
    }

    public static bool Compare(double v1, double v2, int decimals = 2)
    {
        // Two values are equal when they match after rounding: 1.004 and 1.001 both become 1.00
        // and compare true.
        return Trim2decimal(v1, decimals) == Trim2decimal(v2, decimals);
    }

    /// <summary>
    /// Called as s.Trim() with no arguments, this binds to string.Trim instead, so call it as
    /// DecimalUtils.Trim(s).
    /// </summary>
    public static float Trim(this string value, int decimals = 2)
    {
        return Trim(Parse(value), decimals);
    }

    public static string Trim2Str(double value, int decimals = 2)
    {
        return Trim(value, decimals).ToString() ?? "";
    }

    public static float Down(double value, int decimals = 2)
    {
        var b = Math.Pow(10, decimals);
        // Rounding the scaled value to four places first removes floating noise before the floor.
        // For example, 1.239 becomes 123.9, floors to 123 and returns 1.23. Negatives move away
        // from zero, so -1.231 gives -1.24.
        return (float)(Math.Floor(Math.Round(value * b, 4)) / b);
    }

    public static string Format(float value)
    {
        return value.ToString("0.00");
    }
    
    public static string Format(double value)
    {
        return value.ToString("0.00");
    }

    public static string Format(string value)
    {
        return Trim(value).ToString("0.00");
    }
    
    public static string Format3(float value)
    {
        return value.ToString("0.000");
    }
    
    public static string Format3(string value)
    {
        return Trim(value, 3).ToString("0.000");
    }
    
    public static string Format4(float value)
    {
        return value.ToString("0.0000");
    }

    private static T? Safe<T>(Func<T> action)
    {
        try
        {
            return action();
        }
        catch (Exception)
        {
            return default;
        }
    }

    public static int parse2fen(string value)
    {
        return parse2fen(Trim(value));
    }
    
    public static int parse2fen(float value)
    {
        // Rounding to four places absorbs float error, so 1233.99998 becomes 1234 before the int
        // cast. The cast then truncates any remaining fraction, so 12.345 gives 1234.
        value = Trim(value * 100, 4);
        return (int)value;
    }

    public static decimal mul(float v1, float v2, int decimals = 2)
    {
        return Trim2decimal(v1 * v2, decimals);
    }
}
