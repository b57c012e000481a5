/*
 * Checks smoke-pressurization supply ducts rated below one hour against clause 3.3.8, classing
 * each one as vertical or horizontal by its location segment. Vertical ducts are flagged when no
 * shaft contains them or when their shaft also holds another air duct. Horizontal ducts are
 * flagged against 0.5 h when a ceiling lies beneath them in the storey, and against 1 h otherwise.
 * Each flagged duct becomes a component under case "2"; with no such ducts the result is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017 {
    /// <summary>
    /// 机械加压送风管道的设置和耐火极限应符合如下规定
    /// </summary>
    [ClauseIndex(Number = "GB 51251-2017-3.3.8")]
    public class Check3_3_8 : ClauseInspector {
        /// <summary>
        /// 3.3.8	机械加压送风管道的设置和耐火极限应符合如下规定：
        /// 1	竖向设置的送风管道宜设置在管道井内；
        /// 当未设置在管道井内时，管道的耐火极限不应低于1．00h；
        /// 2	水平设置的送风管道，当设置在吊顶内时，
        /// 其耐火极限不应低于0.50 h，
        /// 其他情况下，管道的耐火极限不应低于1.00h；
        /// 3	竖向设置的管道不应和机械排烟管道、加压送风管道合用管道井；
        /// 水平设置的机械加压送风管道可和机械排烟管道并行敷设在吊顶内，
        /// 但管道间的净距离不应小于2倍管道的直径。
        /// </summary>
        public override Object Inspect(IDataFilter _data, InspectRule _rule) {
            var supplyAirDs = _data.Get<AirDuct>();
            var furnaceSupplyAirDs = supplyAirDs
                .FindAll(o => o.MepSystemType == MEPSystemType.SMOKE_PRESSURIZATION_DUCT);
            if (!furnaceSupplyAirDs.Any()) {
                return null;
            }
            var rooms = new List<Space>();
            rooms.AddRange(_data.GetSpaces(SpaceCategory.SHAFT));
            var ceils = _data.Get<Ceiling>();
            var scopedRooms = _data.GetRooms();
            IssueDic issueDic = new IssueDic();
            // Ratings are held in seconds, so 1.0 h is 3600; every limit below is derived from
            // this value.
            var level = 1.0 * 3600;
            var desc = new Description("机械加压送风管道的设置和耐火极限应符合规范规定");
            foreach (var supplyAirD in furnaceSupplyAirDs) {
                var fireResistanceRating = supplyAirD.FireResistanceRating.Value;
                // A duct rated at least one hour meets every branch of the clause, since no limit
                // exceeds one hour, so it is skipped.
                if (fireResistanceRating.IsNotLess(level)) {
                    continue;
                }
                // Ducts whose location string does not parse to a segment cannot be classed and
                // produce no issue.
                var locCurve = JsonConverter.ToSegment3d(supplyAirD.StrLocation);
                if (locCurve == null) {
                    continue;
                }
                var errMsg = new Description();
                var candidate = level / 3600; //h
                if (locCurve.IsVertical()) { //竖向
                    var ducts = rooms.FindAll(o => supplyAirD.IsInSpace(o));
                    if (!ducts.Any()) {
                        errMsg.Append("竖向设置的" + supplyAirD.TypeName + "未设置在管道井内时");
                    } else {
                        var shaft = ducts.First();
                        // Counts all air ducts in the first matching shaft, not only
                        // pressurization ones; the duct itself is one of them, so a count above 1
                        // means the shaft is shared.
                        var count = supplyAirDs.FindAll(o => o.IsInSpace(shaft)).Count;
                        if (count > 1) {
                            errMsg.Append("竖向设置的" + supplyAirD.TypeName + "与其他管道合用管道井时");
                        }
                    }
                } else if (locCurve.IsHorizontal()) {
                    Ceiling downCeiling = null;
                    var downCeilingZ = double.MaxValue;
                    var storey = supplyAirD.GetStorey();
                    ceils.ForEach(o => {
                        var boundingBox = o.GetBoundingBox();
                        if (boundingBox == null) {
                            return;
                        }
                        var ceilZ = boundingBox.Max.Z;
                        // A ceiling qualifies only if its top is below the duct start point and
                        // not below the storey elevation.
                        if (ceilZ.IsNotLess(locCurve.StartPoint.Z)
                            || ceilZ.IsLess(storey.Elevation)) {
                            return;
                        }
                        var sfCeiling = new BoundarySurface2d();
                        List<Segment3d> l;
                        if (!CheckUtils.GetGraphicElementHorizontalSurfaceOutline(o, out l)) {
                            return;
                        }
                        l.ForEach(x => sfCeiling.AppendBoundary(x.To2d()));
                        // Both duct end points must lie inside the ceiling outline in plan.
                        if (!sfCeiling.Contains(locCurve.StartPoint.To2d())
                            || !sfCeiling.Contains(locCurve.EndPoint.To2d())) {
                            return;
                        }
                        if (downCeiling == null) {
                            downCeiling = o;
                            downCeilingZ = ceilZ;
                        } else {
                            if (downCeilingZ.IsLess(ceilZ)) {
                                downCeiling = o;
                            }
                        }
                    });
                    // Only whether some ceiling qualified is used here, not which one was kept.
                    // Example: a rating of 1440 s (0.40 h) above a ceiling is under 1800 s and is
                    // reported against 0.50 h, while 2700 s passes.
                    if (downCeiling != null) {
                        if (fireResistanceRating.IsLess(level * 0.5)) {
                            errMsg.Append("水平设置的" + supplyAirD.TypeName + "，当设置在吊顶内时");
                            candidate = candidate * 0.5;
                        }
                    } else {
                        // Without a ceiling the duct is already known to be under 3600 s, so it is
                        // always reported.
                        errMsg.Append("水平设置的" + supplyAirD.TypeName + "，当未设置在吊顶内时");
                    }
                }
                // Sloped ducts, and vertical ducts alone in a shaft, add no text and are not
                // reported.
                if (errMsg.IsValid()) {
                    var omits = new List<GraphicElement>();
                    // The first room containing the duct, if any, is passed as the omitted element
                    // for the issue component.
                    var scope = scopedRooms.Find(o => supplyAirD.IsInSpace(o));
                    if (scope != null) {
                        omits.Add(scope);
                    }
                    errMsg.Append("其耐火极限为" + (fireResistanceRating / 3600.0).ToString("#0.00") + "h，低于规范规定的" +
                        candidate.ToString("#0.00") + "h", Separator.COMMA);
                    var comp = IssueModelUtils.GetComponent(supplyAirD, errMsg, omits);
                    issueDic.AddComponent(new IssueCaseInfo("2", desc), comp);
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
