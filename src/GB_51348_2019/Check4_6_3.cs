/*
 * Defines clearance limits of 0.8 m to beams and 1.0 m to slabs, both stored in millimetres. It
 * also provides a helper that tests whether a plan point lies beneath a slab's downward-facing
 * triangles.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_51348_2019
{
    /// <summary>
    /// GB 51348-2019-4.6.3配电网络配电设备的室内布当符合下列条件之一时，应采用架空敷设
    /// </summary>
    [ClauseIndex(Number = "GB 51348-2019-4.6.3")]
    public class Check4_6_3 : ClauseInspector
    {
        readonly double LimitToBeam = UnitUtils.M2Mm(0.8);
        readonly double LimitToSlab = UnitUtils.M2Mm(1.0);

        bool IsPointUnderSlab(Slab slab,Point2d loc)
        {
            bool res = false;
            IDBGeometry idbg = new IDBGeometry(slab);
            if(!idbg.IsVaild)
            {
                return res;
            }
            var faces = idbg.GetDownwardTriangles();
            if(!faces.Any())
            {
                return res;
            }
            // Lifts the 2D point to the lowest Z of the first downward triangle, then tests it
            // against every downward face. An invalid slab geometry, or one with no downward
            // faces, yields false.
            Point3d loc3d = Point2dUtils.To3d(loc,faces[0].MinZ());
            res = faces.Any(testc => testc.IsInside(loc3d));
            return res;
        }
    }
}
