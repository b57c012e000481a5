using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 对楼层相关的专项计算
    /// </summary>
    public class StoreyUtils : GlobalDataFilter
    {
        /// <summary>
        /// 楼层集合
        /// </summary>
        private static List<Storey> Storeys;

        /// <summary>
        /// KEY为楼层Id
        /// <para name="value">具体的楼层对象</para>
        /// </summary>
        private static Dictionary<long, Storey> StoreyDic;

        /// <summary>
        /// Cached result of IsOlderVersion; null means not yet computed. Destroy resets it so the
        /// next model is checked again.
        /// </summary>
        private static bool? OlderVersion;

        /// <summary>
        /// 建筑楼层集合
        /// </summary>
        private static List<Storey> BuildingStoreys;

        /// <summary>
        /// 通过引用计数控制内存释放
        /// </summary>
        public static void Destroy()
        {
            // Every cache is set back to null, not just emptied, so the next Get call rebuilds it
            // from the current _data.
            if (Storeys != null)
            {
                Storeys.Clear();
                Storeys = null;
            }

            if (StoreyDic != null)
            {
                StoreyDic.Clear();
                StoreyDic = null;
            }

            if (BuildingStoreys != null)
            {
                BuildingStoreys.Clear();
                BuildingStoreys = null;
            }

            if (OlderVersion != null)
            {
                OlderVersion = null;
            }
        }

        /// <summary>
        /// 得到楼层集合，按照楼层高度从小到大排序
        /// </summary>
        /// <returns></returns>
        public static List<Storey> GetStoreys()
        {
            if (Storeys == null)
            {
                // Built once and cached, sorted by elevation ascending. Callers get the shared
                // list, so changing it changes every later lookup until Destroy.
                Storeys = _data.Get<Storey>()
                                    .OrderBy(c => c.Elevation)
                                    .ToList();
            }
            return Storeys;
        }

        /// <summary>
        /// 获取建筑内的地上地下楼层
        /// </summary>
        public static List<Storey> GetBuildingStoreys()
        {
            if (BuildingStoreys == null)
            {
                // Storey number 0 is treated as the roof storey (see GetRoofStorey), so this keeps
                // only storeys numbered above or below zero.
                BuildingStoreys = GetStoreys().FindAll(x => GetStoreyNo(x) != 0);
            }
            return BuildingStoreys;
        }

        /// <summary>
        /// 得到楼层字典
        /// </summary>
        /// <returns></returns>
        public static Dictionary<long, Storey> GetStoreyDic()
        {
            if (StoreyDic == null)
            {
                StoreyDic = new Dictionary<long, Storey>();
                foreach (Storey storey in GetStoreys())
                {
                    long id = storey.Id;
                    // If two storeys share an Id, the lower one by elevation is kept, because the
                    // list is sorted ascending.
                    if (!StoreyDic.ContainsKey(id))
                    {
                        StoreyDic.Add(id, storey);
                    }
                }
            }
            return StoreyDic;
        }

        public static Storey GetStorey(long? storeyId)
        {
            if (storeyId == null) { return null; }
            long curId = storeyId.Value;
            var storeyDic = GetStoreyDic();
            // An Id that is not in the model gives null rather than throwing.
            if (!storeyDic.ContainsKey(curId))
            {
                return null;
            }
            return storeyDic[curId];
        }

        public static bool IsOlderVersion()
        {
            if(OlderVersion != null)
            {
                return OlderVersion.Value;
            }
            // Models whose IDB version is in this list are numbered without basement storeys, and
            // GetStoreyNo shifts their numbers.
            string[] oldverions = new string[]{ "1.0.0.0","1.0.1.0","1.0.2.0","1.0.3.0","1.0.4.0","1.0.5.0","1.0.6.0","1.0.7.0", "1.0.8.0", "1.0.9.0", "1.0.10.0", "1.0.11.0", "1.0.12.0", "1.0.13.0", "1.0.14.0", "1.0.15.0" };
            // Set to false before the scan, so a model with no IDBInformation records counts as
            // not older.
            OlderVersion = false;
            foreach (var info in _data.Get<IDBInformation>())
            {
                var version = info.IDBVersionNo;
                if (oldverions.Contains(version))
                {
                    OlderVersion = true;
                    break;
                }
            }
            return (bool)OlderVersion;
        }

        public static Storey GetStorey(GraphicElement element)
        {
            if(element == null) { return null; }
            return GetStorey(element.StoreyId);
        }

        public static int GetStoreyNo(Storey storey)
        {
            int no = storey.StoreyNo;
            // In older models the numbers run from 0 upward, so 0 becomes 1 and 1 becomes 2.
            // Negative numbers are left as they are.
            if (IsOlderVersion() && no >= 0)
            {//老版本没有地下层，所以需要把上下调换
                no++;
            }
            return no;
        }

        public static int? GetStoreyNo(GraphicElement obj)
        {
            var storey = GetStorey(obj);
            if (storey == null) { return null; }
            return GetStoreyNo(storey);
        }

        /// <summary>
        /// 判断storey是否为地上
        /// </summary>
        /// <param name="storey"></param>
        /// <returns></returns>
        public static bool IsOvergroundStorey(Storey storey)
        {
            if (storey == null) { return false; }
            // Storey 0 counts as neither overground nor underground.
            return GetStoreyNo(storey) > 0;
        }

        /// <summary>
        /// 判断所输入的几何图元是否在地上
        /// </summary>
        /// <param name="graphicElement"></param>
        /// <returns></returns>
        public static bool IsOvergroundStorey(GraphicElement graphicElement)
        {
            return IsOvergroundStorey(GetStorey(graphicElement));
        }

        /// <summary>
        /// 判断storey是否为地下
        /// </summary>
        /// <param name="storey"></param>
        /// <returns></returns>
        public static bool IsUndergroundStorey(Storey storey)
        {
            if(storey == null) { return false; }
            return GetStoreyNo(storey) < 0;
        }

        /// <summary>
        /// 判断所输入的几何图元是否在地下
        /// </summary>
        /// <param name="graphicElement"></param>
        /// <returns></returns>
        public static bool IsUndergroundStorey(GraphicElement graphicElement)
        {
            return IsUndergroundStorey(GetStorey(graphicElement));
        }

        /// <summary>
        /// 得到楼层序号为1的楼层信息
        /// </summary>
        /// <returns></returns>
        public static Storey GetFirstStorey()
        {
            return GetStoreys().Find(s => GetStoreyNo(s) == 1);
        }

        /// <summary>
        /// 得到序号为0的楼层，如果找不到则返回楼层中高度最高的楼层
        /// </summary>
        /// <returns></returns>
        public static Storey GetRoofStorey()
        {
            var storeyList = GetStoreys();
            // Ordering matters here because the lowest storey numbered 0 wins.
            var Roof = storeyList.FirstOrDefault(o => GetStoreyNo(o) == 0);
            if (Roof == null)
            {
                // Last() throws if the model has no storeys at all.
                Roof = storeyList.Last();
            }
            return Roof;
        }

        /// <summary>
        /// 得到所有地上地下楼层中，能够作为大屋面存在的楼层，如果不存在，则返回所有地上地下楼层中最高的那一层
        /// </summary>
        /// <returns></returns>
        public static Storey GetMaxNoStorey()
        {
            var storeyList = GetStoreys();
            var Roof = GetRoofStorey();//作为排除对象
            // This returns the highest storey strictly below the roof elevation. If nothing lies
            // below the roof, the result is null.
            return storeyList.LastOrDefault(c => DoubleExtend.IsLess(c.Elevation, Roof.Elevation));
        }

        public static Storey GetAboveStorey(GraphicElement element)
        {
            var curStorey = GetStorey(element);
            if(curStorey == null)
            {
                return null;
            }
            return GetAboveStorey(curStorey);
        }

        public static Storey GetBelowStorey(GraphicElement element)
        {
            var curStorey = GetStorey(element);
            if(curStorey == null)
            {
                return null;
            }
            return GetBelowStorey(curStorey);
        }

        /// <summary>
        /// 判断某层是否为空层；
        /// 空层标准：切去上一层（该层不能为首层，）空余部分，没有任何平面墙、楼板。
        /// </summary>
        /// <param name="storey"></param>
        /// <returns></returns>
        public static bool IsEmpty(Storey storey)
        {
            // Any wall on the storey means it is not empty, whatever slabs exist.
            var wallCnt = _data.Get<Wall>().Any(c => c.StoreyId == storey.Id);
            if(wallCnt)
            {
                return false;
            }

            var storeys = GetStoreys();
            for(int i = 0; i < storeys.Count; i++)
            {
                var curStorey = storeys[i];
                if (curStorey.Id != storey.Id) { continue; }
                if (!_data.Get<Slab>().Any(c => c.StoreyId == curStorey.Id)) { return true; }

                // The lowest storey has no storey below it, so only its own slabs are checked.
                if (i > 0)
                {
                    var belowStorey = storeys[i - 1];
                    // A storey also counts as empty when the storey directly below it has no slab.
                    if (!_data.Get<Slab>().Any(c => c.StoreyId == belowStorey.Id)) { return true; }
                }
            }

            return false;
        }

        public static Storey GetAboveStorey(Storey storey)
        {
            // Elevations equal to the storey's own are skipped, so storeys at the same height are
            // never returned as above or below each other.
            return GetStoreys().OrderBy(o => o.Elevation).FirstOrDefault(x => x.Elevation > storey.Elevation);
        }

        public static Storey GetBelowStorey(Storey storey)
        {
            return GetStoreys().OrderByDescending(o => o.Elevation).FirstOrDefault(x => x.Elevation < storey.Elevation);
        }

        public static bool IsSameStorey(GraphicElement elementA, GraphicElement elementB)
        {
            if (elementA == null || elementA.StoreyId == null) { return false; }
            if (elementB == null || elementB.StoreyId == null) { return false; }

            // Both Ids are known to be non-null here, so two elements with no storey never compare
            // as the same.
            var idA = elementA.StoreyId;
            var idB = elementB.StoreyId;
            return idA == idB;
        }

        /// <summary>
        /// 判断below楼层是否在above楼层下一层
        /// </summary>
        /// <param name="above"></param>
        /// <param name="below"></param>
        /// <returns></returns>
        public static bool IsBelowStorey(Storey above, Storey below)
        {
            if (below == null || above == null) { return false; }

            var tar = GetBelowStorey(above);
            if (tar == null) { return false; }
            return tar.Id == below.Id;
        }

            /// <summary>
            /// 判断below楼层是否在above楼层下一层
            /// </summary>
            /// <param name="elementAbove"></param>
            /// <param name="elementBelow"></param>
            /// <returns></returns>
        public static bool IsBelowStorey(GraphicElement elementAbove, GraphicElement elementBelow)
        {
            var aboveStry = GetStorey(elementAbove);
            var belowStry = GetStorey(elementBelow);
            return IsBelowStorey(aboveStry, belowStry);
        }

        /// <summary>
        /// Id对应的对象是否在某层上
        /// </summary>
        /// <param name="storeyId"></param>
        /// <param name="storey"></param>
        /// <returns></returns>
        public static bool IsOnStorey(long? storeyId, Storey storey)
        {
            if (storeyId == null) { return false; }
            if (storey == null) { return false; }
            return storeyId == storey.Id;
        }

        /// <summary>
        /// 图元是否在某层上
        /// </summary>
        /// <param name="element"></param>
        /// <param name="storey"></param>
        /// <returns></returns>
        public static bool IsOnStorey(GraphicElement element, Storey storey)
        {
            if(element == null)
            {
                return false;
            }
            return IsOnStorey(element.StoreyId, storey);
        }

        /// <summary>
        /// 获取地上楼层数
        /// </summary>
        /// <returns></returns>
        public static int GetOvergroundStoreyCount()
        {
            // 第一层级算法: 根据建筑信息获取
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // When the building info is valid, its stored count wins over counting storeys. Storey
            // 0 is never included in the counted fallback.
            if (!BuildingInfoUtils.IsValid(info))
            {
                return GetStoreys().Count(x => IsOvergroundStorey(x));
            }
            else
            {
                return (int)BuildingInfoUtils.GetOvergroundStoreys(info);
            }
        }

        /// <summary>
        /// 得到所有地下楼层
        /// </summary>
        /// <returns></returns>
        public static List<Storey> GetUndergroundStoreys()
        {
            return GetStoreys().FindAll(x => IsUndergroundStorey(x));
        }
        public static Storey GetStoreyByZ(double z)
        {
            // Returns the highest storey whose elevation is at or below z, with tolerance. If z is
            // below every storey, the result is null.
            return GetStoreys().OrderByDescending(x => x.Elevation)
                               .FirstOrDefault(testc => DoubleExtend.IsNotLess(z, testc.Elevation));
        }

        /// <summary>
        /// 某高程最近接的楼层
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        public static Storey GetNearestStorey(double z)
        {
            var storeys = GetStoreys();
            double dist = double.MaxValue;
            Storey storey = null;
            foreach(var testStory in storeys)
            {
                double testDist = Math.Abs(testStory.Elevation - z);
                // Strict comparison means that on a tie the lower storey, found first, is kept. An
                // empty model returns null.
                if (DoubleExtend.IsLess(testDist, dist))
                {
                    dist = testDist;
                    storey = testStory;
                }
            }
            return storey;
        }

        /// <summary>
        /// 获取所有避难层
        /// </summary>
        /// <returns></returns>
        public static List<Storey> GetRefugeStoreys()
        {
            // 避难层没办法通过物理条件判断，只能根据名字来了
            return GetStoreys().FindAll(o => o.StoreyName == "避难层");
        }
    }
}
