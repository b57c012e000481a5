/*
 * Checks residential buildings that use scissor staircases against clause 5.5.28 and collects the
 * findings in one IssueDic. It first measures, storey by storey, the walking path from every
 * entrance door to the nearest safety exit on the same storey. Doors with no path or a path over
 * 10 m are reported, and any such door cancels sub-checks a–c for the whole building. Otherwise
 * every scissor staircase is checked for fire-rated walls inside it, for being smoke-proof, and
 * for the area and short edge of its front rooms.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// 5.5.28	住宅建筑单元的疏散楼梯，当分散设置确有困难且任一户门至最近疏散楼梯间入口的距离不大于10m时，可采用剪刀楼梯间，但应符合下列规定
    /// a）	剪刀楼梯间的梯段之间应设置耐火极限不低于1.00h的防火隔墙
    /// b）	楼梯与每层相连通处的前室不应共用
    /// c）	楼梯间的前室或共用前室，不能与消防电梯的前室合用；楼梯间的共用前室与消防电梯的前室合用时，合用前室的使用面积不应小于12.0m2，且短边不应小于2.4m
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.5.28")]
    public class Check5_5_28 : ClauseInspector
    {
        /// <summary>
        /// Returns null when the building is not residential or has no scissor staircase, so no
        /// result is produced; otherwise it always returns an IssueModel built from the collected
        /// issues.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic result = new IssueDic();

            var buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (!BuildingInfoUtils.IsResidence(buildingInfo))
            {
                return null;//该建筑非住宅建筑
            }

            List<Space> scissorStaircases = StaircaseUtils.GetScissorStaircase();
            //楼梯
            if (!scissorStaircases.Any())
            {
                return null;
            }

            // Set once any door on any storey has no path to an exit or a path longer than maxDis;
            // when set, the a–c checks after the storey loop are skipped.
            bool exsitNormalStaircase = false;
            // Limit in metres; it is compared with IsGreater, so a path of exactly 10.0 m passes.
            double maxDis = 10.0;

            //门
            var doors = SuiteTypeUtils.GetEntranceDoors();
            var safetyExits = CheckUtils.GetSafetyExits(false);

            var storeys = StoreyUtils.GetStoreys();

            var clauseDesc = new Description("住宅单元的疏散楼梯，当分散设置确有困难且任一户门至最近疏散楼梯间入口的距离不大于10m时，可采用剪刀楼梯间");
            foreach (var storey in storeys)
            {
                // Each storey's graph is only searched with exits and doors on that storey, so
                // paths never cross storeys.
                var storeyGraph = ModelGraph.GetStoreyGraph(storey);

                // 楼层上的安全出口 (包括楼梯间)
                var safetyExitsInStorey = safetyExits.FindAll(x => StoreyUtils.IsOnStorey(x, storey));

                // Doors with no reachable exit are gathered here and reported together as one
                // storey-level issue, not one issue per door.
                List<Door> doorNotTo = new List<Door>();
                var doorInStorey = doors
                    .FindAll(x => StoreyUtils.IsOnStorey(x, storey));
                foreach (var door in doorInStorey)
                {
                    FindClosestSafetyExit findClosestSafetyExit = new FindClosestSafetyExit(storeyGraph, door, safetyExitsInStorey);
                    //安全出口也是楼梯间
                    var evacuationPath = findClosestSafetyExit.GetEvacuationPath(DoorLocation.VertexPoint);
                    // A null path means no exit on this storey can be reached from the door's
                    // vertex in the storey graph.
                    if (evacuationPath is null)
                    {
                        exsitNormalStaircase = true;

                        doorNotTo.Add(door);

                        continue;
                    }

                    // For example, a path of 12.3 m is flagged with its drawn route, while 9.8 m
                    // adds nothing to the result.
                    double strollDis = evacuationPath.Value.GetDistance();
                    if (strollDis.IsGreater(maxDis))
                    {
                        exsitNormalStaircase = true;
                        IssueAnnotation issueAnnotation = new IssueAnnotation();
                        // The planar path is lifted to the storey elevation so it can be drawn in
                        // 3D as a red broken polyline.
                        var path = evacuationPath.Value.GetPath3d(storey.Elevation);
                        issueAnnotation.AddIssuePolyline(IssueModelUtils.GetIssuePolyline(path, PolylineType.Broken, AnnotationColor.Red, 5));
                        var desc = new Description($"住宅单元的{storey.StoreyName}层，户门{door.Name}至最近疏散楼梯间入口的距离大于10m，不应采用剪刀楼梯间");
                        var component = IssueModelUtils.GetComponent(ComponentResult.Unfit, door, desc, scissorStaircases, issueAnnotation);
                        // All distance issues share case "0" with the general clause description.
                        result.AddComponent(new IssueCaseInfo("0", clauseDesc), component);
                    }
                }
                if (doorNotTo.Any())
                {
                    var desc = new Description($"住宅单元{storey.StoreyName}层存在户门不通至至任一疏散楼梯间");
                    var component = IssueModelUtils.GetComponent(ComponentResult.Unfit, storey, desc, doorNotTo);
                    result.AddComponent(new IssueCaseInfo("0", clauseDesc), component);

                }
            }
            // The a–c checks run only when every door on every storey reached an exit within 10 m.
            if (!exsitNormalStaircase)
            {
                var walls = _data.Get<Wall>();
                {
                    //a）	剪刀楼梯间的梯段之间应设置耐火极限不低于1.00h的防火隔墙
                    var clauseDescA = new Description($"梯段之间应设置耐火极限不低于1.00h的防火隔墙");
                    IssueCaseInfo issueCaseInfo = new IssueCaseInfo("0", clauseDescA);
                    foreach (var scissorStaircase in scissorStaircases)
                    {
                        // Walls are matched to a staircase by SpaceUtils.IsInSpace; a staircase
                        // with no matching wall is reported in the else branch instead.
                        var wallsInSpace = walls
                        .FindAll(x => SpaceUtils.IsInSpace(x, scissorStaircase));
                        if (wallsInSpace.Any())
                        {
                            foreach (var wall in wallsInSpace)
                            {
                                var fireResistanceRating = wall.FireResistanceRating;
                                // A wall without a rating is reported without a Fit or Unfit
                                // result, since its rating cannot be compared.
                                if (fireResistanceRating is null)
                                {
                                    var desc = new Description($"梯段之间的隔墙无法判断其耐火极限");
                                    var component = IssueModelUtils.GetComponent(wall, desc, new List<IDBObject> { scissorStaircase });
                                    result.AddComponent(issueCaseInfo, component);
                                }
                                else
                                {
                                    // The stored rating is divided by 3600 to report hours, e.g.
                                    // 3600 becomes 1 and 5400 becomes 1.5; the value is then
                                    // compared with 1.00 h.
                                    fireResistanceRating /= 3600;
                                    var desc = new Description($"梯段之间的隔墙的耐火极限为{fireResistanceRating}");
                                    // The comparison is strict, so exactly 1 h is Fit; for example
                                    // 3000 gives about 0.83 h and is Unfit.
                                    var wallResult = fireResistanceRating < 1 ? ComponentResult.Unfit : ComponentResult.Fit;
                                    var component = IssueModelUtils.GetComponent(wallResult, wall, desc, new List<IDBObject> { scissorStaircase });

                                    result.AddComponent(issueCaseInfo, component);
                                }
                            }
                        }
                        else
                        {
                            var desc = new Description($"梯段没有设置防火隔墙");
                            var component = IssueModelUtils.GetComponent(scissorStaircase, desc);
                            result.AddComponent(issueCaseInfo, component);
                        }
                    }
                }
                {
                    //   b）楼梯与每层相连通处的前室不应共用
                    var clauseDesc1 = new Description($"剪刀楼梯间应采用防烟楼梯间");
                    IssueCaseInfo issueCaseInfo = new IssueCaseInfo("0", clauseDesc1);
                    foreach (var scissorStaircase in scissorStaircases)
                    {
                        // Sub-check b is carried out by asking whether the staircase is
                        // smoke-proof; each staircase gets one Fit or Unfit component.
                        var isSmokeProofStairCase = StaircaseUtils.IsSmokeProofStairCase(scissorStaircase);
                        var combineFrontRoomCompontRes = isSmokeProofStairCase ? ComponentResult.Fit : ComponentResult.Unfit;
                        var desc = isSmokeProofStairCase ? new Description($"剪刀楼梯间采用了防烟楼梯间") : new Description($"剪刀楼梯间未采用防烟楼梯间");
                        var component = IssueModelUtils.GetComponent(combineFrontRoomCompontRes, scissorStaircase, desc);

                        result.AddComponent(issueCaseInfo, component);
                    }
                }
                {
                    //c）楼梯间的前室或共用前室，不能与消防电梯的前室合用；楼梯间的前室应与消防电梯的前室合用时，合用前室的使用面积不应小于12.0m2，且短边不应小于2.4m
                    var clauseDescC1 = new Description($"剪刀楼梯间的共用前室与消防电梯的前室合用, 合用前室的使用面积不应小于12.0m2，且短边不应小于2.4m");
                    var clauseDescC2 = new Description("剪刀楼梯间的前室共用时，前室的使用面积不应小于6.0m2");
                    // issueCaseInfoC1 carries the 6 m² shared-front-room description and
                    // issueCaseInfoC2 the 12 m² / 2.4 m combined-front-room description, matching
                    // the branches that use them below.
                    var issueCaseInfoC1 = new IssueCaseInfo("0", clauseDescC2);
                    var issueCaseInfoC2 = new IssueCaseInfo("0", clauseDescC1);
                    foreach (var scissorStaircase in scissorStaircases)
                    {
                        var frontRooms = FrontRoomUtils.GetFrontRooms(scissorStaircase);
                        foreach (var frontRoom in frontRooms)
                        {
                            // These two tests are independent, so a front room that matches both
                            // gets two components, one under each case.
                            if (FrontRoomUtils.IsCombineFrontRoom(frontRoom))
                            {
                                // fit is true when the area is below 6, which yields Unfit and an
                                // empty fitStr; for example 5.5 reads "5.5,小于规定的6m2" and 7 reads
                                // "7,不小于规定的6m2".
                                var fit = frontRoom.Area < 6;
                                var componentResult = fit ? ComponentResult.Unfit : ComponentResult.Fit;
                                var fitStr = fit ? "" : "不";
                                var desc = new Description($"剪刀楼梯间的共用前室的面积为{frontRoom.Area},{fitStr}小于规定的6m2");
                                var component = IssueModelUtils.GetComponent(componentResult, frontRoom, desc, new List<IDBObject>() { scissorStaircase });
                                result.AddComponent(issueCaseInfoC1, component);
                            }
                            if (FrontRoomUtils.IsTrinityFrontRoom(frontRoom))
                            {

                                // Starts as Fit and is downgraded by either failing test; both
                                // failures can be noted in the same description.
                                var combineFrontRoomCompontRes = ComponentResult.Fit;
                                var desc = new Description();
                                desc.Append($"剪刀楼梯间的三合一前室的面积为{frontRoom.Area}m2");

                                // For example, area 11 with short edge 2.5 gives Unfit with only
                                // the area note, while area 13 with short edge 2.0 gives Unfit
                                // with only the edge note.
                                if (frontRoom.Area < 12)
                                {
                                    combineFrontRoomCompontRes = ComponentResult.Unfit;
                                    desc.Append("小于规定的12.0m2", Separator.Comma);
                                }
                                // The short edge is always appended to the description, whether or
                                // not the area test failed.
                                var shortEdgeLength = SpaceUtils.GetShortEdgeLength(frontRoom);
                                desc.Append($"短边的长度为{shortEdgeLength}m", Separator.Comma);
                                if (shortEdgeLength < 2.4)
                                {
                                    combineFrontRoomCompontRes = ComponentResult.Unfit;
                                    desc.Append("小于规定的2.4m", Separator.Comma);
                                }
                                var component = IssueModelUtils.GetComponent(combineFrontRoomCompontRes, frontRoom, desc, new List<IDBObject>() { scissorStaircase });
                                result.AddComponent(issueCaseInfoC2, component);
                            }
                        }
                    }

                }
            }
            // The dictionary is wrapped even when it holds only distance issues, because the a–c
            // checks were skipped.
            return new IssueModel(result);
        }
    }
}
