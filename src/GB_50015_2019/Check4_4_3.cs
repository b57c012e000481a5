/*
 * Reports kitchens and toilets on the same storey of a residential building that share a drainage
 * stack. Inspect returns null for non-residential buildings, or when no plumbing-fixture or waste
 * pipes exist. It then maps each toilet and kitchen id to the pipes found inside that space. Every
 * kitchen is paired with every toilet on its storey, and GetInvalidPipe walks the WaterPipeMap
 * connection range between their pipes to find a pipe linking them. Each linked pair becomes a
 * case "0" component that highlights all pipes of both rooms.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.Tools;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    /// <summary>
    /// GB 50015-2019-4.4.3 居住建筑厨房和卫生间的排水立管不得共用。
    /// </summary>
    [ClauseIndex(Number = "GB 50015-2019-4.4.3")]
    public class Check4_4_3 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            //不是住宅则不进行检查
            bool isResidence = BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data));
            if (!isResidence)
            {
                return null;
            }
            // Only PLUMBING_FIXTURE and WASTE system pipes are kept, so pipes of other system
            // types never link a kitchen to a toilet here.
            List<WaterPipe> allPipeList = _data.Get<WaterPipe>().Where(x => x.MepSystemType == MEPSystemType.PLUMBING_FIXTURE || x.MepSystemType == MEPSystemType.WASTE).ToList();
            if (!allPipeList.Any())
            {
                return null;
            }
            List<Space> spaceList1 = _data.GetSpaces(SpaceCategory.ToiletRoom);
            List<Space> spaceList2 = _data.GetSpaces(SpaceCategory.Kitchen);
            // One map instance is fetched before the loops and reused for every kitchen–toilet
            // pair.
            WaterPipeMap map = WaterPipeMap.GetInstance();
            Description desc = new Description("厨房和卫生间共用排水立管", false);
            Dictionary<long, List<WaterPipe>> bathroomPipeDic = new Dictionary<long, List<WaterPipe>>();
            // Keys are space ids, and a pipe lying in two spaces appears in both lists.
            spaceList1.ForEach(x => DictUtils.AddToDict(bathroomPipeDic, x.Id, allPipeList.FindAll(p => SpaceUtils.IsInSpace(p, x, true))));
            Dictionary<long, List<WaterPipe>> kitchenPipeDic = new Dictionary<long, List<WaterPipe>>();
            spaceList2.ForEach(x => DictUtils.AddToDict(kitchenPipeDic, x.Id, allPipeList.FindAll(p => SpaceUtils.IsInSpace(p, x, true))));
            foreach (Space kitchen in spaceList2)
            {
                if (kitchenPipeDic.ContainsKey(kitchen.Id))
                {
                    List<WaterPipe> kitchenPipes = kitchenPipeDic[kitchen.Id];
                    Storey storey = kitchen.GetStorey();
                    foreach (Space bathroom in spaceList1)
                    {
                        // Only toilets on the kitchen's storey are paired, and the kitchen's
                        // storey id is passed on so connections are searched on that storey.
                        if (bathroomPipeDic.ContainsKey(bathroom.Id) && kitchen.IsSameStorey(bathroom))
                        {
                            //获取无效的管
                            List<WaterPipe> bathroomPipes = bathroomPipeDic[bathroom.Id];
                            // A kitchen linked to two toilets yields two components, one per pair.
                            WaterPipe invalidPipe = GetInvalidPipe(map, kitchenPipes, bathroomPipes, storey.Id, kitchen, bathroom);
                            if (invalidPipe != null)
                            {
                                List<GraphicElement> highlightItems = new List<GraphicElement>();
                                // The highlight covers every pipe of both rooms, while the
                                // component itself is anchored on invalidPipe.
                                highlightItems.AddRange(kitchenPipes);
                                highlightItems.AddRange(bathroomPipes);
                                Description storeyDec = new Description(storey.StoreyName + "层厨房和卫生间共用排水立管", false);
                                Component comp = IssueModelUtils.GetComponent(invalidPipe, storeyDec, highlightItems);
                                issueDic.AddComponent(new IssueCaseInfo("0", desc, LegendId.NONE, ViewType.NONE), comp);
                            }
                        }
                    }
                }
            }
            return new IssueModel(issueDic);
        }

        /// <summary>
        /// Returns on the first pipe pair whose connected range holds a known pipe; later pairs are
        /// not examined.
        /// </summary>
        private WaterPipe GetInvalidPipe(WaterPipeMap map, List<WaterPipe> kitchenPipes, List<WaterPipe> bathroomPipes,
            long storeyId, Space kitchen, Space bathroom)
        {
            BoundarySurface2d kitchenBoundary = kitchen.GetSpaceBoundary();
            BoundarySurface2d bathroomBoundary = bathroom.GetSpaceBoundary();
            foreach (WaterPipe kitchenPipe in kitchenPipes)
            {
                foreach (WaterPipe bathroomPipe in bathroomPipes)
                {
                    List<long> pipeIds = map.GetConnectedRange(kitchenPipe.Id, bathroomPipe.Id, storeyId);
                    foreach (long pipeId in pipeIds)
                    {
                        // Ids missing from PipeDic are skipped, both here and in the fallback
                        // below.
                        if(map.PipeDic.ContainsKey(pipeId))
                        {
                            WaterPipe pipe = map.PipeDic[pipeId];
                            Segment3d segment = pipe.StrLocation.ToSegment3d();
                            // A pipe with one end in each room boundary is preferred. Both
                            // directions are checked because the segment may start in either room.
                            if (segment.StartPoint.To2d().IsPointInsideSurface(kitchenBoundary) && segment.EndPoint.To2d().IsPointInsideSurface(bathroomBoundary))
                            {
                                return pipe;
                            }
                            if (segment.StartPoint.To2d().IsPointInsideSurface(bathroomBoundary) && segment.EndPoint.To2d().IsPointInsideSurface(kitchenBoundary))
                            {
                                return pipe;
                            }
                        }
                    }
                    // If no pipe spans the two rooms, the first known pipe of the range is
                    // returned anyway, so any connection counts as sharing. For a range {12, 40}
                    // where 12 is not in PipeDic, pipe 40 is returned.
                    WaterPipe connectedPipe = pipeIds.Where(x => map.PipeDic.ContainsKey(x)).Select(x => map.PipeDic[x]).FirstOrDefault();
                    if (connectedPipe != null)
                    {
                        return connectedPipe;
                    }
                }
            }
            // null means no kitchen pipe reaches any toilet pipe through the map on this storey,
            // and Inspect adds nothing for the pair.
            return null;
        }
    }
}
