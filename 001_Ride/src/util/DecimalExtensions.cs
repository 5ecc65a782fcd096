/*
 * Extension methods that let float and decimal values call the DecimalUtils rounding and
 * formatting helpers directly, with two decimal places as the default scale. Also adds strict
 * float comparisons.
 */
namespace Ride.util
{
    static class DecimalExtensions
    {
        public static float ToFloat(this decimal value, int scale = 2)
        {
            return DecimalUtils.Trim(value, scale);
        }

        public static decimal ToDecimal(this float value, int scale = 2)
        {
            return DecimalUtils.Trim2decimal(value, scale);
        }

        public static float Trim(this float value, int scale = 2)
        {
            return DecimalUtils.Trim(value, scale);
        }

        public static string Format(this float value)
        {
            return DecimalUtils.Format(value);
        }

        public static string Trim2Str(this float value, int scale = 2)
        {
            return DecimalUtils.Trim2Str(value, scale);
        }

        public static decimal Diff(this float value, double another, int scale = 2)
        {
            return DecimalUtils.Diff(value, another, scale);
        }

        public static float Down(this float value, int scale = 2)
        {
            return DecimalUtils.Down(value, scale);
        }

        public static string Format3(this float value)
        {
            return DecimalUtils.Format3(value);
        }
        public static string Format4(this float value)
        {
            return DecimalUtils.Format4(value);
        }


        /// <summary>
        /// These comparisons test the CompareTo result, so NaN counts as smaller than every number
        /// and equal to NaN, unlike the &lt; and == operators.
        /// </summary>
        public static bool Gt(this float self, float other)
        {
            return self.CompareTo(other) == 1;
        }

        /// <summary>
        /// Both ends are excluded: 5f.Between(1, 5) is false and 3f.Between(1, 5) is true. When v1
        /// is above v2, the result is always false.
        /// </summary>
        public static bool Between(this float self, float v1, float v2)
        {
            return self.Gt(v1) && self.Lt(v2);
        }

        public static bool Lt(this float self, float other)
        {
            return self.CompareTo(other) == -1;
        }

        public static bool Eq(this float self, float other)
        {
            return self.CompareTo(other) == 0;
        }
    }
}
