/*
 * Compares doubles within a tolerance, built on two tests: IsEqual checks the absolute difference
 * against tol, and IsGreater/IsLess need the difference to exceed tol. The other tests negate or
 * combine these two. The Compare overloads map an operator string to them, and the int overload
 * goes through the double one with zero tolerance. The default tol is MathConst.Tolerance, 1E-6.
 */
using System;
using FENBEVO.DesignRule;

namespace FENBEVO.IDBAlgorithm
{
    public static class DoubleExtend
    {
        public static bool IsEqual(this double left, double right, double tol = MathConst.Tolerance)
        {
            // The test is strict, so a difference of exactly tol is not equal; it is not greater
            // either, since IsGreater needs more than tol.
            return Math.Abs(left - right) < tol;
        }

        public static bool IsNotEqual(this double left, double right, double tol = MathConst.Tolerance)
        {
            return !IsEqual(left, right, tol);
        }

        public static bool IsGreater(this double left, double right, double tol = MathConst.Tolerance)
        {
            return left - right > tol;
        }

        public static bool IsLess(this double left, double right, double tol = MathConst.Tolerance)
        {
            return right - left > tol;
        }

        public static bool IsNotGreater(this double left, double right, double tol = MathConst.Tolerance)
        {
            return !left.IsGreater(right, tol);
        }

        public static bool IsNotLess(this double left, double right, double tol = MathConst.Tolerance)
        {
            return !left.IsLess(right, tol);
        }

        /// <summary>
        /// The bounds may come in either order and are inclusive within tol: IsBetween(10.0000005,
        /// 0, 10) is true because 10.0000005 exceeds 10 by less than 1E-6.
        /// </summary>
        public static bool IsBetween(this double d, double d1, double d2, double tol = MathConst.Tolerance)
        {
            var smaller = Math.Min(d1, d2);
            var greater = Math.Max(d1, d2);

            return d.IsNotLess(smaller, tol) && d.IsNotGreater(greater, tol);
        }

        public static bool Compare(this double left, double right, string compare_op,
            double tol = MathConst.Tolerance)
        {
            // Operator text that is not listed returns false instead of throwing.
            switch (compare_op)
            {
                case "<":
                    return left.IsLess(right, tol);
                case ">":
                    return left.IsGreater(right, tol);
                case "=":
                    return left.IsEqual(right, tol);
                case "<=":
                    return left.IsNotGreater(right, tol);
                case ">=":
                case "contains":
                    return left.IsNotLess(right, tol);
                default:
                    return false;
            }
        }

        /// <summary>
        /// An unlisted op.Name leaves the result false. When op.BoolValue is set, the result is
        /// compared with it, so BoolValue false inverts the test: "abc" contains "b" gives true,
        /// then false.
        /// </summary>
        public static bool Compare(this string left, string right, Op op)
        {
            var result = false;

            switch (op.Name)
            {
                case "==":
                case "=":
                    result = left == right;
                    break;
                case "!=":
                    result = left != right;
                    break;
                case "contains":
                    result = left.Contains(right);
                    break;
            }

            if (op.BoolValue.HasValue)
            {
                return result == op.BoolValue.Value;
            }

            return result;
        }

        public static bool Compare(this int left, int right, string compare_op)
        {
            // Every operator except "=" uses the double overload with tol 0, which makes < and >
            // strict: for 3 <= 3, IsNotGreater tests 0 > 0, gets false, and returns true.
            return compare_op == "=" ? left == right : Compare(left, right, compare_op, 0);
        }

        public static double Square(this double d)
        {
            return Math.Pow(d, 2);
        }
    }
}
