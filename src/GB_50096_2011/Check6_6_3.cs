/*
 * Measures each building-entrance space that a door connects to. It casts a line through the
 * door's location along its facing orientation and intersects that line with the space's boundary
 * segments. The span between the crossing points, less the door's opening width when the door
 * opens into the space, is compared with a required length minus a 10 mm tolerance. That length is
 * 2000 mm for buildings of seven or more overground storeys and 1500 mm below that. Shortfalls
 * become issues showing the platform with its door; non-residences and models without entrance
 * spaces return null.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 6.6.3 建筑入口处平台宽度不应小于建筑入口的宽度，平台深度不应小于1.50m
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.6.3")]
    public class Check6_6_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var building = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (BuildingInfoUtils.IsResidence(building) == false)
            {
                return null;
            }

            ///输出结果
            IssueDic issueDic = new IssueDic();
            double eps = 10;

            var entranceList = _data.GetSpaces(SpaceCategory.BuildingEntrance);
            if (!entranceList.Any()) return null;
            int oNum = StoreyUtils.GetOvergroundStoreyCount();
            var _doorList = _data.Get<Door>();
            // Entrances with no connecting door are dropped here, so they are never measured.
            var platforms = entranceList.FindAll(x => _doorList.Any(d => d.ConnectToSpace(x)));
            int DediredCheckLengthInMM = 2000;
            string storeyRange = "七层及七层以上";
            string expectedLengthStr = "2.0m";
            if (oNum < 7)
            {
                DediredCheckLengthInMM = 1500;
                storeyRange = "七层以下";
                expectedLengthStr = "1.5m";
            }

            foreach (var entrance in platforms)
            {
                // When several doors connect to one entrance, only the first in the list is used.
                Door door = _doorList.Find(d => d.ConnectToSpace(entrance));
                var doorLocation = JsonConverter.ToPoint2d(door.StrLocation).Value;
                var doorOrientation = JsonConverter.ToVector2d(door.FacingOrientation).Value;
                var doorLine = new Line2d(doorLocation, doorOrientation);
                var entranceBL = JsonConverter.ConvertJsonToBoundaryLoops2d(entrance.BoundaryLoops);
                var points = new List<Point2d>();
                foreach (var loop in entranceBL)
                    foreach (var curve in loop)
                        if (curve is Segment2d)
                        {
                            var pt = LineUtils.Cross(doorLine, curve as Segment2d);
                            if (pt != null)
                                points.Add(pt.Value);
                        }

                // With fewer than two crossings the span is undefined, so the entrance is skipped
                // without an issue.
                if (points.Count >= 2)
                {
                    // Uses the first and last crossings in loop order, which need not be the
                    // farthest pair when more than two are found.
                    var platformDistance = points.First().Distance(points.Last());
                    if (door.IsToSpace(entrance))
                    {
                        double sWith = door.OpeningWidth;
                        platformDistance -= sWith;
                    }

                    // The 10 mm eps lowers the bar: with 2000 required, a span of 1995 passes and
                    // 1985 is reported.
                    if (platformDistance < (DediredCheckLengthInMM - eps))
                    {
                        Description description = new Description($"{storeyRange}住宅建筑入口平台宽度为" +
                                                                 UnitUtils.Mm2MRoundString(platformDistance) +
                                                                 $"，不应小于" + expectedLengthStr, false);

                        var component = IssueModelUtils.GetComponent(
                            entrance,
                            description,
                            new List<GraphicElement>() { door });

                        Description description2 = new Description($"{storeyRange}住宅建筑入口平台(" + entrance.Name +
                                                                  $")宽度为" +
                                                                  UnitUtils.Mm2MRoundString(platformDistance) +
                                                                  $"，不应小于" + expectedLengthStr, false);

                        issueDic.AddComponent(new IssueCaseInfo("0", description2),
                            component);
                    }
                }
            }

            return new IssueModel(issueDic);
        }
    }
}
