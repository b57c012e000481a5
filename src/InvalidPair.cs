
/*
 * Holds two 2D curves plus a dimension segment, and treats two pairs as equal when they have the
 * same curves in either order, whatever their segments.
 */
namespace FENBEVO.IDBAlgorithm {
    public class InvalidPair : System.IEquatable<InvalidPair>
    {
        public FENBEVO.GeomAlgoWrapper.ICurve2d Curve1 { get; set; }
        public FENBEVO.GeomAlgoWrapper.ICurve2d Curve2 { get; set; }
        public FENBEVO.GeomAlgoWrapper.Segment2d DimensionSegment { get; set; }

        public InvalidPair(FENBEVO.GeomAlgoWrapper.ICurve2d curve1, FENBEVO.GeomAlgoWrapper.ICurve2d curve2, FENBEVO.GeomAlgoWrapper.Segment2d dimension)
        {
            this.Curve1 = curve1;
            this.Curve2 = curve2;
            this.DimensionSegment = dimension;
        }

        public bool Equals(InvalidPair other)
        {
            if (other == null)
                return false;
            // Curves are compared with CurveUtils.IsEqual rather than by reference;
            // DimensionSegment never takes part.
            if (CurveUtils.IsEqual(other.Curve1, this.Curve1) && CurveUtils.IsEqual(other.Curve2, this.Curve2))
                return true;
            // A swapped match also counts, so pair (A, B) equals pair (B, A).
            if (CurveUtils.IsEqual(other.Curve1, this.Curve2) && CurveUtils.IsEqual(other.Curve2, this.Curve1))
                return true;
            return false;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not an InvalidPair becomes null through the as cast and so
            // compares unequal.
            return Equals(obj as InvalidPair);
        }

        public override int GetHashCode()
        {
            // The sum does not depend on order, so (A, B) and (B, A) get the same hash, in line
            // with Equals.
            return this.Curve1.GetHashCode() + this.Curve2.GetHashCode();
        }
    }
}
