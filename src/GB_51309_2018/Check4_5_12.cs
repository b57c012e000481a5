/*
 * Checks evacuation sign lights inside ErgoRoute spaces that contain a Step: whether each light is
 * hosted on a wall facing the flight, and whether its distance to the ground lies between 2.2 and
 * 2.5. For each such space, the flight direction comes from the step's inclined rectangle, and the
 * space's walls perpendicular to it are kept. Every light in the space then gets a Right or Wrong
 * component for the wall test. When its RoomId matches a room, it also gets one for the height
 * test, annotated with the measured distance line. Both kinds of component accumulate in one
 * IssueDic that is returned as the model.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51309_2018
{
    /// <summary>
    /// 4.5.12 应急照明和疏散指示标志灯宜设置在疏散走道及其转角处的墙面或地面上
    /// 层间照明和疏散指示标志灯宜安装在楼梯间内朝向楼梯的正面墙上。底边距地面的高度宜为2．2m～2．5m
    /// </summary>
    [ClauseIndex(Number = "GB 51309-2018-4.5.12")]
    public class Check4_5_12 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // 疏散走道
            List<Space> eroom = _data.GetSpaces(SpaceCategory.ErgoRoute);
            // 梯段
            List<Step> steps = _data.Get<Step>().ToList();
            // With no ErgoRoute spaces or no steps, the clause returns null rather than an empty
            // model.
            if (!eroom.Any() || !steps.Any())
                return null;
            // 应急照明
            List<Lighting> emergencyLights = _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.EvacuationSigns);
            // 墙
            List<Wall> allWalls = _data.Get<Wall>().ToList();
            // 所有房间
            List<Space> rooms = _data.GetRooms();
            Dictionary<long, List<long>> spaceToWallDic = CheckUtils.GetSpaceToWallDic();
            // The horizontal objects are fetched once and shared by the elevation check and the
            // ground-distance measurement below.
            List<GraphicElement> allObjs = CheckUtils.GetAllHorizontalObjs();
            CheckUtils.GetObjsSurfaceVertices3ds(allObjs, Vector3d.BasisZ, out Dictionary<long, List<List<Segment3d>>> _);
            // These bounds serve both the IsBetween test and the message text through ToMString.
            double maxHeight = 2.5;
            double minHeihgt = 2.2;
            string lightName = LightingType.EvacuationSigns.ToDescription();
            var issueDic = new IssueDic();
            var DescriptionItem1 = new Description(lightName + "应安装在楼梯间内朝向楼梯的正面墙上");
            var DescriptionItem2 = new Description(lightName + "底边距地面的高度宜为2．2m～2．5m");

            foreach (var sCase in eroom)
            {
                // Only the first Step found in the space is used, and spaces without one, or whose
                // step geometry is not valid, are skipped.
                var currentStair = steps.Find(o => o.IsInSpace(sCase));
                if (currentStair == null) continue;
                IDBGeometry stepGeom = new IDBGeometry(currentStair);
                if (!stepGeom.IsVaild) continue;
                var incline = stepGeom.Vertices.GetInclinedRectangle3d();

                // 层间汇聚点和梯段方向向量
                Point3d convergencePoint = incline.LTpt.Mid(incline.RTpt);
                // The flight runs from the midpoint of the top edge (LT–RT) to the midpoint of the
                // bottom edge (LB–RB), flattened to plan. For example, midpoints (0,0) and
                // (0,3000) give the unit vector (0,1).
                Vector2d stepVec2d = new Segment3d(convergencePoint, incline.LBpt.Mid(incline.RBpt)).UnitVector().To2d();

                // 与楼梯平行的墙体
                if (!spaceToWallDic.ContainsKey(sCase.Id)) continue;
                // Only walls that the space-to-wall map lists for this space are candidates.
                var wallInStairIds = spaceToWallDic[sCase.Id];
                List<Wall> parallelWalls = allWalls.FindAll(o =>
                {
                    if (!wallInStairIds.Contains(o.Id)) return false;
                    // Walls whose StrLocation cannot be turned into an axis segment are excluded.
                    Segment3d axis = JsonConverter.ToSegment3d(o.StrLocation);
                    if (axis == null) return false;
                    Vector2d wallVec2d = axis.UnitVector().To2d();
                    // A wall qualifies only when its plan axis is perpendicular to the flight
                    // direction (dot product zero within the tolerance), i.e. it faces the flight
                    // head-on.
                    return wallVec2d.Dot(stepVec2d).IsEqual(0);
                });
                // A space that fails CheckObjsElevationInSpace against its storey elevation is
                // skipped before any of its lights is assessed.
                if (!CheckUtils.CheckObjsElevationInSpace(sCase.GetStorey().Elevation, 0, 0, allObjs, out List<GraphicElement> _, 1500))
                    continue;

                // 校验构件
                foreach (var floorSignLight in emergencyLights.FindAll(o => o.IsInSpace(sCase)))
                {
                    // A light passes when its HostId equals the Id of one of the perpendicular
                    // walls, and the message inserts 未 only on failure.
                    var checkState = parallelWalls.Any(x => x.Id == floorSignLight.HostId);
                    var descriptionItem3 = new Description("位于" + sCase.GetStorey().StoreyName + "的" + floorSignLight.TypeName);
                    descriptionItem3.Append(checkState ? "" : "未");
                    descriptionItem3.Append("安装在楼梯间内朝向楼梯的正面墙上");
                    var component1 = IssueModelUtils.GetComponent(checkState
                        ? ComponentResult.Right : ComponentResult.Wrong, floorSignLight, descriptionItem3);
                    issueDic.AddComponent(new IssueCaseInfo("2", DescriptionItem1,
                        LegendId.lid_extinguishing_fire_escape_symbol), component1);

                    // 判断构件到地面的距离
                    Space room = rooms.Find(o => o.Id == floorSignLight.RoomId);
                    if (room == null) continue;
                    var distance = CheckUtils.GetDistanceofElementToGround(floorSignLight, room,
                        allObjs, out Segment3d distanceLine, out GraphicElement groundObj, false);
                    // Pass or fail uses the returned distance, while the text and annotation show
                    // distanceLine's own length formatted with Mm2MRoundString.
                    var result = distance.IsBetween(minHeihgt, maxHeight);
                    var distanceString = distanceLine.GetLength().Mm2MRoundString();
                    var issueSegment = distanceLine.GetIssueSegment("楼层标志灯的底边距地面高度 = " + distanceString);
                    var issueAnnotation = new IssueAnnotation();
                    issueAnnotation.AddIssueSegment(issueSegment);
                    var descriptionItem4 = new Description("楼层标志灯的底边距地面高度为" + distanceString + "，");
                    descriptionItem4.Append(result ? "满足" : "不满足");
                    descriptionItem4.Append("规范的" + minHeihgt.ToMString() + "~" + maxHeight.ToMString() + "的规定");
                    // groundObj goes in as the related element together with the annotation that
                    // carries the labelled distance line.
                    var component2 = IssueModelUtils.GetComponent(result
                        ? ComponentResult.Right : ComponentResult.Wrong, floorSignLight, descriptionItem4,
                        new List<GraphicElement> { groundObj }, issueAnnotation);
                    issueDic.AddComponent(new IssueCaseInfo("2", DescriptionItem2,
                        LegendId.lid_emergency_lighting_height), component2);
                }
            }

            return new IssueModel(issueDic);
        }
    }
}
