/*
 * Extension and helper methods classify a BuildingInformation record for fire-code checks. They
 * cover storey counts, civil-category membership, function tests (residence, dorm, public,
 * medical, elder care), and height and area getters that default to zero. They also compare fire
 * ratings and sort buildings into low-rise, first-class and second-class bands. The Check methods
 * build on one another: a public building is tested as low-rise first, then as first-class, and
 * second-class is whatever civil non-residence building remains. IsValid, keyed on MajorCategory,
 * decides whether the overground floor count replaces the overall storey count.
 */
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using System;

namespace FENBEVO.IDBAlgorithm
{
    public static class BuildingInfoUtils
    {
        /// <summary>
        /// Returns OverallStoreys unless the record is valid (MajorCategory is set), in which case
        /// OvergroundFloor is returned instead.
        /// </summary>
        public static long GetOvergroundStoreys(this BuildingInformation obj)
        {
            long storeys = obj.OverallStoreys;
            if (obj.IsValid())
            {
                storeys = obj.OvergroundFloor;
            }
            return storeys;
        }

        /// <summary>
        /// 是否为地下建筑
        /// </summary>
        public static bool IsUndergroundBuilding(this BuildingInformation bInfo)
        {
            // The answer comes from the storey list returned by StoreyUtils.GetStoreys: true as
            // soon as any storey counts as underground, and false for an empty list.
            return StoreyUtils.GetStoreys().Any(x => StoreyUtils.IsUndergroundStorey(x));

        }

        /// <summary>
        /// 是否是低层民用建筑
        /// </summary>
        public static bool IsLowRiseCivil(this BuildingInformation obj)
        {
            // The list is rebuilt on each call. The result is true only when CivilRating equals
            // one of its two entries.
            var lowRiseCivilCategory = new List<CivilBuildingCategory>() {
                CivilBuildingCategory.于建筑总高度高于27米的居住建筑,
                CivilBuildingCategory.高度大于24米的公共建筑
            };
            return lowRiseCivilCategory.Contains(obj.CivilRating);
        }

        /// <summary>
        /// 是否是高层民用建筑的任意一类
        /// </summary>
        public static bool IsHighCivil(this BuildingInformation obj)
        {
            // True when CivilRating falls in either the first-class or the second-class list
            // below.
            return obj.IsOneHighCivil() || obj.IsTwoHighCivil();
        }

        /// <summary>
        /// 是否是一类高层民用建筑
        /// </summary>
        public static bool IsOneHighCivil(this BuildingInformation obj)
        {
            var oneHighCivilCategory = new List<CivilBuildingCategory>() {
                CivilBuildingCategory.于建筑总高度为54米及54米以上的居住建筑,
                CivilBuildingCategory.建筑高度大于50米的公共建筑
            };
            return oneHighCivilCategory.Contains(obj.CivilRating);
        }

        /// <summary>
        /// 是否是二类高层民用建筑
        /// </summary>
        public static bool IsTwoHighCivil(this BuildingInformation obj)
        {
            var twoHighCivilCategory = new List<CivilBuildingCategory>() {
                CivilBuildingCategory.于建筑总高度在27米至54米以下的居住建筑,
                CivilBuildingCategory.高度24米到50米的公共建筑
            };
            return twoHighCivilCategory.Contains(obj.CivilRating);
        }

        /// <summary>
        /// A record counts as valid when MajorCategory is neither null nor empty.
        /// GetOvergroundStoreys relies on this test.
        /// </summary>
        public static bool IsValid(this BuildingInformation obj)
        {
            return !string.IsNullOrEmpty(obj.MajorCategory);
        }

        /// <summary>
        /// 获得建筑高度
        /// </summary>
        public static double GetBuildingHeight(this BuildingInformation bInfo)
        {
            return bInfo.BuildingHeight;
        }


        /// <summary>
        /// 属于居住建筑
        /// </summary>
        public static bool IsLiving(this BuildingInformation bInfo)
        {
            return bInfo.BuildingCategory == BuildingCategory.居住建筑;
        }

        /// <summary>
        /// 居住类别建筑是住宅
        /// </summary>
        public static bool IsResidence(this BuildingInformation bInfo)
        {
            var mainFun = bInfo.MainFunctionCategory;
            return bInfo.IsLiving() && mainFun == MainFunctionCategory.住宅;

        }

        /// <summary>
        /// 居住类别建筑是宿舍
        /// </summary>
        public static bool IsDorm(this BuildingInformation bInfo)
        {
            var mainFun = bInfo.MainFunctionCategory;
            return bInfo.IsLiving() && mainFun == MainFunctionCategory.宿舍;
        }


        /// <summary>
        /// 属于公共建筑
        /// </summary>
        public static bool IsPublic(this BuildingInformation bInfo)
        {
            return bInfo.BuildingCategory == BuildingCategory.公共建筑;
        }

        /// <summary>
        /// 属于公共建筑或是居住建筑
        /// </summary>
        public static bool IsCivil(this BuildingInformation bInfo)
        {
            return bInfo.IsPublic() || bInfo.IsLiving();
        }

        /// <summary>
        /// 是医院、疗养院病房楼
        /// </summary>
        public static bool IsMedical(this BuildingInformation bInfo)
        {
            var mainFun = bInfo.MainFunctionCategory;
            return mainFun == MainFunctionCategory.医院及疗养院;
        }

        /// <summary>
        /// 属于老年设施用房
        /// </summary>
        public static bool IsElder(this BuildingInformation bInfo)
        {
            var mainFun = bInfo.MainFunctionCategory;
            return mainFun == MainFunctionCategory.老年人照料设施;
        }

