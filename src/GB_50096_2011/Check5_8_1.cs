/*
 * Flags exterior windows of residential buildings whose sill is less than 900 above the storey
 * elevation and that have no adequate guard. Railing geometry is cached once. For each low window,
 * the method collects the railings that straddle the sill height and sit near the window in plan.
 * It reports the window if there are none, or once for each such railing whose clearance is under
 * 900. All findings share one case key in a single IssueDic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 窗外没有阳台或平台的外窗，其下沿距楼面、地面的净高低于900mm时，应设置防护设施
    /// 窗台及其以下的防护设施净高高度值不应小于900mm，突出物在水平面处或窗下沿处设置亦可
    /// 当外窗台面距楼面、地面的净高低于或等于0.45m时，防护措施的高度从楼面起算，不应低于0.9m
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-5.8.1")]
    public class Check5_8_1 : ClauseInspector
    {
        public override object Inspect (IDataFilter _data, InspectRule _rule)
        {
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (!BuildingInfoUtils.IsResidence(buildingInfo))
            {
                return null;
            }
            IssueDic issueDic = new IssueDic();
            List<GraphicElement> windows = CheckUtils.GetOutsideWindowandCurtainWall(false);
            // An empty window list ends the check with null rather than an empty IssueModel.
            if (!windows.Any())
            {
                return null;
            }
            List<Handrail> handrails = _data.Get<Handrail>();
            List<GraphicElement> reference = CheckUtils.GetRailingReference();
            List<Railing> railings = _data.Get<Railing>();
            // Both lookups are built once, so the per-window filter does not recompute geometry.
            // ToDictionary throws if two railings share an Id. A railing's plan reach is twice the
            // ULength of its oriented minimum bounding box.
            Dictionary<long, BoundingBox3d> railingBoxDic = railings.ToDictionary(r => r.Id, r => IDBGeometryUtils.GetBoundingBox(r));
            Dictionary<long, double> railingDiameterDic = railings.ToDictionary(r => r.Id, r => IDBGeometryUtils.GetOMBB(r).ULength * 2);
            Description windowDes = new Description("窗外没有阳台或平台的外窗，窗台距楼面、地面的净高低于0．90m，未设置防护设施或防护设施未达到设计要求", false);
            foreach (var window in windows)
            {
                Description des1 = new Description("窗外没有阳台或平台的外窗", true);
                Storey windowStorey = StoreyUtils.GetStorey(window);
                if (windowStorey == null)
                {
                    continue;
                }
                double storeyElevation = windowStorey.Elevation;
                BoundingBox3d windowBox = IDBGeometryUtils.GetBoundingBox(window);
                // Example: a window box bottom at 3450 on a storey at elevation 3000 gives 450,
                // which is under 900, so the window goes on to the railing search.
                double height = windowBox.Min.Z - storeyElevation;
                if (CheckUtils.CheckDimension(height, 900, RelationOption.GreaterThanOrEqualTo, 1))
                {
                    continue;
                }
                // A railing qualifies only if its vertical extent contains the sill level. A
                // railing whose top is below the sill, or whose bottom is above it, is dropped.
                // Example: with the sill at 3450, a railing spanning 3000 to 4100 passes both
                // tests and then needs its plan centre within its reach of the window's centre.
                List<Railing> railingsInWindow = railings.FindAll(r => 
                {
                    BoundingBox3d railingBox = railingBoxDic[r.Id];
                    if (CheckUtils.CheckDimension(railingBox.Max.Z, windowBox.Min.Z, RelationOption.LessThan,3))
                    {
                        return false;
                    }
                    if (CheckUtils.CheckDimension(railingBox.Min.Z, windowBox.Min.Z, RelationOption.GreaterThan,3))
                    {
                        return false;
                    }
                    return (railingBox.Center.To2d().Distance(windowBox.Center.To2d())).IsNotGreater(railingDiameterDic[r.Id]);
                });
                // With no qualifying railing the window is reported at once, and the
                // related-element list it passes is empty.
                if (!railingsInWindow.Any())
                {
                    des1.Append($"距楼面、地面的净高为{UnitUtils.Mm2MRoundString(height, 2, MidpointRounding.AwayFromZero)}，低于0.90m且未设置防护措施");
                    Component com = IssueModelUtils.GetComponent(window, des1, railingsInWindow.Select(r => r as GraphicElement).ToList());
                    issueDic.AddComponent(new IssueCaseInfo("0", windowDes), com);
                    continue;
                }
                // Each qualifying railing is measured on its own. Every one under 900 adds another
                // component for the same window, and each appends more text to the same des1.
                foreach(var railing in railingsInWindow)
                {
                    Handrail handrail = CheckUtils.GetHandrail(railing, handrails);
                    double clearance = CheckUtils.GetRailingClearance(railing, reference, handrail);
                    if (CheckUtils.CheckDimension(clearance, 900, RelationOption.LessThan, 3))
                    {
                        des1.Append($"距楼面、地面的净高为{UnitUtils.Mm2MRoundString(height, 2, MidpointRounding.AwayFromZero)}，低于0.90m且防护措施的顶部距地面高度为{UnitUtils.Mm2MRoundString(clearance, 2, MidpointRounding.AwayFromZero)}");
                        Component com = IssueModelUtils.GetComponent(window, des1, railingsInWindow.Select(r => r as GraphicElement).ToList());
                        issueDic.AddComponent(new IssueCaseInfo("0", windowDes), com);
                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
