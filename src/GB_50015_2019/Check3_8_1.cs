/*
 * Flags granule-category spaces, treated here as water pools, that sit next to electric or living
 * rooms either through a shared wall on the same storey or directly one storey above or below.
 * Inspect gathers the pools and the two room groups, then makes three passes:
 * CheckLivingWaterRoomSide for wall-sharing neighbours, and CheckLivingWaterRoomUpDown twice, once
 * with electric rooms below the pool and once with living rooms above it. Each hit becomes a
 * component filed under issue case "2" with the description for its pass. The check returns null
 * when there are no pools or no electric or living rooms at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GB_50015_2019
{
    [ClauseIndex(Number = "GB 50015-2019-3.8.1")]
    public class Check3_8_1 : ClauseInspector
    {
		public override object Inspect(IDataFilter _data, InspectRule _rule)
		{
            // Passed to CheckLivingWaterRoomUpDown as rejectRatio, replacing its 0.35 default, so
            // a room counts once its estimated overlap ratio reaches 0.1.
            const double eps = 0.1;
            // Segment count handed to the overlap-area estimate.
            const int estimateSegments = 20;

			var issueDic = new IssueDic();
            var sumpRms = _data.GetSpaces(SpaceCategory.GRANULE);
            if (!sumpRms.Any())
                return null;

            var sideRms = new List<Space>();
            // Electric and living rooms come from RoomUtils rather than from _data; the combined
            // list serves the same-storey wall check, while the separate lists feed the above and
            // below checks.
            var elecRms = RoomUtils.GetAllElectricRooms();
            var livingRms = RoomUtils.GetAllLivingRooms();
            sideRms.AddRange(elecRms);
            sideRms.AddRange(livingRms);
            if (!sideRms.Any())
                return null;

            var walls = _data.Get<Wall>();
            var waterDesc1 = new Description("建筑物内的水池（箱）毗邻配变电所或居住用房；");
            // Each item pairs a wall with a list whose element 0 is the pool and whose other
            // elements are rooms on the pool's storey that touch the same wall.
            foreach (var item in CheckLivingWaterRoomSide(walls, sumpRms, sideRms))
            {
                var wall = item.Item1;
                var storey = StoreyUtils.GetStorey(wall);
                var firstSpace = item.Item2[0];
                // Starts at 1 to skip the pool, giving one component per neighbouring room; for
                // [pool, elecA, livingB] two components are added, each listing the pool and one
                // room.
                for (int i = 1; i < item.Item2.Count; i++)
                {
                    var secondSpace = item.Item2[i];
                    var components = new List<GraphicElement> { firstSpace, secondSpace };
                    var desc = new Description(storey.StoreyName + "层生活水池毗邻" + secondSpace.Name );
                    var component = IssueModelUtils.GetComponent(wall, desc, components);
                    issueDic.AddComponent(new IssueCaseInfo("2", waterDesc1), component);
                }
            }

            // isUp true keeps only electric rooms exactly one storey below the pool, so the pool
            // is the room on top.
            var waterDesc2 = new Description("建筑物内的水池（箱）毗邻配变电所上方");
            //水池上方毗邻电气用房
            foreach (var item in CheckLivingWaterRoomUpDown(sumpRms, elecRms, true, estimateSegments, eps))
            {
                var livingWaterRoom = item.Item1;
                var storey = StoreyUtils.GetStorey(livingWaterRoom);
                foreach (var elecRm in item.Item2)
                {
                    // The pool is the component's main element, so only the electric room goes in
                    // the related list.
                    var components = new List<GraphicElement> {  elecRm };
                    var desc = new Description(storey.StoreyName + "层生活水池位于" + elecRm.Name + "上方");
                    var component = IssueModelUtils.GetComponent(livingWaterRoom, desc, components);
                    issueDic.AddComponent(new IssueCaseInfo("2", waterDesc2), component);
                }
            }

            var waterDesc3 = new Description("建筑物内的水池（箱）毗邻居住用房下方");
			// isUp false keeps only living rooms exactly one storey above the pool.
			foreach (var item in CheckLivingWaterRoomUpDown(sumpRms, livingRms, false, estimateSegments, eps))
			{
				var livingWaterRoom = item.Item1;
				var storey = StoreyUtils.GetStorey(livingWaterRoom);
				foreach (var livingRm in item.Item2)
				{
                    var components = new List<GraphicElement> {  livingRm };
                    var desc = new Description(storey.StoreyName + "层生活水池位于" + livingRm.Name + "下方");
                    var component = IssueModelUtils.GetComponent(livingWaterRoom, desc, components);
                    issueDic.AddComponent(new IssueCaseInfo("2", waterDesc3), component);
				}
			}


			// An IssueModel is returned even when no pass found anything.
			return new IssueModel(issueDic);
		}

        ///<summary>生活水池毗邻配电间或居住用房</summary>
        private List<Tuple<Wall, List<Space>>> CheckLivingWaterRoomSide(List<Wall> walls,List<Space> livingWaterRooms, List<Space> sideRooms)
        {
            var res = new List<Tuple<Wall, List<Space>>>();
            // Maps each wall id to the ids of the spaces it bounds; only walls present in this map
            // are examined.
            var dic = CheckUtils.GetWallToSpaceDic();            
            foreach (var item in dic)
            {
                var wallId = item.Key;
                var spaceIds = item.Value;
                // Pools bounded by the current wall.
                var testSpaces = livingWaterRooms.FindAll(testc => spaceIds.Any(v => v == testc.Id));
                foreach (var space in testSpaces)
                {
                    var stId = space.StoreyId;
                    // Neighbours must share the pool's storey and the same wall; rooms on other
                    // storeys are left to the above and below check.
                    var roomUpDowns = sideRooms.FindAll(t => t.StoreyId == stId && spaceIds.Any(v => v == t.Id));
                    if (roomUpDowns.Any())
                    {
                        // A wall id with no matching Wall is dropped along with its neighbours.
                        var w = walls.FirstOrDefault(testc => testc.Id == wallId);
                        if (w != null)
                        {
                            // Inspect depends on the pool being at index 0 and treats the rest as
                            // neighbours. One tuple is made per wall and pool, so a pool sharing
                            // two walls with a room yields two tuples.
                            roomUpDowns.Insert(0, space);
                            res.Add(new Tuple<Wall, List<Space>>(w, roomUpDowns));                          
                        }
                    }
                }
            }
            return res;
        }


        ///<summary>生活水池上方或下方为配电间或居住用房</summary>
        ///<param name="estimateSegments">估算轮廓角函数：分段数</param>
        ///<param name="rejectRatio">估算轮廓的交集面积之和占正轮廓的面积之和的最小比例限制</param>
        private List<Tuple<Space, List<Space>>> CheckLivingWaterRoomUpDown(List<Space> livingWaterRooms, List<Space> sideRooms,bool isUp = true, int estimateSegments =20,double rejectRatio = 0.35)
        {
			var res = new List<Tuple<Space, List<Space>>>();
            // Required storey-number difference, pool minus room: with the pool on storey 3, isUp
            // true needs storey 2 and false needs storey 4.
            int index = isUp ? 1 : -1;
            foreach (var livingWaterRoom in livingWaterRooms)
            {            
                var curStoryNoOpt = StoreyUtils.GetStoreyNo(livingWaterRoom);
                var boundryLps3d = JsonConverter.ConvertJsonToBoundaryLoops3d
                    (livingWaterRoom.BoundaryLoops);
                List<List<Segment3d>> outLine3d = new List<List<Segment3d>>();
                // A pool whose boundary cannot be parsed is skipped.
                if (!CurveUtils.ParseBoundLine(boundryLps3d, out outLine3d))
                    continue;

                //解析出相邻楼层房间的边界
                var outLine3dRight = new List<List<Segment3d>>();
                // Drops same-storey rooms early; the storey-number test below picks the one
                // adjacent level.
                var sideRms = sideRooms.FindAll(t => t.StoreyId != livingWaterRoom.StoreyId);

                List<Space> sideAll = new List<Space>();
                foreach (var rm in sideRms)
                {
                    var curStoryNoRight = StoreyUtils.GetStoreyNo(rm);
                    if (curStoryNoOpt - curStoryNoRight != index)
                        continue;
                    var bndLoops = JsonConverter.ConvertJsonToBoundaryLoops3d
                    (rm.BoundaryLoops);
                    // outLine3dRight is overwritten for every room, so no outline carries over
                    // between rooms.
                    if (!CurveUtils.ParseBoundLine(bndLoops, out outLine3dRight))
                        continue;

                    // Overlap ratio, with the room outline as the first argument and the pool
                    // outline second; with the 0.1 threshold from Inspect a ratio of 0.25 keeps
                    // the room and 0.05 drops it.
                    var minArea = CurveUtils.EstimateOverlapAreaPerRightArea(outLine3dRight, outLine3d, estimateSegments);

                    if (minArea >= rejectRatio)
                        sideAll.Add(rm);
                }
                // Pools with no qualifying room are left out of the result.
                if (sideAll.Any())
                    res.Add(new Tuple<Space, List<Space>>(livingWaterRoom, sideAll));
            }
            return res;
		}

	}
}
