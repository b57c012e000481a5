/*
 * Checks clause 3.4.5 by flagging fresh and exhaust air ducts of a fire control room that pass
 * through one of the room's walls without a fire damper close enough to that wall. Inspect narrows
 * the ducts room by room: first by storey elevation, then to those inside or overlapping the room
 * boundary, then to those whose plan outline meets a wall linked to the room.
 * CheckAirductCrossWall decides the wall crossing and CheckValveDisToWall the damper distance.
 * Each flagged duct becomes one component under case "2".
 */
using System.Collections.Generic;
using System.Linq;

using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// 3.4.5  消防控制室送、回风管的穿墙处应设防火阀
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-3.4.5")]
    public class Check3_4_5 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            /* 准备数据 */
            List<Space> allFireControlRooms = _data.GetSpaces(SpaceCategory.FireControlRoom);
            // Null is returned when there is no fire control room or no fresh or exhaust duct at
            // all.
            if (!allFireControlRooms.Any())
                return null;
            List<AirDuct> allExchangeAirDucts = _data.Get<AirDuct>().FindAll(o => o.MepSystemType == MEPSystemType.FreshDuctSystem || o.MepSystemType == MEPSystemType.ExhaustDuctSystem);
            if (!allExchangeAirDucts.Any())
                return null;
            List<Damper> allFireDampers = _data.Get<Damper>().FindAll(o => o.DamperType == DamperType.FireDamper);
            List<Wall> allWalls = _data.Get<Wall>();
            var spaceToWallDic = CheckUtils.GetSpaceToWallDic();

            IssueDic dic = new IssueDic();

            Description desP = new Description("消防控制室送、回风管的穿墙处应设防火阀", false);

            foreach (var fireControlRoom in allFireControlRooms)
            {
                // Rooms whose boundary segments cannot be obtained are skipped without a report.
                if (IDBGeometryUtils.GetSpaceBoundarySegment3ds(fireControlRoom, out var spaceBoundary))
                {
                    double bottomHeight = StoreyUtils.GetStorey(fireControlRoom.StoreyId).Height;
                    // Only ducts whose elevation falls within the room's storey band, using the
                    // 1500 argument, are kept; if this filter finds none, the room is skipped.
                    if (CheckUtils.CheckObjsElevationInSpace(spaceBoundary.First().StartPoint.Z, 0, bottomHeight, allExchangeAirDucts.ConvertAll(o => o as GraphicElement), out var allAirDucts, 1500, false) == false)
                        continue;
                    var insideOrOverlapAirDucts = allAirDucts.FindAll(o => CheckUtils.CheckGraphicElementsInSpaceOrOverlap(o, spaceBoundary));
                    if (!insideOrOverlapAirDucts.Any())
                        continue;

                    // Candidate walls are those whose Id the space-to-wall mapping lists for this
                    // room.
                    var crossWalls = allWalls.FindAll(o => spaceToWallDic[fireControlRoom.Id].Contains(o.Id));
                    var airductToWallDic = new Dictionary<long, Wall>();
                    foreach (var airduct in insideOrOverlapAirDucts)
                    {
                        // Only the first matching wall is kept per duct, so a duct crossing two
                        // walls is judged against one of them.
                        var crossWall = crossWalls.Find(x => CheckAirductCrossWall(airduct, x));
                        if (crossWall != null)
                            airductToWallDic.Add(airduct.Id, crossWall);
                    }
                    if (!airductToWallDic.Any())
                        continue;

                    var fireDampers = allFireDampers.FindAll(o => SpaceUtils.IsInSpace(o, fireControlRoom));
                    foreach (var airductCrossWallPair in airductToWallDic)
                    {
                        var airduct = allExchangeAirDucts.Find(o => o.Id == airductCrossWallPair.Key);
                        // A damper qualifies only if it lies in the room and the duct reports a
                        // connection to it. The duct is reported when no such damper exists, or
                        // when CheckValveDisToWall finds the damper farther than 1000.0 from the
                        // crossed wall.
                        var fireDamper = fireDampers.Find(x => airduct.ConnectTo(x));
                        if (fireDamper == null || CheckValveDisToWall(fireDamper, airductCrossWallPair.Value, 1000.0))
                        {  
                            Description des = new Description(fireControlRoom.Name + "内的" + airduct.MepSystemType.ToDescription() + airduct.UserLabel + "的穿墙处未设防火阀", false);

                            Component component = IssueModelUtils.GetComponent(airduct, des);
                            dic.AddComponent(new IssueCaseInfo("2", desP), component);
                        }
                    }
                }
            }

            /* 返回问题 */
            return new IssueModel(dic);
        }

        private bool CheckAirductCrossWall(GraphicElement airduct, Wall wall)
        {
            // Returns false when either horizontal outline cannot be built, so such a duct counts
            // as not crossing that wall.
            if (!CheckUtils.GetGraphicElementHorizontalSurfaceOutline(airduct, out var airductOutline))
                return false;
            if (!CheckUtils.GetGraphicElementHorizontalSurfaceOutline(wall, out var wallOutline2d))
                return false;

            return CheckUtils.CheckBoundarySegment3dsIntersectOrOverlap(airductOutline, wallOutline2d);
        }

        private bool CheckValveDisToWall(Damper valve, Wall wall, double distLimit)
        {
            // Returns true only when the plan distance from the damper's bounding-box centre to
            // the wall location line exceeds distLimit. A missing box, location or distance gives
            // false, which the caller treats as an acceptable damper.
            var valveBbox = IDBGeometryUtils.GetBoundingBox(valve);
            if (valveBbox == null)
                return false;
            var valveCenter = valveBbox.Center;
            var wallLine = JsonConverter.ToSegment3d(wall.StrLocation);
            if (wallLine == null)
                return false;

            if (!IDBGeometryUtils.GetDisSeg2dToCurve(valveCenter.To2d(), wallLine.To2d(), out var minDistSegment2d))
                return false;

            // The shortest 2D segment is lifted to 3D with both ends at the centre's Z, so its
            // length equals the plan distance. For example, 1200 against a limit of 1000 gives
            // true and the duct is reported.
            return LineUtils.To3d(minDistSegment2d, valveCenter.Z, valveCenter.Z).GetLength().IsGreater(distLimit);
        }
    }
}
