/*
 * Reads the allowed distances from a 户门 to the nearest safe exit out of the rule set, then reports
 * against them in three parts: path lengths in aisles, whether each first-storey staircase reaches
 * the outside, and path lengths inside dwellings when a pocket-corridor distance is present.
 * Inspect clears the two distance fields, calls LoadRule to fill them, and returns null when
 * neither was found. Both limits are scaled by 1.25 when HasSomeAutoFireDistinguishSys reports
 * AutoFireDistinguishSystem.whole or the building height is at least 100. IsEnlargeStaircase feeds
 * the staircase part, and every finding goes into one IssueDic that becomes the returned
 * IssueModel.
 */
using FENBEVO.DesignRule;

using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    /// <summary>
    /// 当安全出口不少于2个时，直通疏散走道的房间疏散门至最近安全出口的距离不应大于表5.5.26的规定 
    /// </summary>
    [ClauseIndex(Number = "GB 50016-2014-5.5.29")]
    public class Check5_5_29 : ClauseInspector
    {
        /// <summary>
        /// Cleared at the start of each Inspect; LoadRule only fills a field while it is still
        /// null, so the first matching rule's value is kept, and the 1.25 factor in Inspect is
        /// applied once per call.
        /// </summary>
        double? minDoorDistance = null;
        /// <summary>
        /// Filled from a rule whose If part carries the 户门/袋形走道 marker. It goes to the aisle check
        /// together with minDoorDistance, and when it is set Inspect also runs the in-dwelling path
        /// check with it.
        /// </summary>
        double? minPocketDoorDistance = null;
        /// <summary>
        /// 获取规则参数
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_rule"></param>
        /// <returns></returns>
        bool LoadRule(IDataFilter _data, InspectRule _rule)
        {
            // Walks every rule item of every sub item. A rule contributes only if all of its
            // non-marker If conditions pass, and its value goes to the field that matches the
            // markers it carried.
            foreach (var item in _rule.SubItems)
            {
                foreach (var rule in item.RuleItems)
                {
                    // These are reset for each rule. isPass stays true when every If condition is
                    // a skipped marker, so such a rule always reaches its Then part. The two flags
                    // record which distance the rule defines.
                    bool isPass = true;
                    bool isTGCorridor = false;
                    bool isPocketCorridor = false;
                    rule.ConvertClauseValue2LOR();
                    foreach (var condition in rule.If.Values)
                    {
                        // A condition on the 户门 entity with an AttributeValue on the right is a
                        // marker, not a test. The 直通/疏散走道 one is skipped, and the 两个安全出口 and 袋形走道
                        // ones only set the flags. A 户门 condition with any other sub entity falls
                        // through and is evaluated like the rest.
                        if (condition.Left is EOS duSub &&
                            condition.Right is AttributeValue atVal)
                        {
                            string mainEntity = duSub.Entity.GetMainEntity();//获取门，为了和下面一样的判断条件所以这么写。
                            string subEntity = duSub.SubEntity.GetMainEntity();
                            string opName = duSub.Op.Name;

                            if (mainEntity == "户门")
                            {
                                if (subEntity == "疏散走道" && opName == "直通")
                                {
                                    continue;
                                }
                                else if (subEntity == "两个安全出口")
                                {
                                    isTGCorridor = true;
                                    continue;
                                }
                                else if (subEntity == "袋形走道")
                                {
                                    isPocketCorridor = true;
                                    continue;
                                }
                            }
                        }
                        // CheckLOR gets the default building information as its sender only when
                        // the left side names 建筑 or 建筑单体. Any other condition is checked with a
                        // null sender.
                        UnifiedObject sender = null;
                        #region 临时处理建筑信息对象作为sender
                        if (condition.Left is EOS eosLeft)
                        {
                            string mainEntity = eosLeft.Entity.GetMainEntity();
                            if (mainEntity == "建筑"||mainEntity== "建筑单体")
                            {
                                sender = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
                            }
                        }
                        else if (condition.Left is EntityAttribute ea)
                        {
                            string mainEntity = ea.GetMainEntity();
                            if (mainEntity == "建筑" || mainEntity == "建筑单体")
                            {
                                sender = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
                            }
                        }
                        #endregion

                        isPass = RuleUtils.CheckLOR(sender, condition, CheckOptions.If,out var result);
                        // The first failing condition ends the loop with isPass false, so later
                        // conditions are not evaluated.
                        if (!isPass) break;
                    }

                    if (isPass)
                    {
                        foreach (var condition in rule.Then.Values)
                        {
                            // A rule that carried neither marker never supplies a distance, even
                            // if it passed.
                            if (!isTGCorridor && !isPocketCorridor) continue;
                            if (condition.Left is EOS eosLeft)
                            {
                                if (condition.Right is AttributeValue atVal &&
                                    eosLeft.Entity.GetMainEntity() == "户门" &&
                                    eosLeft.SubEntity.GetMainEntity() == "最近安全出口")
                                {
                                    // Number and unit are joined before parsing, so a Name of 30
                                    // and a Unit of m are parsed as the text 30m. Text that fails
                                    // to parse is ignored.
                                    string textValue = atVal.Name + atVal.Unit;

                                    if (TextValueParser.Instance.TryParse(textValue, MeasureType.Length, 1, out var value))
                                    {
                                        // Only the first parsed value for each field is kept. A
                                        // rule that carried both markers fills both fields with
                                        // the same value.
                                        if (isTGCorridor &&
                                            minDoorDistance == null)
                                        {
                                            minDoorDistance = value;
                                        }

                                        if (isPocketCorridor &&
                                            minPocketDoorDistance == null)
                                        {
                                            minPocketDoorDistance = value;
                                        }

                                        // Once both distances are known, the remaining rules are
                                        // not read.
                                        if (minDoorDistance != null &&
                                            minPocketDoorDistance != null)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Returns false only when neither distance was found. A single missing field stays
            // null, and Inspect passes it on as null.
            if (minDoorDistance == null)
            {
                return minPocketDoorDistance != null;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Decides whether a staircase reaches the outside on this storey, either through one of
        /// its own doors or through a space one door away. It returns in checkDoors the doors whose
        /// fire-proof level Inspect then checks. checkDoors stays an empty list when the staircase
        /// has no space graph or no route is found.
        /// </summary>
        public bool IsEnlargeStaircase(StoreyGraph storeyGraph, Space staircase, out List<Door> checkDoors)
        {
            checkDoors = new List<Door>();
            var staircaseSpaceGraph = storeyGraph.GetSpaceGraph(staircase);
            if (staircaseSpaceGraph != null)
            {
                var staircaseConnectDoors = storeyGraph.GetConnectDoor(staircaseSpaceGraph);
                // Outside doors are taken from every door in the storey graph, not only from the
                // staircase's doors.
                var outsideDoors = storeyGraph.Doors.FindAll(x => CheckUtils.IsOutside(x));
                //1.楼梯间直接连通室外
                if (staircaseConnectDoors.Intersect(outsideDoors).Any())
                {
                    // If any staircase door is itself an outside door, all of the staircase's
                    // doors become the ones to check.
                    checkDoors = staircaseConnectDoors;

                    return true;
                }
                else
                {
                    //2.跟楼梯间相连的空间是否跟外部连通
                    foreach (var enlargeDoor in staircaseConnectDoors)
                    {
                        // The space graphs reached through each staircase door are tested in door
                        // order. The first one that also touches an outside door wins, and its
                        // doors, found among all storey doors, are returned.
                        var enlargeSpaceGraphs = storeyGraph.SpaceGraphs.FindAll(x => x.ConnectToSpaceGraph(enlargeDoor));
                        foreach (var enlargeSpaceGraph in enlargeSpaceGraphs)
                        {
                            //与楼梯间相连的空间有通向室外的门
                            if (outsideDoors.Any(x => enlargeSpaceGraph.ConnectToSpaceGraph(x)))
                            {
                                checkDoors = storeyGraph.Doors.FindAll(x => enlargeSpaceGraph.ConnectToSpaceGraph(x));

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// 检查方法
        /// </summary>
        /// <param name="_data"></param>
        /// <param name="_rule"></param>
        /// <returns></returns>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            //加载规则，由于需要构件的筛选数据交给条文的规则，故需要规则加载交给算法，而不直接用option提供的判定方式
            minDoorDistance = null;
            minPocketDoorDistance = null;
            // LoadRule must run after the reset above, because it only writes fields that are
            // still null.
            var loadStatus = LoadRule(_data, _rule);
            if (!loadStatus)
            {
                return null;
            }
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            #region 特殊老规范增强处理
            // Special mode raises both limits by a quarter, so 40 becomes 50. A null limit stays
            // null through the multiplication. The flag is also passed to the aisle check.
            bool isSpecialMode = buildingInfo.HasSomeAutoFireDistinguishSys(AutoFireDistinguishSystem.whole) || buildingInfo.BuildingHeight >= 100;
            if (isSpecialMode)
            {
                minDoorDistance = minDoorDistance * 1.25;
                minPocketDoorDistance = minPocketDoorDistance * 1.25;
            }
            #endregion
            var issueDic = new IssueDic();

            #region 房间务疏散门至最近安全出口的直线距离

            Description descriptionA1 = new Description("直通疏散走道的户门至最近安全出口的直线距离不应大于表5.5.29 的规定", false);
            // Both limits go to the aisle check together, and either of them may be null.
            CheckUtils.CheckEvacuationPathsInAisles(minDoorDistance, minPocketDoorDistance, "户门", descriptionA1, ref issueDic, isSpecialMode);

            #endregion

            #region 楼梯间直达室外


            #region 1.楼梯间直达室外或者是在首层直通首层楼梯门厅.
            Description descriptionB = new Description("楼梯间应在首层直通室外，或在首层采用扩大的封闭楼梯间或防烟楼梯间前室。层数不超过4 层时，可将直通室外的门设置在离楼梯间不大于15m 处", false);

            //规则一：doorToFirstOutDoor < 15m
            var firstStorey = StoreyUtils.GetFirstStorey();
            // With no first storey, the staircase part adds nothing.
            if (firstStorey != null)
            {
                var outdoorCaseInfo = new IssueCaseInfo("0", descriptionB, LegendId.Staircase);
                var overgroundStoreyCount = StoreyUtils.GetOvergroundStoreyCount();
                var firstStoreyGraph = ModelGraph.GetStoreyGraph(firstStorey);
                // Only doors accepted by IsFirstFloorEvacuationDoor count as exits here. A
                // staircase passes outright if any of its doors is one of them.
                var firstStoreyDoors = firstStoreyGraph.Doors.FindAll(d => CheckUtils.IsFirstFloorEvacuationDoor(d));
                var staircases = _data.GetSpaces(SpaceCategory.Staircase);
                var firstStoreyStaircases = staircases.FindAll(s => s.IsOnStorey(firstStorey));
                foreach (var sc in firstStoreyStaircases)
                {
                    var connectDoors = firstStoreyGraph.Doors.FindAll(x => x.ConnectToSpace(sc)).Intersect(firstStoreyDoors);

                    if (connectDoors.Any())
                    {

                        var desc = new Description("楼梯间在首层直通室外", false);
                        var comp = IssueModelUtils.GetComponent(ComponentResult.Satisfy, sc, desc, connectDoors, null);
                        issueDic.AddComponent(outdoorCaseInfo, comp);
                    }
                    else
                    {
                        if (IsEnlargeStaircase(firstStoreyGraph, sc, out List<Door> checkDoors))
                        {
                            // The doors flagged are those whose fire-proof level is unspecified or
                            // compares greater than second.
                            var enlargeCheckDoors = checkDoors.FindAll(x => x.FireProofLevel == FireProofLevel.unspecified || x.FireProofLevel > FireProofLevel.second);
                            if (enlargeCheckDoors.Any())
                            {
                                // With more than four storeys above ground, flagged doors produce
                                // a component with no explicit result. With four or fewer, the
                                // loop falls through to the storey-count check below, which leads
                                // to the distance test.
                                if (overgroundStoreyCount > 4)
                                {
                                    Description descriptionErrM = new Description($"{overgroundStoreyCount}层建筑楼梯间在首层未直通室外，在首层采用扩大的封闭楼梯间或防烟楼梯间前室，门未使用乙级防火门", false);
                                    var comp = IssueModelUtils.GetComponent(sc, descriptionErrM, enlargeCheckDoors, null);
                                    issueDic.AddComponent(outdoorCaseInfo, comp);
                                    continue;
                                }
                            }
                            else
                            {
                                // When no doors are flagged, the enlarged staircase is recorded as
                                // satisfying and the distance test is skipped.
                                Description descriptionOkDoor = new Description("楼梯间在首层采用扩大的封闭楼梯间或防烟楼梯间前室", false);
                                var comp = IssueModelUtils.GetComponent(ComponentResult.Satisfy, sc, descriptionOkDoor, null, null);
                                issueDic.AddComponent(outdoorCaseInfo, comp);
                                continue;
                            }
                        }
                        // Reached when the staircase is not enlarged, or is enlarged with flagged
                        // doors in a building of four storeys or fewer. Above four storeys there
                        // is no distance fallback.
                        if (overgroundStoreyCount > 4)
                        {
                            Description descriptionErrM2 = new Description($"{overgroundStoreyCount}层建筑楼梯间在首层未直通室外，且在首层未采用扩大的封闭楼梯间或防烟楼梯间前室", false);
                            var comp = IssueModelUtils.GetComponent(sc, descriptionErrM2, null, null);
                            issueDic.AddComponent(outdoorCaseInfo, comp);
                        }
                        else
                        {
                            Description descriptionM = new Description($"{overgroundStoreyCount}层建筑楼梯间在首层未直通室外，且在首层未采用扩大的封闭楼梯间或防烟楼梯间前室", false);
                            FirstFloorStaircaseEvacuation firstFloorStaircaseEvacuation = new FirstFloorStaircaseEvacuation(firstStoreyGraph, sc, firstStoreyDoors);
                            // Finds the evacuation path from the staircase to an exit, measured
                            // from door vertex points. A null result is reported as 无法直通室外.
                            var outSafityDoorOrSpace = firstFloorStaircaseEvacuation.GetEvacuationPath(DoorLocation.VertexPoint);
                            if (outSafityDoorOrSpace != null)
                            {
                                var directDistance = outSafityDoorOrSpace.Value.GetDistance(EvacuationPath.DistanceType.Direct);

                                descriptionM.Append($"直通室外的门设置在离首层楼梯间" + UnitUtils.ToMString(directDistance) + "处", Separator.Colon);
                                ComponentResult result;
                                double outSafityMaxDistance = 15;
                                // The limit is inclusive: a direct distance of exactly 15
                                // satisfies, while 15.2 does not.
                                if (directDistance > outSafityMaxDistance)
                                {
                                    result = ComponentResult.NotSatisfy;
                                    descriptionM.Append($"大于" + UnitUtils.ToMString(outSafityMaxDistance), Separator.Colon);
                                }
                                else
                                {
                                    result = ComponentResult.Satisfy;
                                    descriptionM.Append($"不大于" + UnitUtils.ToMString(outSafityMaxDistance), Separator.Colon);
                                }

                                var annotation = new IssueAnnotation();
                                // The path is drawn at the first storey's elevation as a dashed
                                // line labelled with its calculation expression. The exit at its
                                // end gets an icon and is the component's only pointed object.
                                var issuePolyline = IssueModelUtils.GetIssuePolyline(outSafityDoorOrSpace.Value.GetPath3d(firstStorey.Elevation), firstFloorStaircaseEvacuation.GetCalculationExpression(outSafityDoorOrSpace.Value).ToString(), PolylineType.DashedLine, AnnotationColor.白色Normal7, 5);
                                annotation.AddIssuePolyline(issuePolyline);

                                GraphicElement safetyExit = outSafityDoorOrSpace.Value.EndGraphicElement;

                                List<GraphicElement> ptObjs = new List<GraphicElement> { safetyExit };

                                var icon = IssueModelUtils.GetSaftyExitIcon(safetyExit);
                                annotation.AddIssueIcon(icon);

                                var comp = IssueModelUtils.GetComponent(result, sc, descriptionM, ptObjs, annotation);
                                issueDic.AddComponent(outdoorCaseInfo, comp);
                            }
                            else
                            {
                                descriptionM.Append($"无法直通室外", Separator.Colon);
                                var comp = IssueModelUtils.GetComponent(sc, descriptionM, null, null);
                                issueDic.AddComponent(outdoorCaseInfo, comp);
                            }
                        }
                    }
                }
            }

            #endregion

            #endregion

            #region 户内点至直通疏散消防的户门的线距离不应大于表5.5.29中的规定

            // This check uses the pocket-corridor limit after any special-mode scaling.
            if (minPocketDoorDistance != null)
            {
                Description descriptionA2 = new Description("户内任一点至直通疏散走道的户门的直线距离不应大于表5.5.29 规定的袋形走道两侧或尽端的疏散门至最近安全出口的最大直线距离", false);
                CheckUtils.CheckEvacuationPathsInSpaceGraph((double)minPocketDoorDistance, "户门", descriptionA2, ref issueDic);
            }
            #endregion
            // DetailComponents, inherited from the base class, is passed along with the collected
            // issues.
            IssueModel issueModel = new IssueModel(issueDic, DetailComponents);

            return issueModel;
        }
    }
}
