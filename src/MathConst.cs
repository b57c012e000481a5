/*
 * Holds the 1E-6 tolerance that the comparison helpers here use by default.
 */
namespace FENBEVO.IDBAlgorithm
{
    public class MathConst
    {
        public const double Tolerance = 1E-6;
    }
}
