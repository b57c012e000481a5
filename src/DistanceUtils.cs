/*
 * Finds the shortest plan-view segment between the top-surface outlines of two graphic elements.
 * Each element is wrapped in IDBGeometry, and null is returned as soon as either wrapper is
 * invalid. Every pair of top-surface segments, converted to 2D, is measured with
 * CurveUtils.GetDistance, and the shortest resulting segment is kept.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 两图元绝对距离
    /// </summary>
    public static class DistanceUtils
    {
        /// <summary>
        /// 获取图元最近距离
        /// 只需要不严格计算最近距离的尽量调用这个函数，已提升计算效率
        /// </summary>
        /// <param name="graEleA"></param>
        /// <param name="graEleB"></param>
        /// <returns></returns>
        public static Segment2d GetGraphicElementsDistance(GraphicElement graEleA, GraphicElement graEleB)
        {
            IDBGeometry instanceA = new IDBGeometry(graEleA);
            if(!instanceA.IsVaild)
            {
                return null;
            }

            IDBGeometry instanceB = new IDBGeometry(graEleB);
            if (!instanceB.IsVaild)
            {
                return null;
            }

            var segmentsA = instanceA.GetTopSurface();
            var segmentsB = instanceB.GetTopSurface();
            Curve2dIndexPoint ptOnCurveA;
            Curve2dIndexPoint ptOnCurveB;
            CurveUtils.GetMinDistance(segmentsA.ConvertAll<ICurve2d>(o => o.To2d()), segmentsB.ConvertAll<ICurve2d>(o => o.To2d()), out ptOnCurveA, out ptOnCurveB);

            double minDistance = double.MaxValue;
            Segment2d resultSegment2d = null;

            foreach (var segmentA in segmentsA)
            {
                foreach (var segmentB in segmentsB)
                {
                    Segment2d tempDistance = CurveUtils.GetDistance(segmentA.To2d(), segmentB.To2d());
                    if (tempDistance != null)
                    {
                        // Lengths are rounded with Mm2MRound before they are compared. Because the
                        // update requires minDistance.IsGreater(dt1), pairs that tie after
                        // rounding keep the earlier pair.
                        double dt1 = tempDistance.GetLength().Mm2MRound();
                        if (minDistance.IsGreater(dt1))
                        {
                            minDistance = dt1;
                            resultSegment2d = tempDistance;
                        }
                    }
                }
            }

            // Null is returned when no pair produced a segment, for example when either top
            // surface is empty.
            return resultSegment2d;
        }
    }
}
