/*
 * Checks railings along open edges in residential buildings. The edges come from rooms named as
 * outer corridors, balconies or inner courtyards, and from every roof with valid geometry. Each
 * target's 2D boundary loops are stored by element id. Railings on the same storey are matched
 * when a location point or path endpoint lies within MaxRailingRange of those loops. Each matched
 * railing is tested for minimum clear height by storey band and for maximum spacing between
 * vertical bars. A failing railing is reported once, attached to the first target that found it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.DesignRule;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-6.1.3")]
    public class Check6_1_3 : ClauseInspector
    {
        /// <summary>
        /// Search radius handed to IDBGeometryUtils.BesideRoomBoundary as its limit, in the same
        /// length unit as the railing geometry.
        /// </summary>
        const double MaxRailingRange = 200;
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            bool is_residence = BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo( _data));
            if (!is_residence) return null;

            var issues = new IssueDic();

            // 带有临空空间的名字
            var requiredRoomNames = new List<string>() { "外廊", "阳台", "内天井" };
            var roomList = _data.GetRooms().FindAll(r => {
                foreach (var name in requiredRoomNames) {
                    if (r.Name.Contains(name)) return true;
                }
                return false;
            });

            // 栏杆
            var railingList = _data.Get<Railing>();
            // 屋面
            var roofList = _data.Get<Roof>();
            // 扶栏
            var handrailList = _data.Get<Handrail>();
            // 主体图元
            var elementRefList = CheckUtils.GetRailingReference();

            var targetObjList = new List<GraphicElement>();
            // Filled for every element added to targetObjList, so the lookup in the main loop
            // always finds an entry.
            var loopDic = new Dictionary<long, List<List<ICurve2d>>>();

            roomList.ForEach(r => {
                loopDic[r.Id] = r.BoundaryLoops.ConvertJsonToBoundaryLoops2d();
                targetObjList.Add(r);
            });

            roofList.ForEach(r => {
                var geom = new IDBGeometry(r);
                // Roofs with invalid geometry are left out of both targetObjList and loopDic.
                // Valid ones contribute their top-surface edges, flattened to 2D, as one loop.
                if (geom.IsVaild) {
                    var topSurface = geom.GetTopSurface();
                    List<List<ICurve2d>> loops = new List<List<ICurve2d>>() {
                        topSurface.Select(x => new Segment2d(Point3dUtils.To2d(x.StartPoint), Point3dUtils.To2d(x.EndPoint)) as ICurve2d).ToList()
                    };
                    loopDic[r.Id] = loops;
                    targetObjList.Add(r);
                }
            });

            string commentKey = "外廊、内天井及上人屋面等临空处的栏杆栏板";
            // A railing id is added only once it produces an issue. A railing near two targets is
            // therefore reported against the first one. A railing that passes stays eligible and
            // is tested again for the next target, with the same result.
            List<long> IdsOfRailingHandled = new List<long>();

            foreach (var obj in targetObjList) {
                var loops = loopDic[obj.Id];
                if (loops.Any()) {
                    // Only railings on the target's own storey are considered. A target with an
                    // empty loop list is skipped.
                    var nearbyRailings = GetNearbyRailing(loops, railingList.FindAll(r => r.IsSameStorey(obj)), MaxRailingRange);
                    foreach (var railing in nearbyRailings) {
                        if (IdsOfRailingHandled.Contains(railing.Id)) continue;

                        var storeyNo = StoreyUtils.GetStoreyNo(StoreyUtils.GetStorey(railing));
                        // The storey band picks the label here and the height limit in
                        // CheckRailingClearance. Storey 6 falls in the lower band with 1050, and
                        // storey 7 in the upper band with 1100.
                        Description CommentDescription = new Description((storeyNo <= 6 ? "六层及六层以下" : "七层及七层以上") + commentKey, true);
                        Description Description = new Description(string.Format("{0}F的栏杆或栏板", storeyNo), true);

                        var handrail = CheckUtils.GetHandrail(railing, handrailList);
                        var clearance = CheckUtils.GetRailingClearance(railing, elementRefList, handrail);

                        var comment = CheckRailingClearance(storeyNo, clearance);
                        var result = CheckDistOfVerticalBars(railing);

                        CommentDescription.Append(comment);
                        if (!string.IsNullOrEmpty(comment)) {
                            // The measured value is appended only when its check returned a
                            // message. The separator depends on whether Description is already
                            // valid at that moment.
                            Description.Append("净高为" + UnitUtils.Mm2MRoundString(clearance), Description.IsValid() ? Separator.Comma : Separator.None);
                        }

                        CommentDescription.Append(result);
                        if (!string.IsNullOrEmpty(result)) {
                            // Safe to read .Value here: result is non-empty only when the lifted
                            // comparison against 100 was true, and that comparison is false for a
                            // null distance.
                            Description.Append("垂直杆件净间距为" + UnitUtils.Mm2MRoundString(railing.DistofVerticalBars.Value), Description.IsValid() ? Separator.Comma : Separator.None);
                        }

                        // The issue is raised and the railing marked as handled only when
                        // Description reports valid after the appends.
                        if (Description.IsValid()) {
                            IdsOfRailingHandled.Add(railing.Id);
                            var component = railing.GetComponent(Description, new List<GraphicElement>() { obj });
                            issues.AddComponent(new IssueCaseInfo(CommentDescription), component);
                        }
                    }
                }
            }
            return new IssueModel(issues);
        }

        List<Railing> GetNearbyRailing(List<List<ICurve2d>> roomBoundaries, List<Railing> railingList, double limit)
        {
            var nearbyRailings = new List<Railing>();
            foreach (var rail in railingList) {
                if (IsRailingBesideBoundary(roomBoundaries, rail, limit)) {
                    nearbyRailings.Add(rail);
                }
            }
            return nearbyRailings;
        }

        /// <summary>
        /// When StrLocation is non-empty and yields a point, that single point decides the result.
        /// Otherwise the path loops are parsed and each curve's start and end points are tested,
        /// returning true at the first hit. An empty loop list gives false.
        /// </summary>
        bool IsRailingBesideBoundary(List<List<ICurve2d>> roomBoundaries, Railing rail, double limit)
        {
            Point2d? end = null;
            if (!string.IsNullOrEmpty(rail.StrLocation)) 
                end = JsonConverter.ToPoint2ds(rail.StrLocation).FirstOrDefault();
            if (end != null) {
                return IDBGeometryUtils.BesideRoomBoundary(end.Value, roomBoundaries, limit);
            }

            var loops = JsonConverter.ConvertJsonToBoundaryLoops2d(rail.PathLoops);
            if (!loops.Any()) {
                return false;
            }

            foreach (var loop in loops) {
                foreach (var curve in loop) {
                    if (IDBGeometryUtils.BesideRoomBoundary(curve.GetStartPoint(), roomBoundaries, limit))
                        { return true; }
                    if (IDBGeometryUtils.BesideRoomBoundary(curve.GetEndPoint(), roomBoundaries, limit))
                        { return true; }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string on pass. For example, clearance 1080 on storey 7 is below 1100
        /// and gets a message, while the same clearance on storey 6 meets 1050 and passes.
        /// </summary>
        string CheckRailingClearance(int storeyNo, double clearance)
        {
            string result = string.Empty;
            double valMin = storeyNo <= 6 ? 1050 : 1100;
            if (CheckUtils.CheckDimension(clearance, valMin, RelationOption.LessThan)) {
                result = "净高低于" + valMin.Mm2MString();
            }
            return result;
        }

        /// <summary>
        /// Uses a strict greater-than on a nullable value: 100 passes, 101 fails, and a null
        /// distance produces no message.
        /// </summary>
        string CheckDistOfVerticalBars(Railing railing)
        {
            string result = string.Empty;
            double valMax = 100;
            if (railing.DistofVerticalBars > valMax) {
                result = "垂直杆件间净距大于" + valMax.Mm2MString();
            }
            return result;
        }
    }
}
