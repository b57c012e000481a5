/*
 * Flags parking areas whose clear height is below the minimum for their parking type. Each parking
 * record is matched by id to a parking-car space and then to that space's storey. Records with no
 * space id, an unknown space or no storey are skipped. If the storey height already fails, the
 * issue is raised at once. Otherwise, the space's bounding-box height is lowered by every
 * height-related element on that storey that overlaps the space, and the lowest such element is
 * kept as evidence. Only failing parking areas produce components.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.JGJ_100_2015
{
    /// <summary>
    /// JGJ 100-2015-4.3.6 停车区域净高不应小于本规范第4．2．5 条规定的出入口及坡道处净高要求。
    /// </summary>
    [ClauseIndex(Number = "JGJ 100-2015-4.3.6")]
    public class Check4_3_6 : ClauseInspector
    {

        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            /// 找出所有停车区域
            List<FENBEVO.IDBModel.DataDefinition.Parking> parkings = _data.Get<Parking>();
            // 获取所有停车间
            Dictionary<long, FENBEVO.IDBModel.DataDefinition.Space> dicParkingCar = _data.GetSpaces(FENBEVO.IDBModel.DataDefinition.SpaceCategory.ParkingCar).ToDictionary(c => c.Id);
            // 获取所有相关的包含高度的图元
            List<GraphicElement> heightRelatedElements = CheckUtils.GetNetHeightRelatedElements();
            Description rule = new Description("停车区域净高不应小于本规范第4．2．5 条规定的出入口及坡道处净高要求", false);
            foreach (var parking in parkings)
            {
                if (parking.ParkingSpaceId != null && dicParkingCar.ContainsKey((long)parking.ParkingSpaceId))
                {
                    FENBEVO.IDBModel.DataDefinition.Space space = dicParkingCar[(long)parking.ParkingSpaceId];
                    Storey storey = StoreyUtils.GetStorey(space);
                    if (storey == null)
                    {
                        continue;
                    }
                    // 检查停车区域净高不应小于对应的最小净高
                    bool isFound = false;
                    List<GraphicElement> elements = new List<GraphicElement>();
                    // The storey height is reported as-is when it already fails. In that case,
                    // only the space itself is attached as an element.
                    double minHeight = storey.Height;
                    double limitHeight = ParkingUtils.GetParkingMinClearance(parking.ParkingType);
                    if (minHeight < limitHeight)
                    {
                        isFound = true;
                    }
                    else
                    {
                        BoundingBox3d parkSpaceBounding = space.GetBoundingBox();
                        // When the storey passes, the measured height restarts from the space's
                        // own box height, which may be larger or smaller than the storey height.
                        minHeight = parkSpaceBounding.Max.Z - parkSpaceBounding.Min.Z;
                        List<GraphicElement> overlapElements = heightRelatedElements.FindAll(x => StoreyUtils.IsOnStorey(x, storey));
                        foreach (var e in overlapElements)
                        {
                            BoundingBox3d eBounding = e.GetBoundingBox();
                            // Skips elements that do not overlap the space in plan or in height,
                            // and any element whose bottom is exactly level with the space bottom.
                            // The comparisons are strict, so boxes that only touch at an edge are
                            // skipped.
                            if (eBounding.Min.Z == parkSpaceBounding.Min.Z ||
                                eBounding.Min.Z >= parkSpaceBounding.Max.Z ||
                                eBounding.Max.Z <= parkSpaceBounding.Min.Z ||
                                eBounding.Min.Y >= parkSpaceBounding.Max.Y ||
                                eBounding.Max.Y <= parkSpaceBounding.Min.Y ||
                                eBounding.Min.X >= parkSpaceBounding.Max.X ||
                                eBounding.Max.X <= parkSpaceBounding.Min.X)
                            {
                                continue;
                            }
                            // An overlapping element whose bottom lies below the space floor
                            // leaves height at 0, which fails any positive limit.
                            double height = 0;
                            if (eBounding.Min.Z > parkSpaceBounding.Min.Z)
                            {
                                height = eBounding.Min.Z - parkSpaceBounding.Min.Z;
                            }
                            // Every element under the limit marks a failure, but only the lowest
                            // is kept. With a limit of 2200, elements 2000 and 2100 above the
                            // floor both fail, and only the 2000 element is reported and listed.
                            isFound |= height < limitHeight; // 找到出现问题的图元
                            if (height < minHeight)
                            {
                                minHeight = height;
                                elements.Clear();
                                elements.Add(e);
                            }
                        }
                    }
                    if (isFound)
                    {
                        // The space is appended last, so it is highlighted alongside the lowest
                        // element when one was found.
                        elements.Add(space);
                        Description descriptor = new Description($"{parking.ParkingType.ToDescription()}的净高为{UnitUtils.Mm2MString(minHeight)}，" +
                                                                $"小于规定值{UnitUtils.Mm2MString(limitHeight)}");
                        Component component = IssueModelUtils.GetComponent(parking, descriptor, elements);
                        issueDic.AddComponent(new IssueCaseInfo("0", rule, LegendId.Clearance, ViewType.Comprehensive), component);
                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
