/*
 * Checks elevated roof walkways, external corridors, stair spaces, platforms and balconies in
 * primary and middle schools for guard railings at open edges that reach at least 1.10 m. For each
 * such room above ground, every boundary edge is matched to a nearby railing or wall. Matched
 * hosts are measured for height, while unmatched edges are probed on both sides for slab underfoot
 * to decide whether they open onto a drop. Both findings are merged into one description per room,
 * with the failing hosts attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    /// <summary>
    /// GB 50099-2011-8.1.6
    /// </summary>
    [ClauseIndex(Number = "GB 50099-2011-8.1.6")]
    public class Check8_1_6 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issue = new IssueDic();

            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }

            // 上人屋面 外廊 楼梯间 平台 阳台
            var requiredSpaceNames = new Dictionary<SpaceCategory, string>
            {
                { SpaceCategory.RoofWalkableArea,"上人屋面" },
                { SpaceCategory.ExternalCorridor,"外廊" },
                { SpaceCategory.StairSpace,"楼梯间" },
                { SpaceCategory.PlatformSpace,"平台" },
                { SpaceCategory.BalconySpace,"阳台" },
            };

            // Only rooms whose category is a key of the map are kept, so the name lookups by
            // room.SpaceCategory below always find an entry.
            var spaces = _data.GetRooms().FindAll(x => x.IsOneOf(requiredSpaceNames.Keys.ToArray()));

            // Ground elevation is scaled by 1000 to match room coordinates. The 500 tolerance
            // serves twice: rooms less than 500 above ground are skipped, and it is the
            // slab-distance threshold passed to IsRinku.
            double groundEle = BuildingInfoUtils.GetDefaultBuildingInfo(_data).GroundElevation * 1000;
            double tolerance = 500;
            // 计算空间内栏杆里的信息
            var railings = _data.Get<Railing>();
            // 计算空间内墙里的信息
            var walls = _data.Get<Wall>();
            // 计算房间内的楼板信息
            var slabs = _data.Get<Slab>();

            // Bounding boxes are cached by element id for the per-room filters and the wall-height
            // lookup; ToDictionary throws if two elements share an id.
            var railingInfo = railings.ToDictionary(x => x.Id, x => IDBGeometryUtils.GetBoundingBox(x));
            var wallInfo = walls.ToDictionary(x => x.Id, x => IDBGeometryUtils.GetBoundingBox(x));
            // Upward-facing triangles of all slabs are pooled into one list, which IsRinku
            // searches for floor near a probe point.
            var slabInfo = new List<Triangle>();
            slabs.ForEach(x =>
            {
                IDBGeometry g = new IDBGeometry(x);
                var triangles = g.GetUpwardTriangles();
                slabInfo.AddRange(triangles);
            });
            var handrails = _data.Get<Handrail>();
            // 相当于计算房间内的可能有临空块的附属
            var roomSideObjs = CheckUtils.GetRailingReference();

            foreach (var room in spaces)
            {
                var roomLoc = JsonConverter.ToPoint3d(room.StrLocation).Value;
                // Example: with ground at 0, a room located at Z 300 gives 300 < 500, so it counts
                // as ground level and is skipped.
                if (roomLoc.Z - groundEle < tolerance)
                {
                    continue;
                }

                // 附近的墙
                var nearWalls = walls.FindAll(x => BetweenBox(wallInfo[x.Id], roomLoc, 10));
                // 附近的栏杆
                var nearRailings = railings.FindAll(x => BetweenBox(railingInfo[x.Id], roomLoc, 10));

                // 原来的问题是找到的临空面跟栏杆离的太远，临空面附近找不到栏杆就判断成没设置防护栏杆
                // 将栏杆的轮廓拆分开
                var pathLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(room.BoundaryLoops);
                List<GraphicElement> targetHosts = new List<GraphicElement>();
                List<ICurve2d> validCurves = new List<ICurve2d>();
                // Each boundary edge lands in exactly one list: the first wall or railing within
                // 300 of its midpoint becomes a host, and edges with no host go to validCurves to
                // be tested for an open drop.
                foreach (var loop in pathLoops)
                {
                    foreach (var curve in loop)
                    {
                        var targetSpace = FindNearbyElement(curve, nearWalls, nearRailings, 300);
                        if (targetSpace == null)
                        {
                            validCurves.Add(curve);
                        }
                        else
                        {
                            targetHosts.Add(targetSpace);
                        }
                    }
                }
                double minSize = double.MaxValue;
                List<GraphicElement> fixHostGEs = new List<GraphicElement>();
                foreach (var host in targetHosts)
                {
                    double railingClearance;
                    // A railing host's clear height comes from CheckUtils using the handrail
                    // hosted on that railing, if any. A wall host's height is its top minus the
                    // room location Z.
                    if (host is Railing)
                    {
                        // 检查的是栏杆净高
                        railingClearance = CheckUtils.GetRailingClearance(host, roomSideObjs, handrails.FirstOrDefault(x => x.HostId == host.Id));
                    }
                    else
                    {
                        // 检查的是墙体的顶部与房间顶部底部
                        railingClearance = wallInfo[host.Id].Max.Z - roomLoc.Z;
                    }
                    // Example: a wall top 1,050 above the room point gives about 1.05 m, under
                    // 1.1, so the wall is listed and minSize becomes 1.05 unless a lower host is
                    // found.
                    var railingClearanceMin = UnitUtils.Mm2MRound(railingClearance);
                    if (railingClearanceMin < 1.1)
                    {
                        fixHostGEs.Add(host);
                        minSize = Math.Min(minSize, railingClearanceMin);

                    }
                }

                bool hasRinku = false;
                foreach (var curve in validCurves)
                {
                    // Probe points sit 300 from the edge midpoint along the edge's perpendicular,
                    // one on each side, at the room's height.
                    var dir = new Vector2d(curve.GetStartPoint(), curve.GetEndPoint());
                    dir.Normalize();
                    Point2d midPoint = CurveUtils.GetMidPoint(curve).Value;
                    var tempPoint = midPoint.Translated(new Vector2d(dir.Y, -dir.X) * 300);
                    // One open side is enough to mark the room; continue skips the second probe
                    // for that edge.
                    if (IsRinku(slabInfo, tempPoint.To3d(roomLoc.Z), tolerance))
                    {
                        hasRinku = true;
                        continue;
                    }
                    tempPoint = midPoint.Translated(new Vector2d(-dir.Y, dir.X) * 300);
                    if (IsRinku(slabInfo, tempPoint.To3d(roomLoc.Z), tolerance))
                    {
                        hasRinku = true;
                        continue;
                    }
                }
                // resultDesc carries the general case text, while campusDesc adds the storey
                // number for the per-room component.
                var resultDesc = new Description(requiredSpaceNames[room.SpaceCategory] ?? "", true);
                var campusDesc = new Description(string.Format("位于{0}F的{1}", StoreyUtils.GetStoreyNo(room), requiredSpaceNames[room.SpaceCategory]), true);
                if (hasRinku)
                {
                    resultDesc.Append("临空处未设置防护栏杆");
                    campusDesc.Append("临空处未设置防护栏杆");
                }
                if (fixHostGEs.Count > 0)
                {
                    // A comma is used only when the open-edge text was already appended, so both
                    // findings read as one sentence.
                    resultDesc.Append("防护栏杆净高低于1.10m", separator: resultDesc.IsValid() ? Separator.COMMA : Separator.BLANK);
                    campusDesc.Append(string.Format("防护栏杆的净高为{0}m，低于1.10m", minSize), separator: campusDesc.IsValid() ? Separator.COMMA : Separator.BLANK);
                }
                // Only rooms whose description passes IsValid are reported, with the railings and
                // walls below 1.10 m attached as related elements.
                if (!campusDesc.IsValid())
                {
                    continue;
                }
                var campus = IssueModelUtils.GetComponent(room, campusDesc, fixHostGEs);
                issue.AddComponent(new IssueCaseInfo("0", resultDesc), campus);
            }
            return new IssueModel(issue);
        }
        
        /// <summary>
        /// True when the box covers the height pt.Z + tolerance, with its bottom no higher and its
        /// top at least that high. Example: with a room at Z 3,000 and tolerance 10, a wall
        /// spanning 2,900–4,000 passes and one starting at 3,020 fails.
        /// </summary>
        private bool BetweenBox(BoundingBox3d box, Point3d pt, double tolerance)
        {
            if (box.Min.Z - pt.Z > tolerance)
            {
                return false;
            }

            return (box.Max.Z - pt.Z).IsNotLess(tolerance);
        }

        /// <summary>
        /// Railings are tried before walls, so an edge near both is hosted by the railing, and the
        /// first element within tolerance of the edge midpoint wins. Railing distance is taken to
        /// each curve of its path loops, wall distance to its location segment, and only the first
        /// extremum is compared.
        /// </summary>
        private GraphicElement FindNearbyElement(ICurve2d curve, List<Wall> walls, List<Railing> railings, double tolerance)
        {
            var midPoint = CurveUtils.GetMidPoint(curve).Value;
            foreach (var railing in railings)
            {
                foreach (var loop in JsonConverter.ConvertJsonToBoundaryLoops2d(railing.PathLoops))
                {
                    foreach (var curve1 in loop)
                    {
                        Extrema2dPoint2Curve extrema = new Extrema2dPoint2Curve(curve1);
                        extrema.Perform(midPoint);
                        if (extrema.NbExt() == 0 || extrema.Distance(0) > tolerance)
                        {
                            continue;
                        }

                        return railing;
                    }
                }
            }
            foreach (var wall in walls)
            {
                Extrema2dPoint2Curve extrema = new Extrema2dPoint2Curve(JsonConverter.ToSegment2d(wall.StrLocation));
                extrema.Perform(midPoint);
                if (extrema.NbExt() == 0 || extrema.Distance(0) > tolerance)
                {
                    continue;
                }

                return wall;
            }
            return null;
        }
        /// <summary>
        /// Returns false as soon as any slab triangle's vertical projection of the point lies
        /// within rinkuLimit of it. With no such triangle, including an empty list, the point
        /// counts as open.
        /// </summary>
        private bool IsRinku(List<Triangle> triangles, Point3d pt, double rinkuLimit)
        {
            foreach (var item in triangles)
            {
                var op2d = item.VerticalProjection(pt);
                if (!op2d.HasValue)
                {
                    continue;
                }
                if (op2d.Value.Distance(pt) < rinkuLimit)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