        /// <summary>
        /// 获得地下建筑高度
        /// </summary>
        public static double GetUndergroundHeight(this BuildingInformation bInfo)
        {
            // A missing underground height returns 0, so a caller sees no difference between an
            // absent value and a real zero.
            if (bInfo.UndergroundHeight.HasValue)
            {
                return bInfo.UndergroundHeight.Value;
            }
            return 0;
        }

        /// <summary>
        /// 获得总建筑面积
        /// </summary>
        public static double GetArchitectureArea(this BuildingInformation bInfo)
        {
            // A missing total area also returns 0.
            if (bInfo.TotalArea.HasValue)
            {
                return bInfo.TotalArea.Value;
            }
            return 0;
        }

        public static BuildingInformation GetDefaultBuildingInfo(IDataFilter data)
        {
            // Returns the first BuildingInformation in the filter. First throws when there is
            // none, and any exception from Get or First is replaced by a plain Exception with a
            // fixed message and no inner exception.
            try
            {
                return data.Get<BuildingInformation>().First();

            }
            catch
            {
                throw new Exception("buildInfomation not found");
            }
        }

        public static FireResistantLevel GetFireResistantLevel(BuildingInformation bInfo)
        {
            return bInfo.OvergroundFireRating;
        }

        /// <summary>
        /// 检查耐火等级是否满足给定要求
        /// </summary>
        public static bool CheckFireResistantLevel(BuildingInformation bInfo, FireResistantLevel fireResistantLevel)
        {
            // Compares the enum's underlying integers: the check passes when the overground
            // rating's value is at or below the required one. For example, a rating of 1 against a
            // requirement of 2 passes, and 3 against 2 fails.
            return (int)GetFireResistantLevel(bInfo) <= (int)fireResistantLevel;
        }

        /// <summary>
        /// 是否只有单层
        /// </summary>
        public static bool CheckSingleStorey(this BuildingInformation bInfo)
        {
            // Uses OverallStoreys, not the overground floor count.
            return bInfo.OverallStoreys == 1;
        }

        /// <summary>
        /// 低层民用建筑的住宅
        /// </summary>
        public static bool CheckLowRiseCivilResidence(this BuildingInformation bInfo)
        {
            // Heights are compared with a 1e-6 tolerance. Up to 27 is low-rise, above 27 and up to
            // 54 is second-class, and above 54 is first-class, so the three residence bands never
            // overlap. A height of exactly 27 counts as low-rise.
            return bInfo.IsResidence() && bInfo.BuildingHeight.IsNotGreater(27, 1e-06);
        }

        /// <summary>
        /// 一类高层民用建筑的住宅
        /// </summary>
        public static bool CheckOneHighCivilResidence(this BuildingInformation bInfo)
        {

            return bInfo.IsResidence() && bInfo.BuildingHeight.IsGreater(54, 1e-06);
        }

        /// <summary>
        /// 二类高层民用建筑的住宅
        /// </summary>
        public static bool CheckTwoHighCivilResidence(this BuildingInformation bInfo)
        {

            return bInfo.IsResidence() && bInfo.BuildingHeight.IsGreater(27, 1e-06) && bInfo.BuildingHeight.IsNotGreater(54, 1e-06);
        }


        /// <summary>
        /// 低层民用建筑的公共建筑
        /// </summary>
        public static bool CheckLowRiseCivilPublic(this BuildingInformation bInfo)
        {
            // Non-civil buildings and residences are excluded first. After that, a single storey
            // at any height, or a height up to 24, qualifies, so a one-storey hall 30 high is
            // still low-rise public.
            if (!bInfo.IsCivil() || bInfo.IsResidence())
            {
                return false;
            }

            return bInfo.CheckSingleStorey() || bInfo.BuildingHeight.IsNotGreater(24, 1e-06);

        }

        /// <summary>
        /// 一类高层民用建筑的公共建筑
        /// </summary>
        public static bool CheckOneHighCivilPublic(this BuildingInformation bInfo)
        {
            // Low-rise public buildings are ruled out first, so the bands stay exclusive.
            if (!bInfo.IsCivil() || bInfo.IsResidence() || bInfo.CheckLowRiseCivilPublic())
            {
                return false;
            }

            // Medical buildings, important public buildings, and elder-care buildings whose main
            // and sub function are both 老年人照料设施 are first-class at any height once past the
            // low-rise test. Every other public building needs a height above 50. For example, a
            // three-storey hospital 30 high is first-class, while a three-storey office 30 high is
            // not.
            if (!bInfo.IsMedical() && !bInfo.IsImportantPublicBuilding &&
                !(bInfo.MainFunctionCategory == MainFunctionCategory.老年人照料设施 && bInfo.SubFunctionCategory == SubFunctionCategory.老年人照料设施))

            {
                return bInfo.BuildingHeight.IsGreater(50, 1e-06);
            }

            return true;


        }


        /// <summary>
        /// 二类高层民用建筑的公共建筑
        /// </summary>
        public static bool CheckTwoHighCivilPublic(this BuildingInformation bInfo)
        {
            // Second-class is the remainder: civil, not a residence, and neither low-rise nor
            // first-class public. This places each civil non-residence building in exactly one of
            // the three public bands.
            return bInfo.IsCivil() && !bInfo.IsResidence() && !bInfo.CheckLowRiseCivilPublic() && !bInfo.CheckOneHighCivilPublic();
        }

        public static bool IsSeperateFirePumpBuilding(BuildingInformation bInfo)
        {
            // Detection is by name only: true when BuildingName contains 消防水泵房. A null name
            // throws.
            return bInfo.BuildingName.Contains("消防水泵房");
        }

        public static bool IsSeperateFireControlBuilding(BuildingInformation bInfo)
        {
            // Detection is by name only: true when BuildingName contains 消防控制室. A null name
            // throws.
            return bInfo.BuildingName.Contains("消防控制室");
        }
    }
}
