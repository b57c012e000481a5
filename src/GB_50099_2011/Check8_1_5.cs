/*
 * Flags outside windows and curtain walls in primary and middle schools whose lowest point lies
 * less than 0.9 m above their storey's elevation. Each offender becomes one component under a
 * single shared issue case, with its measured height in the text.
 */
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    /// <summary>
    /// GB 50099-2011-8.1.5
    /// </summary>
    [ClauseIndex(Number = "GB 50099-2011-8.1.5")]
    public class Check8_1_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issue = new IssueDic();

            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }

            var outsideWindows = CheckUtils.GetOutsideWindowandCurtainWall(false);
            // With no such windows null is returned, the same as for a building that is not a
            // school.
            if (!outsideWindows.Any())
            {
                return null;
            }

            var generalDesc = new Description("临空窗台的高度低于0.90m");
            foreach (var outsideWindow in outsideWindows)
            {
                var storey = StoreyUtils.GetStorey(outsideWindow);
                // Elements whose storey cannot be resolved are skipped, not reported.
                if (storey != null)
                {
                    double stoeryOrigin = storey.Elevation;
                    // Sill height is the bounding-box minimum Z minus the storey elevation,
                    // converted to metres and rounded; e.g. a box bottom at 3,850 on a storey at
                    // 3,000 gives about 0.85 m, which fails.
                    var windowSillHeight = UnitUtils.Mm2MRound(IDBGeometryUtils.GetBoundingBox(outsideWindow).Min.Z - stoeryOrigin);
                    if (windowSillHeight < 0.9)
                    {
                        var description = new Description(string.Format("临空窗台的高度为{0}m，低于0.9m", windowSillHeight));
                        var component = IssueModelUtils.GetComponent(outsideWindow, description);
                        // Every component shares case "0" and generalDesc, so all of them group
                        // under one issue while each keeps its own measured text.
                        issue.AddComponent(new IssueCaseInfo("0", generalDesc), component);
                    }
                }
            }
            return new IssueModel(issue);
        }
    }
}
