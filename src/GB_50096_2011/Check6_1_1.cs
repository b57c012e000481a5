/*
 * Applies the same sill-height and guard test as Check5_8_1, but to the window set that
 * GetOutsideWindowandCurtainWall returns for true. It also skips windows with a null bounding box.
 * The steps are the same. Residential buildings only, with null for anything else or for no
 * windows. Railing boxes and reaches are cached. Windows with a sill of 900 or more above the
 * storey pass. Nearby railings spanning the sill are gathered, and the window is reported when
 * none exist or when a railing's clearance is under 900.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    /// <summary>
    /// 窗外设置阳台或平台后的外窗，可不受本条规定的限制
    /// 高层宿舍、公寓建筑(包括高层住宅)窗台距楼面、地面的净高低于0.90m时，防护措施的高度应从窗台面起算，窗台面距楼面、地面的净高为0.45m或0.45m以下时，防护措施的高度从楼面起算
    /// </summary>
    [ClauseIndex(Number = "GB 50096-2011-6.1.1")]
    public class Check6_1_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (!BuildingInfoUtils.IsResidence(buildingInfo))
            {
                return null;
            }
            IssueDic issueDic = new IssueDic();
            List<GraphicElement> windows = CheckUtils.GetOutsideWindowandCurtainWall(true);
            if (!windows.Any())
            {
                return null;
            }
            List<Handrail> handrails = _data.Get<Handrail>();
            List<GraphicElement> reference = CheckUtils.GetRailingReference();
            List<Railing> railings = _data.Get<Railing>();
            Dictionary<long, BoundingBox3d> railingBoxDic = railings.ToDictionary(r => r.Id, r => IDBGeometryUtils.GetBoundingBox(r));
            // Reach is twice the ULength of each railing's oriented minimum bounding box.
            // ToDictionary throws on a duplicate railing Id.
            Dictionary<long, double> railingDiameterDic = railings.ToDictionary(r => r.Id, r => IDBGeometryUtils.GetOMBB(r).ULength * 2);
            Description windowDes = new Description("窗外没有阳台或平台的外窗，窗台距楼面、地面的净高低于0．90m，未设置防护设施或防护设施未达到设计要求", false);
            foreach (var window in windows)
            {
                Storey windowStorey = StoreyUtils.GetStorey(window);
                if (windowStorey == null)
                {
                    continue;
                }               
                BoundingBox3d windowBox = IDBGeometryUtils.GetBoundingBox(window);
                // A window without a bounding box has no sill height or centre to test, so it is
                // passed over instead of dereferenced.
                if (windowBox == null)
                {
                    continue;
                }
                double windowElevation = windowBox.Min.Z;
                double storeyElevation = windowStorey.Elevation;
                // Example: sill at 12420 on a storey at elevation 12000 gives 420, which is below
                // 900 and is checked further. 900 or more skips the window.
                double height = windowElevation - storeyElevation;
                if (CheckUtils.CheckDimension(height, 900, RelationOption.GreaterThanOrEqualTo, 1))
                {
                    continue;
                }
                // Created only for windows that reach the railing search, so passing windows never
                // build a description.
                Description des1 = new Description("窗外没有阳台或平台的外窗", true);
                // Keeps railings whose bottom is at or below the sill and whose top is at or above
                // it, and whose plan centre lies within the railing's own reach of the window
                // centre.
                List<Railing> railingsInWindow = railings.FindAll(r =>
                {
                    BoundingBox3d railingBox = railingBoxDic[r.Id];
                    if (CheckUtils.CheckDimension(railingBox.Max.Z, windowBox.Min.Z, RelationOption.LessThan, 3))
                    {
                        return false;
                    }
                    if (CheckUtils.CheckDimension(railingBox.Min.Z, windowBox.Min.Z, RelationOption.GreaterThan, 3))
                    {
                        return false;
                    }
                    return (railingBox.Center.To2d().Distance(windowBox.Center.To2d())).IsNotGreater(railingDiameterDic[r.Id]);
                });
                // No matching railing means the window is reported as unguarded, with an empty
                // list of related elements.
                if (!railingsInWindow.Any())
                {
                    des1.Append($"距楼面、地面的净高为{UnitUtils.Mm2MRoundString(height, 2, MidpointRounding.AwayFromZero)}，低于0.90m且未设置防护措施");
                    Component com = IssueModelUtils.GetComponent(window, des1, railingsInWindow.Select(r => r as GraphicElement).ToList());
                    issueDic.AddComponent(new IssueCaseInfo("0", windowDes), com);
                    continue;
                }
                // Every matching railing is judged separately, so one window can gain several
                // components. Each one appends another sentence to the shared des1.
                foreach (var railing in railingsInWindow)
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
