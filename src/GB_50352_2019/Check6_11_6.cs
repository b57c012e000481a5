using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using Newtonsoft.Json;
using FENBEVO.AppAbility.Geometry;
using FENBEVO.IDBModel.AppAbility;

namespace FENBEVO.IDBAlgorithm.GB_50352_2019
{
    /// <summary>
    /// GB50352-2019-6.11.6
    /// </summary>
    [ClauseIndex(Number = "GB 50352-2019-6.11.6")]
    class Check6_11_6 : ClauseInspector
    {
        /// <summary>
        /// 公共走道的窗扇开启时不得影响人员通行，其底面距走道地面高度不应低于2.0m
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic result = new IssueDic();

            // Only windows touching a public corridor space are judged in the first part.
            var ws = _data.Get<Window>();
            var corridors = _data.GetSpaces(SpaceCategory.公共走道);
            var windows= ws.Where(w => w.ConnectToSpaces(corridors));
            Description desc1 = new Description("公共走道的窗扇开启时不得影响人员通行，其底面距走道地面高度不应低于2.0m",false);
            foreach (Window w in windows)
            {
                var storey = w.GetStorey();
                // A window with no storey has no floor level to measure from, so it is skipped and
                // not reported.
                if (storey == null)
                    continue;
                var storeyElevation = storey.Elevation;

                // Height is the window's lowest point above storey elevation, in metres rounded to
                // two places, e.g. 2350mm gives 2.35.
                var groundHeight = UnitUtils.Mm2MRound(w.GetBoundingBox().Min.Z - storeyElevation, 2);

                var descInner = new Description($"公共走道的窗底高度为{groundHeight}m",false);
                ComponentResult compResult;
                // The comparison uses the rounded value, so 1995mm rounds to 2.0 and passes.
                if (groundHeight < 2)
                {
                    descInner.Append("低于2.0m，请检测其开启方向是否满足要求", Separator.AND);
                    compResult = ComponentResult.NG;
                }
                else
                {
                    descInner.Append("不低于2.0m", Separator.AND);
                    compResult = ComponentResult.OK;
                }
                var component = IssueModelUtils.GetComponent(compResult, w, descInner, null); ;
                result.AddComponent(new IssueCaseInfo(IssueCaseInfo.NORMAL_CASE_ID, desc1), component);

            }



            #region  临空外窗的窗台距楼地面净高不得低于900mm, 否则应设置防护设施，防护设施的高度由地面起算不应低于1.05m

            // Plan distance tolerance in mm between window centre and railing centre for a railing
            // to count as that window's guard.
            double ERROR = 300;
            var windowsAndCurtainWall = CheckUtils.GetOutsideWindowandCurtainWall();
            var bInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // The same value is used for both the sill limit and the guard height limit: 0.9m for
            // residences, otherwise 0.8m.
            double residenceLimit = BuildingInfoUtils.IsResidence(bInfo) ? 0.9 : 0.8;
            var buildingCategory = bInfo.BuildingCategory.ToDescription();
            Description desc2 = new Description($"{buildingCategory}临空外窗的窗台距楼地面净高不得低于{residenceLimit}m，否则应设置防护设施，防护设施的高度由地面起算不应低于{residenceLimit}m");
            var railings = _data.Get<Railing>();
            var handrails = _data.Get<Handrail>();
            var railingReferences = CheckUtils.GetRailingReference();
            var railingDic = _data.GetDict<Railing>();
            // Bounding boxes are computed once here, not once for every window.
            var boudingBoxOfRailings = railings.ToDictionary(r => r.Id, r => IDBGeometryUtils.GetBoundingBox(r));
            //检测是否设置防护措施
            foreach (var window in windowsAndCurtainWall)
            {
                Description descInner = new Description(buildingCategory + "临空外窗的窗台", true);

                var storeyp = window.GetStorey();
                // Windows without a storey produce no finding at all.
                if (storeyp != null)
                {
                    double storeyElevation = storeyp.Elevation;
                    var boundbox = IDBGeometryUtils.GetBoundingBox(window);
                    var groundHeight = UnitUtils.Mm2MRound((boundbox.Min.Z - storeyElevation), 2);
                    descInner.Append("距楼面、地面的净高为" + groundHeight.ToMString(), "");
                    if (groundHeight >= residenceLimit)
                    {
                        var component = IssueModelUtils.GetComponent(ComponentResult.OK, window, descInner); ;
                        result.AddComponent(new IssueCaseInfo(IssueCaseInfo.NORMAL_CASE_ID, desc2), component);
                    }
                    else
                    {
                        descInner.Append($"低于{residenceLimit}m", Separator.AND);
                        // A railing matches when its vertical extent reaches the window bottom
                        // within a tolerance of 3 and its centre lies within 300mm in plan.
                        var matchedRailings = boudingBoxOfRailings.Where(r => {
                            var boundingBox = r.Value;
                            if (CheckUtils.CheckDimension(boundingBox.Max.Z, boundbox.Min.Z, RelationOption.LessThan, 3)) return false;
                            if (CheckUtils.CheckDimension(boundingBox.Min.Z, boundbox.Min.Z, RelationOption.GreaterThan, 3)) return false;
                            var distance = boundingBox.Center.To2d().Distance(boundbox.Center.To2d());
                            return distance.IsNotGreater(ERROR);
                        }).Select(r => railingDic[r.Key]).ToList();
                        ComponentResult result2;
                        if (!matchedRailings.Any())
                        {
                            result2 = ComponentResult.NG;
                            descInner.Append("且未设置防护措施", "");
                        }
                        else
                        {
                            // The lowest matched guard decides the result; with one or more
                            // matches it is always replaced.
                            var minHandrailHeight = double.MaxValue;
                            foreach (var item in matchedRailings)
                            {
                                var handrail = CheckUtils.GetHandrail(item, handrails);
                                var height = CheckUtils.GetRailingClearance(item, railingReferences, handrail);
                                var m = UnitUtils.Mm2M(height);
                                if (m < minHandrailHeight)
                                {
                                    minHandrailHeight = m;
                                }
                            }
                            // Height is converted from mm without rounding, so values such as
                            // 0.8999 are reported as they are.
                            result2 = minHandrailHeight < residenceLimit ? ComponentResult.NG : ComponentResult.OK;

                            descInner.Append($"且防护措施的顶部距地面高度为{minHandrailHeight}m", "");
                        }
                        // Matched railings are attached to the finding even when it fails.
                        var component = IssueModelUtils.GetComponent(result2, window, descInner, matchedRailings.Select(r => r as GraphicElement).ToList());
                        result.AddComponent(new IssueCaseInfo(IssueCaseInfo.NORMAL_CASE_ID, desc2), component);
                        

                    }
                }
              
            }

            #endregion



            return new IssueModel(result);
        }

    }
}
