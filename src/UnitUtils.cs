/*
 * Provides double extension methods that convert between metres and millimetres by a factor of
 * 1000. Some also round, using away-from-zero rounding by default, and some turn the value into
 * text with an "m", "mm" or "m2" suffix. The string forms use the default double.ToString, except
 * for the digits overload of Mm2MString, which uses a fixed-point format.
 */
using System;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 单位换算工具类
    /// </summary>
    static class UnitUtils
    {
        public static double M2Mm(this double value)
        {
            // The float literal 1000f widens to exactly 1000.0 as a double. Example: 2.5 becomes
            // 2500.
            return value * 1000f;
        }

        public static string M2MmString(this double value)
        {
            var ret = M2Mm(value);
            return ToMmString(ret);
        }

        public static string ToMmString(this double value)
        {
            // Uses the default, culture-sensitive ToString, so the digits and the decimal
            // separator are not fixed.
            return AppendMillimeter(value.ToString());
        }

        public static double RoundAwayFromZero(this double value, int digits)
        {
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        public static double M2MmRound(this double value, int digits, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
        {
            // Converts first and then rounds in millimetres. Example: 1.23456 m with 1 digit gives
            // 1234.6.
            return Math.Round(M2Mm(value), digits, midpointRounding);
        }

        public static string M2MmRoundString(this double value, int digits, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
        {
            return ToMmString(M2MmRound(value, digits, midpointRounding));
        }

        public static double Mm2M(this double value)
        {
            return value / 1000f;
        }

        /// <summary>
        /// mm单位转m
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double L2CM(this double value)
        {
            // Divides by 1000, which gives the same result as Mm2M.
            return value / 1000f;
        }

        public static string Mm2MString(this double value)
        {
            var ret = Mm2M(value);
            return ToMString(ret);
        }

        public static string Mm2MString(this double value, int digits)
        {
            var ret = Mm2M(value);
            // Builds a fixed-point format such as "F2". Example: 1234 mm with 2 digits gives
            // "1.23m".
            string format = string.Format("F{0}", digits);
            return AppendMeter(ret.ToString(format));
        }

        public static string ToMString(this double value)
        {
            return AppendMeter(value.ToString());
        }

        public static string AppendMeter(string value)
        {
            return value + "m";
        }

        public static string ToM2String(this double value)
        {
            return AppendSquareMeter(value.ToString());
        }

        public static string AppendSquareMeter(string value)
        {
            return value + "m2";
        }

        public static string AppendMillimeter(string value)
        {
            return value + "mm";
        }

        /// <summary>
        /// 从mm转成m精度
        /// </summary>
        /// <param name="value"></param>
        /// <param name="digits"></param>
        /// <param name="midpointRounding"></param>
        /// <returns></returns>
        public static double Mm2MRound(this double value, int digits = 2, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
        {
            // Converts first and then rounds in metres. Example: 1234 mm with the default 2 digits
            // gives 1.23.
            return Math.Round(Mm2M(value), digits, midpointRounding);
        }

        /// <summary>
        /// 从mm转成m精度，并转成带单位的字符串
        /// </summary>
        /// <param name="value"></param>
        /// <param name="digits"></param>
        /// <param name="midpointRounding"></param>
        /// <returns></returns>
        public static string Mm2MRoundString(this double value, int digits = 2, MidpointRounding midpointRounding = MidpointRounding.AwayFromZero)
        {
            return ToMString(Mm2MRound(value, digits, midpointRounding));
        }
    }
}
