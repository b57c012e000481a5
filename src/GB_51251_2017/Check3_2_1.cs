/*
 * Checks natural-ventilation openings in enclosed and smoke-proof staircases, one connected
 * staircase stack at a time. For each stack it collects the openable outside windows that touch
 * any of its spaces, sorted by height. It first requires an opening of at least 1.0 m2 on the top
 * staircase. Only when the building is taller than 10 m does it also check each five-storey band
 * for 2.0 m2 of total opening, and the storey gap between consecutive windows. Results for all
 * three rules go into one issue dictionary under separate case descriptions.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    [ClauseIndex(Number = "GB 51251-2017-3.2.1" )]
    public class Check3_2_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issues = new IssueDic();

            var encloseStaircaseList = StaircaseUtils.GetStaircasesConnectingList(StaircaseUtils.GetEnclosedStaircase());
            var height = BuildingInfoUtils.GetDefaultBuildingInfo(_data).GetBuildingHeight();
            var limitHeight = 10; //10米

            var storeys = StoreyUtils.GetStoreys();
            var maxNo = StoreyUtils.GetStoreyNo(StoreyUtils.GetMaxNoStorey());
            var roofStorey = StoreyUtils.GetRoofStorey();
            // Windows whose name carries the not-openable marker are dropped, so every later area
            // and spacing check counts only openable windows.
            var windows = CheckUtils.GetOutsideWindow().FindAll(w => !w.Name.Contains("不可开启"));

            var topAreaLimit = 1.0; //面积不小于1.0平米
            var areaLimit = 2.0; //面积不小于2.0平米
            var space = 4;
            var numLimit = 3;

            var description1 = new Description("采用自然通风方式的封闭楼梯间、防烟楼梯间，应在最高部位设置面积不小于1．0m2的可开启外窗或开口", false);
            var description2 = new Description("当建筑高度大于10m时，尚应在楼梯间的外墙上每5层内设置总面积不小于2．0m2的可开启外窗或开口", false);
            var description3 = new Description("当建筑高度大于10m时，可开启外窗或开口布置间隔不大于3层", false);

            foreach (var cntStaircases in encloseStaircaseList)
            {
                // Sorting by the Z of each window's location point puts the list in bottom-to-top
                // order, which the spacing loop below relies on when it compares neighbours.
                var validWindows = windows.FindAll(w => w.ConnectToSpaces(cntStaircases)).OrderBy(st => st.StrLocation.ToPoint3d().Value.Z).ToList();

                //最高层
                var topStaircase = cntStaircases.Last();
                // The last entry of the stack is taken as its top; a single window of at least 1.0
                // m2 there is enough to pass.
                var topWindows = validWindows.FindAll(w => w.ConnectToSpace(topStaircase) && w.Area.IsNotLess(topAreaLimit));
                var tIsOk = topWindows.Any();
                var tResult = tIsOk ? ComponentResult.Passed : ComponentResult.NotPassed;
                var TDesStr = tIsOk ? "" : "不";
                var tDescription = new Description($"采用自然通风方式的{topStaircase.Name}，应在最高部位设置面积不小于{UnitUtils.ToM2String(topAreaLimit)}的可开启外窗或开口，{TDesStr}满足要求");
                var tComponent = IssueModelUtils.GetComponent(tResult, topStaircase, tDescription, topWindows);
                issues.AddComponent(new IssueCaseInfo("0", description1), tComponent);

                // A height of exactly 10 m still skips the band and spacing checks, since only
                // heights strictly above the limit go on.
                if (height.IsNotGreater(limitHeight))
                {
                    continue;
                }

                var comment = StoreyUtils.GetStoreyNo(cntStaircases.First());
                var topStoreyNo = StoreyUtils.GetStoreyNo(topStaircase);
                // A top staircase on the roof storey is counted one storey above the highest
                // numbered storey, so the roof can fall inside the last band.
                if (topStaircase.IsOnStorey(roofStorey))
                {
                    topStoreyNo = maxNo + 1;
                }

                // Each i starts a band of storeys i to i+4, and the bound stops at the band that
                // ends on the top storey: for storeys 1 to 10 bands start at 1 through 6, while a
                // stack spanning fewer than five storeys gets no band check.
                for (var i = comment.Value; i < topStoreyNo - space + 1; i++)
                {
                    var ckStoreys = new List<Storey>();
                    for (var j = i; j < i + 5; j++)
                    {
                        // Storey numbers with no matching storey are skipped, so a band can hold
                        // fewer than five storeys.
                        var storey = j == topStoreyNo && topStaircase.IsOnStorey(roofStorey)
                            ? roofStorey
                            : storeys.FirstOrDefault(o => StoreyUtils.GetStoreyNo(o) == j);
                        if (storey is null)
                        {
                            continue;
                        }

                        if (j == topStoreyNo && topStaircase.IsOnStorey(roofStorey))
                        {
                            storey = roofStorey;
                        }

                        ckStoreys.Add(storey);
                    }

                    var meetWindows = validWindows.FindAll(w => ckStoreys.Any(s => w.IsOnStorey(s)));

                    var totalArea = 0.0;
                    meetWindows.ForEach(w => totalArea += w.Area);
                    // The summed area is rounded to two decimals before the comparison, so for
                    // example 1.996 becomes 2.0 and passes.
                    totalArea = UnitUtils.RoundAwayFromZero(totalArea, 2);
                    var isOk = totalArea.IsNotLess(areaLimit);
                    var result = isOk ? ComponentResult.Passed : ComponentResult.NotPassed;
                    var desStr = isOk ? "" : "不";

                    // 构件显示为对应第i层的封闭楼梯
                    var descopObj = cntStaircases.Find(s => StoreyUtils.GetStoreyNo(s) == i);

                    var description = new Description($"当建筑高度大于10m时，" +
                                                      $"采用自然通风方式的{topStaircase.Name}的外墙上每5层内设置的可开启外窗或开口总面积为{UnitUtils.ToM2String(totalArea)}" +
                                                      $"，不应小于{UnitUtils.ToM2String(areaLimit)}，{desStr}满足要求");
                    var relatedObjects = new List<IDBObject>();
                    relatedObjects.AddRange(meetWindows);
                    relatedObjects.AddRange(ckStoreys);
                    var component = IssueModelUtils.GetComponent(result, descopObj, description, relatedObjects);
                    issues.AddComponent(new IssueCaseInfo("0", description2), component);
                }

                // Neighbouring windows in the height-sorted list are compared; pairs on the same
                // storey are skipped, so only steps between storeys produce a result.
                for (int i = 0; i < validWindows.Count - 1; i++)
                {
                    var temp = StoreyUtils.GetStoreyNo(validWindows[i]);
                    var temp2 = StoreyUtils.GetStoreyNo(validWindows[i + 1]);
                    if (temp != temp2)
                    {
                        // The gap counts the storeys strictly between the two windows: storeys 2
                        // and 6 give 3 and pass, while 2 and 7 give 4 and fail.
                        var delta = (temp2 - temp - 1).Value;
                        var deltaListIsTrue = delta <= numLimit;
                        var deltaRes = deltaListIsTrue ? ComponentResult.Passed : ComponentResult.NotPassed;
                        var deltaString = deltaListIsTrue ? "" : "不";
                        var deltaDes = new Description(
                            $"当建筑高度大于10m时，采用自然通风方式的{topStaircase.Name}的可开启外窗或开口布置间隔为{delta}层" +
                            $"，不应大于{numLimit}层，{deltaString}满足要求");
                        // The lower window is the reported component, with the next window
                        // attached as its related object.
                        var mismatchComponent = IssueModelUtils.GetComponent(deltaRes, validWindows[i],
                            deltaDes, new List<Window>{validWindows[i + 1]}); 
                        issues.AddComponent(new IssueCaseInfo("0", description3), mismatchComponent);
                    }
                }
            }


            return new IssueModel(issues);
        }
    }
}
