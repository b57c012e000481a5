/*
 * Checks a building model against three requirements for smoke exhaust fan rooms and records a
 * pass or fail result for each checked fan or room in one IssueDic, which is returned wrapped in
 * an IssueModel. Systems are sorted into categories by substrings of their UserLabel. Fans, ducts
 * and fittings are then matched to those categories through MepSystemId. Fan positions come from
 * RoomId, and duct connectivity comes from branch traversal on the shared AirDuctMap. Requirement
 * (1) produces one result per smoke exhaust fan. Requirements (2) and (3) only examine rooms found
 * by the earlier per-room interconnection analysis, so that analysis must run first.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    [ClauseIndex(Number = "GB 51251-2017-4.4.5")]
    public class Check4_4_5 : ClauseInspector
    {
        /// <summary>
        /// Everything is computed in a single pass over the data returned by _data.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            List<AirDuct> allAirducts = _data.Get<AirDuct>();
            List<DuctFitting> allDuctFittings = _data.Get<DuctFitting>();
            List<WaterPipe> allWaterPipes = _data.Get<WaterPipe>();
            List<PipeFitting> allPipeFittings = _data.Get<PipeFitting>();
            List<Space> allRooms = _data.GetSpaces();
            IssueDic checkIss = new IssueDic();
            // All three requirements use the same chapter key "0" and are told apart only by their
            // Description text.
            var chapterNo = "0";
            // 建规条文号
            Description standardClause = new Description("排烟风机应设置在专用机房内");
            Description standardClause1 = new Description("排烟系统与通风空气调节系统共用的系统，其排烟风机与排风风机的合用机房内应设置自动喷水灭火系统");
            Description standardClause2 = new Description("排烟系统与通风空气调节系统共用的系统，其排烟风机与排风风机的合用机房内不得设置用于机械加压送风的风机与管道");
            // 获取MepSystem
            List<MepSystem> dic = _data.Get<MepSystem>();
            List<string> mepsystemnames = new List<string>();
            dic.ForEach(f => mepsystemnames.Add(f.Name));
            //（1）排烟风机应设置在专用机房内。
            List<MepSystem> smokeExhaustSystem = new List<MepSystem>();
            List<MepSystem> exhaustAirSystem = new List<MepSystem>();// 排风
            List<MepSystem> supplyAirSystem = new List<MepSystem>();// 机械加压送风
            List<MepSystem> sprinklerSystem = new List<MepSystem>();
            // A single shared duct graph, used below to expand each fan's end ducts and fittings
            // into whole branches of element ids.
            AirDuctMap map = AirDuctMap.GetInstance();
            WaterPipeMap pipeMap = WaterPipeMap.GetInstance();
            // The ifs are independent, so one system can land in several lists. For example, a
            // label containing both 排烟 and 排风 puts it in both the smoke and exhaust lists.
            foreach (MepSystem d in dic)
            {
                if (d.UserLabel.Contains("排烟"))
                {
                    smokeExhaustSystem.Add(d);
                }
                if (d.UserLabel.Contains("排风"))
                {
                    exhaustAirSystem.Add(d);
                }
                if (d.UserLabel.Contains("机械加压送风"))
                {
                    supplyAirSystem.Add(d);
                }
                if (d.UserLabel.Contains("喷淋"))
                {
                    sprinklerSystem.Add(d);
                }
            }

            _data.Get<Ventilator>();
            // A fan goes into a category when its MepSystemId equals the Id of any system in that
            // category. A fan whose system appears in two lists therefore appears in both fan
            // lists.
            List<Ventilator> smokeExhaustFans = _data.Get<Ventilator>().FindAll(f => smokeExhaustSystem.Exists(s => s.Id == f.MepSystemId));
            List<Ventilator> exhaustAirFans = _data.Get<Ventilator>().FindAll(f => exhaustAirSystem.Exists(s => s.Id == f.MepSystemId));
            List<Ventilator> supplyFans = _data.Get<Ventilator>().FindAll(f => supplyAirSystem.Exists(s => s.Id == f.MepSystemId));// 获取到排风/机械加压送风的风机

            List<AirDuct> smokeExhaustAirDucts = allAirducts.FindAll(d => smokeExhaustSystem.Exists(s => s.Id == d.MepSystemId));
            // Only these fittings, not the ducts, are used later to detect a link between the two
            // systems via GetConnectedIds.
            List<DuctFitting> smokeExhaustDuctFittings = allDuctFittings.FindAll(d => smokeExhaustSystem.Exists(s => s.Id == d.MepSystemId));
            // 排烟系统中的风管及管件

            List<AirDuct> exhaustAirAirDucts = allAirducts.FindAll(d => exhaustAirSystem.Exists(s => s.Id == d.MepSystemId));
            List<DuctFitting> exhaustAirDuctFittings = allDuctFittings.FindAll(d => exhaustAirSystem.Exists(s => s.Id == d.MepSystemId));// 排风系统中的风管及管件

            // 同时属于排烟风机房和风机房类别的房间
            List<Space> smokeExhaustFanRooms = allRooms.FindAll(r =>
                r.SpaceCategories.Contains(((int)SpaceCategory.SmokeControlFanRoom).ToString()) &&
                r.SpaceCategories.Contains(((int)SpaceCategory.UnknownFanRoom).ToString()));
            // Narrows the doubly tagged rooms to those hosting at least one smoke exhaust fan and
            // at least one exhaust fan, matched by RoomId.
            List<Space> smokeExhaustAirFanRooms = smokeExhaustFanRooms.FindAll(r =>
                smokeExhaustFans.Exists(f => f.RoomId == r.Id) &&
                exhaustAirFans.Exists(f => f.RoomId == r.Id));
            // 同时含有排烟风机和排风风机的房间
            List<Space> twoSystemFanRooms = new List<Space>();
            // Rooms lacking either fan type are skipped. For the rest, every element reachable
            // from each fan's end ducts and fittings is gathered, and the room counts as shared if
            // either side reaches a fitting of the other system.
            foreach (var room in allRooms)
            {
                // These id lists may hold duplicates when branches overlap. They are only searched
                // with Exists, so repeats do not change the outcome.
                List<long> smokeExhaustFanCnElement = new List<long>();
                List<long> exhaustAirFanCnElement = new List<long>();
                List<Ventilator> singleRoomSmokeExhaustFans = smokeExhaustFans.FindAll(f => f.RoomId == room.Id);
                List<Ventilator> singleRoomExhaustAirFans = exhaustAirFans.FindAll(f => f.RoomId == room.Id);

                if (Enumerable.Any(singleRoomSmokeExhaustFans) && Enumerable.Any(singleRoomExhaustAirFans))
                {
                    foreach (Ventilator smokefan in singleRoomSmokeExhaustFans)
                    {
                        // A duct counts as attached to the fan when either its FromId or its ToId
                        // is the fan's Id. Fittings count when the fan's Id is among their
                        // connected ids.
                        List<AirDuct> tmpDucts = allAirducts.FindAll(d => d.FromId == smokefan.Id || d.ToId == smokefan.Id);// 获取风机端风管
                        List<DuctFitting> tmpFittings = allDuctFittings.FindAll(f => f.GetConnectedIds().Contains(smokefan.Id));// 获取和风机直连的风管
                        if (Enumerable.Any(tmpDucts))
                        {
                            foreach (AirDuct airDuct in tmpDucts)
                            {
                                // GetAllBranches yields a list of id lists, which is flattened
                                // into the single per-room list.
                                map.GetAllBranches(airDuct.Id).ForEach(i => smokeExhaustFanCnElement.AddRange(i));// 获取排烟风机连接图元
                            }

                        }
                        if (Enumerable.Any(tmpFittings))
                        {
                            foreach (DuctFitting fitting in tmpFittings)
                            {
                                map.GetAllBranches(fitting.Id).ForEach(i => smokeExhaustFanCnElement.AddRange(i));// 获取排烟风机连接图元
                            }

                        }
                    }
                    foreach (var airFan in singleRoomExhaustAirFans)
                    {
                        List<AirDuct> aireDucts = allAirducts.FindAll(d => d.FromId == airFan.Id || d.ToId == airFan.Id);// 获取到排风机端部风管
                        List<DuctFitting> fan = allDuctFittings.FindAll(f => f.GetConnectedIds().Contains(airFan.Id));// 获取到直连排风机的风管
                        if (Enumerable.Any(aireDucts))
                        {
                            foreach (AirDuct airDuct in aireDucts)
                            {
                                map.GetAllBranches(airDuct.Id).ForEach(i => exhaustAirFanCnElement.AddRange(i));// 获取排风风机连接图元
                            }
                        }
                        if (Enumerable.Any(fan))
                        {
                            foreach (DuctFitting fitting in fan)
                            {
                                map.GetAllBranches(fitting.Id).ForEach(i => exhaustAirFanCnElement.AddRange(i));// 获取排风风机连接图元
                            }
                        }
                    }

                    // True when any element reached from the room's exhaust fans is connected to a
                    // fitting belonging to a smoke exhaust system.
                    bool isSmokeExhaustFanCnExhaustAir = exhaustAirFanCnElement.Exists(e => smokeExhaustDuctFittings.Exists(f => f.GetConnectedIds().Contains(e)));//排风连接了排烟风机
                    bool isExhaustAirFanCnSmokeExhaust = smokeExhaustFanCnElement.Exists(e => exhaustAirDuctFittings.Exists(f => f.GetConnectedIds().Contains(e)));//排烟连接了排风风机
                                                                                                                                                                  // 排烟风机和排风风机互联
                    if (isSmokeExhaustFanCnExhaustAir || isExhaustAirFanCnSmokeExhaust)
                    {
                        // Each room is visited once by the outer loop, so it is added at most
                        // once.
                        twoSystemFanRooms.Add(room);
                    }
                }
            }
            // Here a room counts as dedicated with only the SmokeControlFanRoom category. The
            // earlier room filter also required UnknownFanRoom.
            List<Space> smokeExhaustFanInDedicatedRooms = allRooms.FindAll(r => r.SpaceCategories.Contains(((int)SpaceCategory.SmokeControlFanRoom).ToString()));
            foreach (Ventilator smokeExhaustFan in smokeExhaustFans)
            {
                // A fan whose RoomId matches no such room fails. The matching rooms, which are
                // empty on failure, are passed along as related elements of the result.
                List<Space> rooms = smokeExhaustFanInDedicatedRooms.FindAll(r => r.Id == smokeExhaustFan.RoomId);
                bool inDedicatedRoom = Enumerable.Any(rooms);// 风机是否在专用机房内
                Description description = new Description("排烟风机");
                description.Append(inDedicatedRoom ? "设置在" : "未设置在", "");
                description.Append("专用机房内", "");
                Component com = IssueModelUtils.GetComponent(inDedicatedRoom ? ComponentResult.PASS : ComponentResult.UNPASS,
                    smokeExhaustFan, description, rooms);
                checkIss.AddComponent(new IssueCaseInfo(chapterNo, standardClause), com);
            }

            //（2）排烟系统与通风空气调节系统共用的系统，其排烟风机与排风风机的合用机房内应设置自动喷水灭火系统。
            List<Space> twoSystemFanInDedicatedRooms = allRooms.FindAll(r => twoSystemFanRooms.Contains(r) && smokeExhaustAirFanRooms.Contains(r));
            foreach (Space room in twoSystemFanInDedicatedRooms)
            {
                BoundarySurface2d bSurf2d;
                List<DistributionFlowElement> waterPipes = new List<DistributionFlowElement>();
                List<FlowFittingElement> waterfittings = new List<FlowFittingElement>();
                // A room whose boundary JSON yields no loops produces no result at all, neither
                // pass nor fail. Otherwise only the first loop is used, with collinear segments
                // merged, to build the 2D surface.
                List<List<ICurve2d>> boundaryLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(room.BoundaryLoops);
                if (Enumerable.Any(boundaryLoops))
                {
                    List<ICurve2d> soleloop = CurveUtils.MergeCollinearSegments(Enumerable.First(boundaryLoops));
                    bSurf2d = new BoundarySurface2d();
                    soleloop.ForEach(o => bSurf2d.AppendBoundary(o));
                    // Candidates are first limited to the room's storey, and then tested
                    // geometrically against the boundary.
                    List<WaterPipe> roomPipes = allWaterPipes.FindAll(x => StoreyUtils.IsSameStorey(x, room));
                    List<PipeFitting> roomFittings = allPipeFittings.FindAll(x => StoreyUtils.IsSameStorey(x, room));
                    // Pipes are chosen by their MepSystemType, while fittings are chosen by
                    // membership in systems whose label contains 喷淋. The two criteria can
                    // disagree.
                    waterPipes.AddRange(roomPipes.FindAll(p => p.MepSystemType == MEPSystemType.Sprinkler));// 单独获取到管道类型为喷淋的管道
                    waterfittings.AddRange(roomFittings.FindAll(f => sprinklerSystem.Exists(s => s.Id == f.MepSystemId)));// 采用模型中喷淋的判断方式进行

                    // Returns the pipes and fittings judged to lie within the room's loop and
                    // surface. Any hit makes the room pass.
                    List<GraphicElement> sameStoreyPipes = CheckUtils.GetInRoomPipeAndFittings(waterPipes, waterfittings, soleloop, bSurf2d);
                    bool ckPipes = Enumerable.Any(sameStoreyPipes); // 在房间内部的管道内是否含有自动喷水灭火系统
                    Description description = new Description("排烟系统与通风空气调节系统共用的系统，其排烟风机与排风风机的合用机房内");
                    description.Append(ckPipes ? "设置了" : "未设置", "");
                    description.Append("自动喷水灭火系统", "");
                    // The result is attached to the room, with the sprinkler elements found inside
                    // listed as evidence.
                    Component com = IssueModelUtils.GetComponent(ckPipes ? ComponentResult.PASS : ComponentResult.UNPASS, room, description, sameStoreyPipes);
                    checkIss.AddComponent(new IssueCaseInfo(chapterNo, standardClause1), com);
                }
            }

            //（3）排烟系统与通风空气调节系统共用的系统，其排烟风机与排风风机的合用机房内不得设置用于机械加压送风的风机与管道。
            foreach (Space room in twoSystemFanInDedicatedRooms)
            {
                // Repeats the boundary and storey steps of requirement (2), this time applied to
                // supply air ducts and fittings.
                BoundarySurface2d bSurf2d;
                List<DistributionFlowElement> airducts = new List<DistributionFlowElement>();
                List<FlowFittingElement> airfittings = new List<FlowFittingElement>();

                List<List<ICurve2d>> boundaryLoops = JsonConverter.ConvertJsonToBoundaryLoops2d(room.BoundaryLoops);
                if (Enumerable.Any(boundaryLoops))
                {
                    List<ICurve2d> soleloop = CurveUtils.MergeCollinearSegments(Enumerable.First(boundaryLoops));
                    bSurf2d = new BoundarySurface2d();
                    soleloop.ForEach(o => bSurf2d.AppendBoundary(o));
                    List<AirDuct> roomDucts = allAirducts.FindAll(x => StoreyUtils.IsSameStorey(x, room));
                    List<DuctFitting> roomFittings = allDuctFittings.FindAll(x => StoreyUtils.IsSameStorey(x, room));

                    // As with sprinklers, ducts are chosen by MepSystemType SupplyAir, and
                    // fittings by belonging to a system whose label contains 机械加压送风.
                    airducts.AddRange(roomDucts.FindAll(d => d.MepSystemType == MEPSystemType.SupplyAir));// 单独获取到管道类型为加压送风的风管
                    airfittings.AddRange(roomFittings.FindAll(f => supplyAirSystem.Exists(s => s.Id == f.MepSystemId)));// 采用模型中加压送风的判断方式进行

                    List<GraphicElement> sameStoreyDucts = CheckUtils.GetInRoomPipeAndFittings(airducts, airfittings, soleloop, bSurf2d);


                    // A supply fan counts by its RoomId alone, with no geometry test. Ducts or
                    // fittings count only if they fall inside the boundary, so either kind of hit
                    // makes the room fail.
                    bool hasSupplyAirEquipment = Enumerable.Any(supplyFans.FindAll(f => f.RoomId == room.Id)) || Enumerable.Any(sameStoreyDucts);

                    Description description = new Description("排烟系统与通风空气调节系统共用的系统，其排烟风机与排风风机的合用机房内");
                    description.Append(hasSupplyAirEquipment ? "设置了" : "未设置", "");
                    description.Append("用于机械加压送风的风机与管道", "");
                    // The mapping is the inverse of requirement (2): finding supply air equipment
                    // gives UNPASS, and finding none gives PASS.
                    Component com = IssueModelUtils.GetComponent(hasSupplyAirEquipment ? ComponentResult.UNPASS : ComponentResult.PASS, room,
                        description, sameStoreyDucts);
                    checkIss.AddComponent(new IssueCaseInfo(chapterNo, standardClause2), com);
                }
            }
            // Requirement (1) results come first, then (2), then (3), because all of them were
            // added in that order to the same IssueDic.
            return new IssueModel(checkIss);
        }
    }
}
