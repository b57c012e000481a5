/*
 * Checks residential entrances for wheelchair access in three independent parts whose issues all
 * collect in one IssueDic. Stairs are checked against ramps, and each ramp against its railings
 * and its slope. Doors named for wheelchair passage are checked against an 800 mm minimum width.
 * Entrance platforms are checked against the nearest first-storey slab for a level difference over
 * 15. The ramp check relies on CheckRampSlope and GetMaxHeight, and the platform check on
 * GetHeightDiftoClosestSlab. Non-residences return null; otherwise an IssueModel is returned,
 * empty when nothing failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 6.6.2 建筑入口设台阶时，应设轮椅坡道和扶手
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.6.2")]
    public class Check6_6_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var building = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (BuildingInfoUtils.IsResidence(building) == false)
            {
                return null;
            }

            ///输出结果
            IssueDic issueDic = new IssueDic();

            Dictionary<long, Storey> storeyDic = StoreyUtils.GetStoreyDic();

            var stairs = _data.Get<Stair>();
            // Any stair anywhere in the model triggers the ramp checks; when there is no stair,
            // ramps are not examined at all.
            if (stairs.Any())
            {
                var rampList = _data.Get<Ramp>();
                if (!rampList.Any())
                {
                    // When there are stairs but no ramps at all, one issue is attached to the
                    // building info rather than to any element.
                    var desc = new Description("建筑出入口台阶未设置轮椅坡道或扶手");
                    var component = IssueModelUtils.GetComponent(BuildingInfoUtils.GetDefaultBuildingInfo(_data), desc);
                    issueDic.AddComponent(new IssueCaseInfo("0", desc), component);
                }
                else
                {
                    var rampRailingList =
                        from r in _data.Get<Railing>() where r.HostId.HasValue select r;
                    // Railings are grouped by HostId, so a ramp counts as having handrails when at
                    // least one railing names its Id as host; railings without a host are dropped.
                    Dictionary<long, List<Railing>> rampToRailingDic = new Dictionary<long, List<Railing>>();
                    foreach (var railing in rampRailingList)
                    {
                        DictUtils.AddToDict(rampToRailingDic, railing.HostId.Value, railing);
                    }

                    foreach (Ramp ramp in rampList)
                    {
                        // message feeds the short case text and message2 the detailed text shown
                        // on the ramp; both gain the same failures so they stay in step.
                        var message = new Description();
                        var message2 = new Description();
                        if (rampToRailingDic.ContainsKey(ramp.Id) == false)
                        {
                            message.Append(@"建筑入口处的轮椅坡道未设置栏杆扶手");
                            message2.Append("建筑入口处的轮椅坡道未设置栏杆扶手");
                        }

                        ///根据规范6.6.2 建筑入口设台阶时，应设轮椅坡道和扶手;
                        ///并根据表6.6.2-1 轮椅坡道最大高度和水平长度;
                        ///只需要检查轮椅坡道的坡度，轮椅坡道的高度自动会是符合规范设计的，
                        ///因此删除对该轮椅坡道的高度检查，仅检查轮椅坡道的坡度即可

                        if (!CheckRampSlope(ramp))
                        {
                            // The semicolon separator is used only when the railing failure has
                            // already put text in the description.
                            message.Append(@"轮椅坡道的坡度不符合规定",
                                message.IsValid() ? Separator.Semicolon : Separator.None);
                            message2.Append(
                                $"坡道坡度为{UnitUtils.RoundAwayFromZero(ramp.Slope, 3)}，坡道高度为{UnitUtils.Mm2MRoundString(ramp.Height, 3)}，不符合表6.6.2规定",
                                message2.IsValid() ? Separator.Semicolon : Separator.None);
                        }

                        // A ramp is reported only when at least one of the two checks failed.
                        if (message.IsValid())
                        {
                            var component = IssueModelUtils.GetComponent(ramp, message2);
                            issueDic.AddComponent(new IssueCaseInfo("0", message), component);
                        }
                    }
                }
            }

            // Doors are selected by a substring of Name, so a door without that text in its name
            // is never width-checked.
            var sspaceList = _data.Get<Door>().FindAll(d => d.Name.Contains("供轮椅通行"));
            foreach (Door space in sspaceList)
            {
                // Width is compared in millimetres against 0.8 m: a width of 790 is reported,
                // while 800 passes.
                if (space.Width < 0.8 * 1000)
                {
                    var message = $"供轮椅通行的门的净宽小于0.8m";
                    var component = IssueModelUtils.GetComponent(
                        space,
                        space.Name + ":门宽度为" + UnitUtils.Mm2MRoundString(space.Width) + "，小于供轮椅通过的门最小净宽要求");
                    issueDic.AddComponent(new IssueCaseInfo("0", message), component);
                }
            }

            var entranceList = _data.Get<Platform>()
                .FindAll(s => s.Name.Contains("建筑入口平台"));
            // A slab without a storey id is skipped; only slabs on storey number 1
            // are kept.
            var slabsOnFirstStorey = _data.Get<Slab>().FindAll(s => s.StoreyId.HasValue && storeyDic.ContainsKey(s.StoreyId.Value) && StoreyUtils.GetStoreyNo(storeyDic[s.StoreyId.Value]) == 1);

            if (entranceList.Any())
            {
                if (!slabsOnFirstStorey.Any())
                {
                    // Without first-storey slabs there is nothing to measure against, so every
                    // entrance platform is reported with the same message.
                    var message = @"未找到首层楼板，建筑入口平台没有正确布置";
                    foreach (Platform entrance in entranceList)
                    {
                        var component = IssueModelUtils.GetComponent(entrance, entrance.Name + ": " + message);
                        issueDic.AddComponent(new IssueCaseInfo("0", message), component);
                    }
                }
                else
                {
                    string messageContent = @"门槛高度或门内外地面高差大于0.015m";
                    foreach (var entrance in entranceList)
                    {
                        var height = GetHeightDiftoClosestSlab(entrance, slabsOnFirstStorey, out Slab closestSlab);
                        // A null height, which occurs when the platform or every slab lacks a
                        // bounding box, is skipped silently; otherwise the difference must exceed
                        // 15 strictly, so 15 passes and 16 is reported.
                        if (height != null && height > 15)
                        {
                            var message = $"{entrance.Name}：门栏高度为" +
                                          UnitUtils.Mm2MRoundString(height.Value) + "，大于0.015m规范要求，且未设置斜坡过度";
                            var component = IssueModelUtils.GetComponent(entrance, message, new List<GraphicElement>() { closestSlab });
                            issueDic.AddComponent(new IssueCaseInfo("0", messageContent), component);
                        }
                    }
                }
            }

            return new IssueModel(issueDic);
        }

        private bool CheckRampSlope(Ramp ramp)
        {
            // Passes when the ramp's Height, converted with Mm2M, does not exceed the maximum
            // GetMaxHeight allows for its slope.
            var slope = ramp.Slope;
            var maxHeight = GetMaxHeight(slope);
            return UnitUtils.Mm2M(ramp.Height) <= maxHeight;
        }

        private double GetMaxHeight(double slope)
        {
            // Rounds the reciprocal of the slope to the n of a 1:n ratio; slope 0.0833 gives 12,
            // which falls in the 12 to 15 band and allows 0.75. A ratio under 8, such as slope 0.2
            // giving 5, or any negative slope, allows 0, so any positive height fails. A slope of
            // 0 gives infinity and the top band of 1.5.
            var eight = Math.Round(1.0 / slope);
            if (eight < 8)
            {
                return 0;
            }

            if (eight < 10)
            {
                return 0.35;
            }

            if (eight < 12)
            {
                return 0.6;
            }

            if (eight < 16)
            {
                return 0.75;
            }

            if (eight < 20)
            {
                return 1.0;
            }

            return 1.5;
        }

        private double? GetHeightDiftoClosestSlab(Platform entrance, List<Slab> slabs, out Slab closestSlab)
        {
            closestSlab = null;
            var entranceGeoBox = IDBGeometryUtils.GetBoundingBox(entrance);
            if (entranceGeoBox == null) return null;
            Point3d center1 = entranceGeoBox.Center;
            // Keyed by distance, so two slabs at exactly the same distance overwrite each other
            // and the later one in the list is kept.
            Dictionary<double, Slab> distanceSlabDic = new Dictionary<double, Slab>();
            foreach (Slab slab in slabs)
            {
                var slabGeoBox = IDBGeometryUtils.GetBoundingBox(slab);
                if (slabGeoBox == null) continue;
                Point3d center2 = slabGeoBox.Center;
                // Closeness is measured between bounding-box centres, not between nearest
                // surfaces.
                var distance = center2.Distance(center1);
                distanceSlabDic[distance] = slab;
            }

            if (!distanceSlabDic.Keys.Any()) return null;

            closestSlab = distanceSlabDic[distanceSlabDic.Keys.Min()];
            // The difference is taken between the top faces of the two boxes; a slab top at 300
            // and a platform top at 320 give 20.
            Point3d point = IDBGeometryUtils.GetBoundingBox(closestSlab).Max;
            return Math.Abs(point.Z - entranceGeoBox.Max.Z);
        }
    }
}
