/*
 * Answers questions about the project's school type and gathers its classrooms, reading the
 * default building info and spaces from the shared _data inherited from GlobalDataFilter. The type
 * checks compare the building's main and sub function categories, and they differ in whether they
 * require the education main category first. GetAllClassrooms fills its output list from twelve
 * classroom categories and reports whether any were found.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.Utils;

namespace FENBEVO.IDBAlgorithm
{
    public class SchoolUtils : GlobalDataFilter
    {
        /// <summary>
        /// True only when the main category is education and the sub category is one of five kinds:
        /// primary, high, junior, middle or common school; nursery and kindergarten sub categories
        /// give false.
        /// </summary>
        public static bool IsPrimaryOrMiddleSchool()
        {
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            if (info.MainFunctionCategory != MainFunctionCategory.EducationStudyBuilding)
            {
                return false;
            }

            if (info.SubFunctionCategory == SubFunctionCategory.PrimarySchool ||
                info.SubFunctionCategory == SubFunctionCategory.HighSchool ||
                info.SubFunctionCategory == SubFunctionCategory.JuniorSchool ||
                info.SubFunctionCategory == SubFunctionCategory.MiddleSchool ||
                info.SubFunctionCategory == SubFunctionCategory.CommonSchool)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the description text of the sub category for the same five school kinds and an
        /// empty string for any other; unlike IsPrimaryOrMiddleSchool it does not check the main
        /// category.
        /// </summary>
        public static string GetSchoolSubFunctionCategoryDescription()
        {
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            string tip = string.Empty;
            if (info.SubFunctionCategory == SubFunctionCategory.PrimarySchool ||
                info.SubFunctionCategory == SubFunctionCategory.HighSchool ||
                info.SubFunctionCategory == SubFunctionCategory.JuniorSchool ||
                info.SubFunctionCategory == SubFunctionCategory.MiddleSchool ||
                info.SubFunctionCategory == SubFunctionCategory.CommonSchool)
                tip = info.SubFunctionCategory.ToDescription();

            return tip;
        }

        /// <summary>
        /// 获取当前工程的所有教室，不包括阅览室
        /// </summary>
        /// <param name="allClassrooms">输出房间列表</param>
        /// <returns>是否包含教室</returns>
        public static bool GetAllClassrooms(out List<Space> allClassrooms)
        {
            // The out list is created fresh on each call, so spaces from an earlier call are not
            // carried over.
            allClassrooms = new List<Space>();
            // Spaces are appended category by category with no duplicate removal; only this first
            // query passes false as its second argument.
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.OrdinaryClassRoom, false));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.ScriptTreatmentRoom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.HealthClassRoom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.NaturalScienceResearchRoom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.HealthActivityLearningRoom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.ArtsStudyRoom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.OtherClassroom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.MusicClassroom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.FineArtsClassroom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.TechnologyClassroom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.ComputerAppliedClassroom));
            allClassrooms.AddRange(_data.GetSpaces(SpaceCategory.LanguageClassroom));
            // Returns false when all twelve queries are empty, and allClassrooms is then an empty
            // list rather than null.
            return allClassrooms.Any();
        }

        /// <summary>
        /// 是否是小学
        /// </summary>
        /// <returns>是否是小学</returns>
        public static bool IsPrimarySchool()
        {
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // Compares only the sub category, without the main category check used by the other
            // type tests.
            return info.SubFunctionCategory == SubFunctionCategory.PrimarySchool;
        }

        /// <summary>
        /// 是否是幼儿园
        /// </summary>
        /// <returns>是否是幼儿园</returns>
        public static bool IsNurserySchool()
        {
            var info = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // Returns false unless the main category is education; after that only the nursery and
            // kindergarten sub categories give true.
            if (info.MainFunctionCategory != MainFunctionCategory.EducationStudyBuilding)
            {
                return false;
            }

            if (info.SubFunctionCategory == SubFunctionCategory.Nursery ||
                info.SubFunctionCategory == SubFunctionCategory.Kindergarten)
                return true;

            return false;
        }
    }
}
