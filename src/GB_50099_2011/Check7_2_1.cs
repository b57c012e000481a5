/*
 * Checks the minimum clear height of main teaching rooms in primary and middle schools. Inspect
 * collects the obstructing and walkable geometry once. It then asks GetHeightLimitInClassroom for
 * each classroom's limit in millimetres. Rooms that have a limit go to
 * CheckUtils.CheckSpacesLimitHeight, which adds any findings to the shared issue dictionary. Rooms
 * with no limit in the table are skipped without a finding.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System.Collections.Generic;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    /// <summary>
    /// GB 50099-2011-7.2.1
    /// </summary>
    [ClauseIndex(Number = "GB 50099-2011-7.2.1")]
    public partial class Check7_2_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            // 数据
            IssueDic issue = new IssueDic();

            // Outside primary and middle schools the clause does not apply, so null is returned
            // rather than an empty issue model.
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }

            // 教室
            List<Space> classrooms;
            // Null is also returned when no classrooms are found; past this point an IssueModel is
            // always returned, empty if nothing fails.
            if (!SchoolUtils.GetAllClassrooms(out classrooms))
            {
                return null;
            }
            // 会遮挡使用者头部的物体
            List<GraphicElement> netHeightRelated = CheckUtils.GetNetHeightRelatedElements();
            // 用户正常活动范围内的物体
            List<GraphicElement> allHorizontal = CheckUtils.GetAllHorizontalObjs();
            // Stairs join the horizontal objects whose upward faces are collected below.
            allHorizontal.AddRange(_data.Get<Stair>());

            // 物体朝下的表面 -- 用于求用户正常活动范围物体的最低点
            Dictionary<long, List<List<Segment3d>>> upperSurfacePointsInfo;
            // Both face dictionaries are built once here and shared by every classroom check
            // below, not recomputed per room.
            CheckUtils.GetObjsSurfaceVertices3ds(netHeightRelated, Vector3d.BasisZ * -1, out upperSurfacePointsInfo);

            // 物体朝上的表面 -- 使用者头部可能接触的物体
            Dictionary<long, List<List<Segment3d>>> lowerSurfacePointsInfo;
            CheckUtils.GetObjsSurfaceVertices3ds(allHorizontal, Vector3d.BasisZ, out lowerSurfacePointsInfo);

            Description errorDes = new Description("中小学校主要教学用房的最小净高未符合表7.2.1的规定");
            // Building info is read once, and its SubFunctionCategory picks the ordinary-classroom
            // limit for every room.
            BuildingInformation defaultBuildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            // The school category text prefixes each finding, giving the form "<category>内的".
            string categoryStr = SchoolUtils.GetSchoolSubFunctionCategoryDescription() + "内的";
            foreach (var classroom in classrooms)
            {
                double? heightLimit;
                // heightLimit.Value is read only when the method returned true, so it is never
                // null there.
                if (GetHeightLimitInClassroom(classroom, defaultBuildingInfo, out heightLimit))
                {
                    CheckUtils.CheckSpacesLimitHeight(classroom, allHorizontal, netHeightRelated, lowerSurfacePointsInfo, upperSurfacePointsInfo, heightLimit.Value, 2, errorDes, categoryStr, ref issue);
                }
            }

            return new IssueModel(issue);
        }

        /// <summary>
        /// 表7.2.1 主要教学用房的最小净高（mm）：普通教室、史地、美术、音乐教室小学3000、初中3050、
        /// 高中3100；科学教室、实验室、计算机教室、劳动教室、技术教室、合班教室3100；舞蹈教室4500。
        /// 表中没有的房间（及阶梯教室，其限值不是净高）返回false。
        /// </summary>
        private static bool GetHeightLimitInClassroom(Space classroom, BuildingInformation buildingInfo, out double? heightLimit)
        {
            heightLimit = null;
            // A null name becomes empty so the Contains tests below do not throw; they simply fail
            // to match.
            string name = classroom.Name ?? string.Empty;
            // Tiered rooms are excluded before any other test, so a tiered dance room still gets
            // no limit.
            if (name.Contains("阶梯"))
            {
                return false;
            }
            // Dance is tested first, so a room named for dance gets 4500 even if its category
            // would place it in another row.
            if (name.Contains("舞蹈"))
            {
                heightLimit = 4500;
            }
            else if (classroom.IsOneOf(SpaceCategory.NaturalScienceResearchRoom, SpaceCategory.ComputerAppliedClassroom, SpaceCategory.TechnologyClassroom)
                || name.Contains("实验") || name.Contains("劳动") || name.Contains("合班"))
            {
                // Either a category or a name keyword qualifies, so a room whose name holds 实验
                // gets 3100 whatever its category.
                heightLimit = 3100;
            }
            else if (classroom.IsOneOf(SpaceCategory.OrdinaryClassRoom, SpaceCategory.MusicClassroom, SpaceCategory.FineArtsClassroom, SpaceCategory.ArtsStudyRoom))
            {
                // A school that takes several levels is held to the highest of them: a middle
                // school to the senior figure, a nine-year school to the junior one.
                switch (buildingInfo.SubFunctionCategory)
                {
                    // Example: an ordinary classroom in a JuniorSchool building gets 3050. Any
                    // sub-category not listed leaves heightLimit null, so the room is skipped.
                    case SubFunctionCategory.PrimarySchool:
                        heightLimit = 3000;
                        break;
                    case SubFunctionCategory.JuniorSchool:
                    case SubFunctionCategory.CommonSchool:
                        heightLimit = 3050;
                        break;
                    case SubFunctionCategory.HighSchool:
                    case SubFunctionCategory.MiddleSchool:
                        heightLimit = 3100;
                        break;
                }
            }
            // True exactly when one of the branches above assigned a limit.
            return heightLimit.HasValue;
        }
    }
}
