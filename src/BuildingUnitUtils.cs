/*
 * Works out residential building units and checks them against roofs, staircases and safety doors.
 * GetBuildingUnits reads the model's building-unit spaces once, keeps one space per name and
 * caches the list in a static field. Destroy clears that cache. FilterUnitsNotToRoof reads the
 * cache, so GetBuildingUnits must run before it. The other methods take a unit's 2D boundary, or
 * its unit membership, and use it to pick out the roof, staircases and safety doors that fall
 * inside that unit.
 */
using FENBEVO.IDBCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;


namespace FENBEVO.IDBAlgorithm
{
    #region  住宅单元
    /// <summary>
    /// 住宅单元相关的工具方法
    /// </summary>
    public class BuildingUnitUtils : GlobalDataFilter
    {
        #region 数据
        
       
        /// <summary>
        /// 住宅单元
        /// </summary>
        static List<Space> bUnits;
        /// <summary>
        /// 销毁全局变量
        /// </summary>
        public static void Destroy()
        {
            if (bUnits != null)
            {
                bUnits.Clear();
                // Setting the field to null makes the next GetBuildingUnits call read the model
                // again instead of returning the emptied list.
                bUnits = null;
            }
        }

        #endregion
        
        #region 公有函数

        /// <summary>
        /// 获取所有的住宅单元,住宅单元可能会出现重复描述的情况，会选取面积最大的一个进行返回
        /// </summary>
        public static List<Space> GetBuildingUnits()
        {
            // Once the cache is filled it is returned as is, so later changes to the model are not
            // seen until Destroy is called.
            if (bUnits != null)
            {
                return bUnits;
            }
            List<Space> bUnitsResult = _data.GetSpaces(SpaceCategory.BuildingUnit);
            Dictionary<string, List<Space>> dic = new Dictionary<string, List<Space>>();
            foreach (Space unit in bUnitsResult)
            {
                string name = unit.Name;
                if (!dic.ContainsKey(name))
                {
                    dic.Add(name, new List<Space>() { unit });
                }
                else
                {
                    dic[name].Add(unit);
                }
            }
            bUnits = new List<Space>();
            foreach (var item in dic)
            {
                // For example, two units both named "1" with areas 120 and 80 leave only the 120
                // one in the result.
                var sortedUnit = item.Value.OrderByDescending(o => o.Area);//按面积从大到小排序
                bUnits.Add(sortedUnit.First());
            }
            return bUnits;
        }



        /// <summary>
        /// 获取住宅单元的屋顶
        /// </summary>
        public static Space GetUnitRoof(Space buildingUnit, List<Space> roofSpaces)
        {
            BoundarySurface2d unitBoundary = buildingUnit.GetSpaceBoundary();
            if (null == unitBoundary) return null;
            // A roof is matched when its location point lies inside the unit boundary, within a
            // 1e-06 tolerance; if nothing matches, the result is null.
            Space unitRoof = roofSpaces.Find(s => unitBoundary.Contains(s.StrLocation.ToPoint2d().Value, 1e-06));
            // With only one roof space, that roof is returned even when its location falls outside
            // the unit boundary.
            if (roofSpaces.Count == 1)
            {
                unitRoof = roofSpaces.First();
            }
            return unitRoof;
        }


        /// <summary>
        /// 获取住宅单元内与屋顶相连的楼梯间
        /// </summary>
        public static List<Space> GetUnitRoofStaircases(Space buildingUnit, Space unitRoof, List<Space> staircases, List<Door> doors)
        {
            BoundarySurface2d unitBoundary = buildingUnit.GetSpaceBoundary();
            if (null == unitBoundary) return null;
            // A staircase counts only if it is connected to the roof through the given doors and
            // its location point lies inside the unit boundary.
            List<Space> roofStaircases = staircases.FindAll(s => s.IsConnectSpace(unitRoof, doors, 1e-06)
            && unitBoundary.Contains(s.StrLocation.ToPoint2d().Value, 1e-06));

            return roofStaircases;
        }


        /// <summary>
        /// 获取单元在对应楼层上的所有楼梯间
        /// </summary>
        public static List<Space> GetStaircasesOnUnitStorey(Space buildingUnit, List<Space> staircases, Storey storey)
        {
            return staircases.FindAll(x => CheckUtils.IsBelongUnit(x, buildingUnit)).FindAll(s=>s.IsOnStorey(storey));
        }

        /// <summary>
        /// 筛选不通至屋顶的单元
        /// </summary>
        public static List<long> FilterUnitsNotToRoof(List<long> unitsNotToRoof, Dictionary<long, List<long>> roofConDic)
        {
            // This removes items from the caller's list in place. Any unit found in a
            // roof-connection entry that lists more than one unit is taken out.
            unitsNotToRoof.RemoveAll(o =>
roofConDic.Any(x =>
x.Value.Count() > 1
&& x.Value.Contains(o)));

            // For example, with 3 units and 2 still in the list, only 1 unit reaches the roof;
            // since that is fewer than 2, every cached unit id is returned instead.
            if (bUnits.Count() - unitsNotToRoof.Count() < 2)
            {
                unitsNotToRoof = bUnits.Select(o => o.Id).ToList();
            }


            return unitsNotToRoof;

        }


        #endregion
        #region 安全门检查
        /// <summary>
        /// 获取单元内的安全门
        /// </summary>
        public static List<GraphicElement> GetUnitSafetyDoors(Space buildingUnit ,List<GraphicElement> safetyDoors)
        {
            return safetyDoors.FindAll(x => CheckUtils.IsBelongUnit(x, buildingUnit));
        }


        /// <summary>
        /// 检查此单元在屋顶之下各层的安全门数量，返回安全门少于两个的楼层。空层除外
        /// </summary>
        public static List<Storey> CheckUnitSafetyDoors(Space buildingUnit, Space unitRoof, List<GraphicElement> safetyDoors)
        {
            List<GraphicElement> unitSafetyDoors = GetUnitSafetyDoors(buildingUnit, safetyDoors);
            Storey roofStorey = unitRoof.GetStorey();
            List<Storey> result = new List<Storey>();
            foreach (var item in StoreyUtils.GetStoreys())
            {
                if (StoreyUtils.IsEmpty(item)) continue;

                // Storeys at or above the roof's elevation are not checked, so only the storeys
                // below the roof are counted.
                if (item.Elevation >= roofStorey.Elevation)
                {
                    continue;
                }

                int safetyCount = unitSafetyDoors.FindAll(c => c.IsOnStorey(item)).Count;

                // For example, a storey below the roof that has one safety door in this unit is
                // reported.
                if (safetyCount < 2)
                {
                    result.Add(item);
                }

            }
            return result;
        }
        #endregion

    }
    #endregion
}
