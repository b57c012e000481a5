/*
 * Checks that each smoke-control area lies inside exactly one fire compartment and that each side
 * of its minimum bounding box is backed by a smoke screen, wall or beam on the same storey.
 * Inspect loads fire and smoke spaces and runs two independent checks. The first tests the smoke
 * area's boundary vertices against fire-area boundaries. The second compares smoke-area box sides
 * with the box sides of the dividers. Every failing smoke area becomes an issue component under
 * its check's case description, and both checks feed one IssueModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_51251_2017
{
    /// <summary> 
    /// 防烟分区 
    /// 条文号: 4.2.1
    /// 防烟分区不应跨越防火分区
    /// 检查防烟分区是否跨越防火分区，即防烟分区边界的各顶点是否均位于同一个防火分区内
    /// 检查防烟分区采用挡烟垂壁、结构梁、隔墙等方式划分，如图形为矩形时，按照图形最小包围盒判定
    /// </summary>
    [ClauseIndex(Number = "GB 51251-2017-4.2.1")]
    public class Check4_2_1 : ClauseInspector
    {
        /// <summary>
        /// Distance allowed when deciding that a divider box side contains a smoke-box side, in the
        /// model's geometry units.
        /// </summary>
        private const double Tolerance = 0.1;
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            var fireAreas = _data.GetSpaces(SpaceCategory.FireArea);
            var smokeAreas = _data.GetSpaces(SpaceCategory.SmokeArea);
            // With no fire areas or no smoke areas the result is null rather than an empty
            // IssueModel.
            if (!fireAreas.Any() || !smokeAreas.Any())
            {
                return null;
            }
            var smokeScreens = _data.Get<SmokeScreen>();
            var walls = _data.Get<Wall>();
            var beams = _data.Get<Beam>();
            // 检查第一步 - 判断防烟分区是否跨越防火分区
            var errorSmokeFire = CheckSmokeAreaInFireArea(smokeAreas, fireAreas);
            var crossingCaseDesc = new Description("防烟分区跨越防火分区");
            // Each entry is a smoke area that touched zero fire areas or more than one, so the
            // joined name list can be empty.
            foreach (var item in errorSmokeFire)
            {
                var smokeArea = item.Item1;
                var storey = smokeArea.GetStorey();
                var beFires = item.Item2.Select(t => (GraphicElement)t).ToList();
                var fireDes = new Description($"{storey.StoreyName}层{smokeArea.Name}跨越{string.Join(",",beFires.Select(t => t.Name))}，" +
                                                    $"不符合规范要求，防烟分区不应跨越防火分区");
                var comp = IssueModelUtils.GetComponent(smokeArea, fireDes, beFires);
                issueDic.AddComponent(new IssueCaseInfo("0", crossingCaseDesc), comp);
            }
            // Despite the name, these are the bounding boxes of the smoke areas, not of the fire
            // areas.
            var fireBoxItems = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(smokeAreas);
            var allowBoxItems = MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(smokeScreens);
            allowBoxItems.AddRange(MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(walls));
            allowBoxItems.AddRange(MinBoundaryBoxItemUtils.GetMinBoundaryBoxItems(beams));
            // Each result pairs a failing smoke box with only the divider boxes that matched some
            // of its sides.
            var errorSmokeBounday = CheckSmokeAreaBoundary(fireBoxItems, allowBoxItems);
            var boundaryCaseDesc = new Description("应采用挡烟垂壁、结构梁及隔墙等划分防烟分区");
            foreach (var item in errorSmokeBounday)
            {
                var smokeArea = item.Item1.Entity;
                var storey = smokeArea.GetStorey();
                var allowds = item.Item2.Select(t => t.Entity).ToList();
                var cuDes = new Description($"{storey.StoreyName}层{smokeArea.Name}的划分不符合规范要求，" +
                                                    $"应采用挡烟垂壁、结构梁及隔墙等划分防烟分区");
                var comp = IssueModelUtils.GetComponent(smokeArea, cuDes, allowds);
                issueDic.AddComponent(new IssueCaseInfo("0", boundaryCaseDesc), comp);
            }
            return new IssueModel(issueDic);
        }

        private List<Tuple<Space, List<Space>>> CheckSmokeAreaInFireArea(IEnumerable<Space> smokeAreas, IEnumerable<Space> fireAreas)
        {
           var errorSmokeFire = new List<Tuple<Space, List<Space>>>();
           // 检查第一步 - 判断防烟分区是否跨越防火分区
           var fireboxDic = fireAreas.ToDictionary(t => BoundarySurface2dUtils.GetSpaceBoundary(t));
           foreach (var smokeArea in smokeAreas)
           {
               var fireIds = GetSmokeAreaInFireAreas(smokeArea, fireboxDic);
               // For example, a rectangle with two vertices in fire area A and two in B gives [A,
               // B], a count of 2, and is reported.
               if (fireIds.Count != 1) // 仅位于一个防火分区内时正常
               {
                   errorSmokeFire.Add(new Tuple<Space, List<Space>>(smokeArea, fireIds));
               }
           }
           return errorSmokeFire;
        }
        private List<Space> GetSmokeAreaInFireAreas(
            Space smokeArea,
            Dictionary<BoundarySurface2d, Space> fireAreaDic)
        {
            var idList = new List<Space>();
            // Only vertices are tested, not edges. Each vertex goes to the first fire area whose
            // surface contains it, and vertices outside every fire area add nothing.
            foreach (var vertex in BoundarySurface2dUtils.GetVertices(BoundarySurface2dUtils.GetSpaceBoundary(smokeArea), false))
            {
                var firstIds = fireAreaDic.FirstOrDefault(testc => BoundarySurface2dUtils.IsPointInsideSurface(vertex, testc.Key));
                if (firstIds.Value != null)
                    idList.Add(firstIds.Value);
            }
            // Distinct collapses repeats, so a smoke area whose four vertices all fall in A yields
            // the single entry [A].
            return idList.Distinct().ToList();
        }
        private List<Tuple<MinBoundaryBoxItem,List<MinBoundaryBoxItem>>> CheckSmokeAreaBoundary(List<MinBoundaryBoxItem> smokeBoxes, List<MinBoundaryBoxItem> allowBoxes)
        {
            var errorIds = new List<Tuple<MinBoundaryBoxItem,List<MinBoundaryBoxItem>>>();
            foreach (var smokeBox in smokeBoxes)
            {
                // Only dividers on the smoke area's storey can back its sides.
                var sameStoreyBoxes = allowBoxes.FindAll(t => t.Entity.IsSameStorey(smokeBox.Entity));
                var boxItems = new List<MinBoundaryBoxItem>();
                var isError = false;
                // One unmatched side is enough to flag the smoke area. Dividers matched to the
                // other sides are still kept for the report.
                foreach (var boundary in smokeBox.Boundaries)
                {
                    var boxItem = GetSideBoxItem(sameStoreyBoxes, boundary);
                    if (boxItem == null)
                    {
                        isError = true;
                    }
                    else
                    {
                        boxItems.Add(boxItem);
                    }
                }

                if (isError)
                {
                    errorIds.Add(new Tuple<MinBoundaryBoxItem, List<MinBoundaryBoxItem>>(smokeBox, boxItems));
                }
            }
            return errorIds;
        }

        /// <summary>
        /// Returns the first divider box that either has a side containing the segment within
        /// Tolerance, or whose boundary polygon holds both segment endpoints, and null if no box
        /// qualifies.
        /// </summary>
        private MinBoundaryBoxItem GetSideBoxItem(List<MinBoundaryBoxItem> boxItems, Segment2d segment2D)
        {
            MinBoundaryBoxItem retItem = null;
            foreach (var minBoundaryBoxItem in boxItems)
            {
                foreach (var boundary in minBoundaryBoxItem.Boundaries)
                {
                    if (boundary.IsContainCurve(segment2D, Tolerance))
                    {
                        retItem = minBoundaryBoxItem;
                        break;
                    }
                }

                if (retItem == null)
                {
                    // This fallback accepts a side that runs inside a divider's box instead of
                    // along one of its edges.
                    if (new List<Point2d>() { segment2D.StartPoint, segment2D.EndPoint }.All(t => t.IsPointInPolygon2d(minBoundaryBoxItem.Boundaries)))
                    {
                        retItem = minBoundaryBoxItem;
                        break;
                    }
                }

                // The search stops at the first match, so list order decides which divider is
                // reported.
                if (retItem != null)
                {
                    break;
                }
            }
            return retItem;
        }
    }
}
