/*
 * Reports residential public entrance doors on the ground floor that open under an upper-storey
 * balcony, outer corridor or open stair platform without a canopy over them. It first finds the
 * ground slab and the outer boundary of its top surface. From that boundary it picks the doors
 * that lie near an edge together with a point just outside them. Those points are tested against
 * the outlines of upper-storey balconies and corridors and of stair platforms outside the
 * boundary. A door that lies under such an outline is then reported unless a canopy's footprint
 * covers its outside point.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    ///     实现规范[6.5.2]的内部检查算法
    /// </summary>

    [ClauseIndex(Number = "GB 50096-2011-6.5.2")]
    public class Check6_5_2 : ClauseInspector
    {
        /// <summary>
        /// The value is used twice: as the largest distance from a door to a boundary edge, and as
        /// the length of the offset taken on each side of the door.
        /// </summary>
        private const float kOffSetEsp = 600;
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            BuildingInfo info = _data.GetDefaultBuildingInfo();
            if (!info.IsResidence())
                return null;
            var storeyList = StoreyUtils.GetStoreys();
            // The first storey in list order with elevation zero or above is taken as the ground
            // storey.
            var firstLevel = storeyList.Find(c => c.Elevation >= 0);
            if (firstLevel == null)
                return null;
            List<Slab> allSlabs = _data.Get<Slab>();
            int levelIndex = storeyList.IndexOf(firstLevel);
            // The ground slab is one whose bounding box spans the ground elevation, with its
            // bottom at or below it and its top at or above it.
            Slab firstSlab = allSlabs.Find(c =>
            {
                var bounding = c.GetBoundingBox();
                if (bounding.Min.Z > firstLevel.Elevation)
                    return false;
                return bounding.Max.Z.IsNotLess(firstLevel.Elevation);
            });
            // If no slab spans that elevation, the next storey becomes the base; levelIndex is
            // advanced so the upper storey and the stair lookups below shift with it.
            if (firstSlab == null)
            {
                if (++levelIndex >= storeyList.Count)
                    return null;
                firstSlab = allSlabs.Find(c => c.StoreyId == storeyList[levelIndex].Id);
            }
            if (firstSlab == null)
                return null;
            var surface = new IDBGeometry(firstSlab);
            if (!surface.IsVaild)
                return null;

            var floorLoops = surface.GetTopSurface().GetClockWisePoint3d();
            if (!floorLoops.Any())
                return null;
            // GetOutLoop returns the outer boundary closed by repeating its first point, so each
            // edge below is a pair of neighbouring points.
            List<Point3d> outLoop = GetOutLoop(floorLoops);
            if (!outLoop.Any())
                return null;
            // Doors are taken from the slab's own storey, which is the fallback storey when the
            // fallback was used.
            List<Door> doorList = _data.Get<Door>().FindAll(c => c.StoreyId == firstSlab.StoreyId);
            var doorDict = GetExportInfo(outLoop, doorList);
            if (!doorDict.Any())
                return null;
            // The upper storey is the one after the base; when there is none, no rooms are
            // selected, but stairs on the base storey still are.
            var upperStorey = storeyList.ElementAtOrDefault(levelIndex + 1);
            List<Space> roomList = _data.GetRooms().FindAll(c => upperStorey != null && c.StoreyId == upperStorey.Id && (c.Name.Contains("外廊") || c.Name.Contains("阳台")));
            var stairList = _data.Get<Stair>().FindAll(c => (upperStorey != null && c.StoreyId == upperStorey.Id) || c.StoreyId == storeyList[levelIndex].Id);
            var stairDic = stairList.ToDictionary(x => x.Id);
            var platforms = _data.Get<Platform>().FindAll(c => c.HostId != null && stairDic.ContainsKey(c.HostId.Value));
            var validPlatformList = new List<GraphicElement>();
            foreach (var platform in platforms)
            {
                var stairBB = stairDic[platform.HostId.Value].GetBoundingBox();
                // Only platforms whose stair's bounding-box centre lies outside the outer boundary
                // are kept, since a stair inside the building does not overhang an entrance.
                if (stairBB != null && !stairBB.Center.IsPointInPolygon(outLoop))
                    validPlatformList.Add(platform);
            }

            var loopList = new List<List<List<Point3d>>>();
            foreach (var room in roomList)
            {
                floorLoops = room.BoundaryLoops.GetSegment3d().GetClockWisePoint3d();
                if (floorLoops.Any())
                    loopList.Add(floorLoops);
            }
            foreach (var platform in validPlatformList)
            {
                surface = new IDBGeometry(platform);
                if (!surface.IsVaild)
                    continue;
                floorLoops = surface.GetTopSurface().GetClockWisePoint3d();
                if (floorLoops.Any())
                    loopList.Add(floorLoops);
            }
            // resultArr[i] is paired with doorDict.ElementAt(i); both loops walk the same
            // unchanged dictionary, so the order matches.
            bool[] resultArr = new bool[doorDict.Count];
            for (int i = 0; i < doorDict.Count; ++i)
            {
                var item = doorDict.ElementAt(i).Value;
                foreach (var loops in loopList)
                {
                    if (!loops.Any())
                        continue;
                    foreach (var loop in loops)
                    {
                        // A door counts as covered above if either its own location or its outside
                        // point lies inside any loop of any room or platform outline.
                        if (item.Item1.IsPointInPolygon(loop)
                            || item.Item2.IsPointInPolygon(loop))
                        {
                            resultArr[i] = true;
                            break;
                        }
                    }
                    if (resultArr[i])
                        break;
                }
            }

            
            // When no door lies under an overhang, null is returned instead of an empty model.
            if (!resultArr.Contains(true))
                return null;

            var proxys = _data.Get<Proxy>().FindAll(c => c.IsCanopy());
            Description desc = new Description("位于阳台、外廊及开敞楼梯平台下部的公共出入口，未采取防止物体坠落伤人的安全措施");
            IssueDic idic = new IssueDic();
            // Without any canopy proxy, every door under an overhang is reported.
            if (proxys.Count == 0)
            {
                for (int i = 0; i < doorDict.Count; ++i)
                {
                    if (resultArr[i])
                    {
                        var target = doorDict.ElementAt(i).Key;
                        Component comp = IssueModelUtils.GetComponent(target, $"{target.Name}:{desc}", null);
                        idic.AddComponent(new IssueCaseInfo("0", desc), comp);
                    }
                }
            }
            else
            {
                for (int i = 0; i < doorDict.Count; ++i)
                {
                    if (resultArr[i])
                    {
                        var target = doorDict.ElementAt(i).Key;
                        var tp = doorDict[target].Item2;
                        bool result = false;
                        foreach (var j in proxys)
                        {
                            var bounding = j.GetBoundingBox();
                            // The test point is placed at the canopy's mid-height, so only its X
                            // and Y position against the canopy's footprint decides whether the
                            // door is sheltered.
                            if (bounding != null && !bounding.IsOut(new Point3d(tp.X, tp.Y, (bounding.Min.Z + bounding.Max.Z) / 2)))
                            {
                                result = true;
                                break;
                            }
                        }
                        if (!result)
                        {
                            Component comp = IssueModelUtils.GetComponent(target, $"{target.Name}:{desc}", null);
                            idic.AddComponent(new IssueCaseInfo("0", desc), comp);
                        }
                    }
                }
            }
            return new IssueModel(idic);
        }

        /// <summary>
        /// Returns the loop that holds the others, closed by repeating its first point, or an empty
        /// list when none can be found; the returned list is one of the input lists, changed in
        /// place.
        /// </summary>
        private List<Point3d> GetOutLoop(List<List<Point3d>> floorLoops)
        {
            List<Point3d> result = new List<Point3d>();
            if (!floorLoops.Any())
                return result;
            var floorLoop = floorLoops.First();
            var tpPoint = floorLoop.First();
            if (floorLoops.Count == 1)
            {
                floorLoop.Add(tpPoint);
                return floorLoop;
            }
            bool isHole = false;
            // isHole becomes true after the first pass, so the test that the first loop holds
            // another is only made against loops[1]; later loops are only tested for holding the
            // first loop.
            for (int i = 1; i < floorLoops.Count; i++)
            {
                var loop = floorLoops[i];
                Point3d holeFistPoint = loop.First();
                if (!isHole && holeFistPoint.IsPointInPolygon(floorLoop))
                {
                    floorLoop.Add(tpPoint);
                    return floorLoop;
                }
                if (tpPoint.IsPointInPolygon(loop))
                {
                    loop.Add(holeFistPoint);
                    return loop;
                }
                isHole = true;
            }
            return result;
        }
        /// <summary>
        /// Maps each door within 600 of an outer edge to its location and to the point 600 away on
        /// the outside of that edge; doors that match no edge are left out.
        /// </summary>
        private Dictionary<Door, Tuple<Point3d, Point3d>> GetExportInfo(List<Point3d> outLoop, List<Door> doorList)
        {
            var result = new Dictionary<Door, Tuple<Point3d, Point3d>>();
            foreach (var door in doorList)
            {
                if (string.IsNullOrWhiteSpace(door.StrLocation))
                    continue;
                var doorLocation = JsonConverter.ToPoint3d(door.StrLocation).Value;
                for (int i = 0; i < outLoop.Count - 1; ++i)
                {
                    // The shortest 2D distance from the door to the edge segment is measured; an
                    // edge with no result is skipped.
                    var extreme = new Extrema2dPoint2Curve(new Segment2d(outLoop[i].To2d(), outLoop[i + 1].To2d()));
                    extreme.Perform(doorLocation.To2d());
                    if (extreme.NbExt() == 0)
                        continue;
                    if (extreme.Distance(0) > kOffSetEsp)
                        continue;
                    // The edge direction is normalised and rotated by a quarter turn to give the
                    // perpendicular along which the two test points are offset.
                    var normal = new Vector3d(outLoop[i + 1], outLoop[i]);
                    normal.Normalize();
                    normal = normal.Rotate(Math.PI / 2);
                    var direction1 = normal * kOffSetEsp;
                    var direction2 = normal * (-kOffSetEsp);
                    var temp1 = new Point3d(doorLocation.X + direction1.X, doorLocation.Y + direction1.Y, doorLocation.Z + direction1.Z);
                    var temp2 = new Point3d(doorLocation.X + direction2.X, doorLocation.Y + direction2.Y, doorLocation.Z + direction2.Z);
                    // When exactly one offset point is inside the boundary, the door sits across
                    // that edge, and the outside point is stored; for example, a door 300 inside
                    // an edge gives one point 900 inside and one 300 outside. The first edge that
                    // matches wins.
                    if (temp1.IsPointInPolygon(outLoop) && !temp2.IsPointInPolygon(outLoop))
                    {
                        result.Add(door, new Tuple<Point3d, Point3d>(doorLocation, temp2));
                        break;
                    }
                    if (!temp1.IsPointInPolygon(outLoop) && temp2.IsPointInPolygon(outLoop))
                    {
                        result.Add(door, new Tuple<Point3d, Point3d>(doorLocation, temp1));
                        break;
                    }
                }
            }
            return result;
        }
    }
}
