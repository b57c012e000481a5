/*
 * Checks wall dado heights in primary or middle school projects in two passes. The first pass
 * tests every dado height on every wall against a school-wide threshold: 1200 mm for secondary
 * schools, 1400 mm otherwise. The second pass tests walls attached to circulation spaces against
 * 2100 mm, but only on the side facing that space. Both passes read heights through GetDadoHeight,
 * and a wall with no parsable heights passes. Each failing wall yields an issue carrying its
 * lowest failing height.
 */
using System.Linq;
using System.Collections.Generic;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using System;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    [ClauseIndex(Number = "GB 50099-2011-5.1.14")]
    public class Check5_1_14 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var issueDic = new IssueDic();
            /// 是否为中小学校
            var result = SchoolUtils.IsPrimaryOrMiddleSchool();
            if (!result)
            {
                return null;
            }

            var reqHeight = 0.0;
            var subFunctionCategory = BuildingInfoUtils.GetDefaultBuildingInfo(_data).SubFunctionCategory;
            /// 针对中学，教学用房的墙裙不低于1200mm，其他场所的墙裙不低于1400mm
            if (subFunctionCategory == SubFunctionCategory.SecondarySchool)
            {
                reqHeight = 1200;
            }
            else
            {
                reqHeight = 1400;
            }

            var mainDescription = new Description("教学用房及学生公共活动区的墙裙高度应符合规范规定", false);
            var schoolDesc = SchoolUtils.GetSchoolSubFunctionCategoryDescription() + "内";
            var walls = _data.Get<Wall>();
            /// 1、学校墙裙检查（不区分房间）
            foreach (var wall in walls)
            {
                // A wall that fails here can be reported again by the circulation pass below,
                // because that pass applies its own threshold and side test.
                if (CheckAllDadoHeight(wall, reqHeight, out double? res))
                {
                    continue;
                }
                var description = schoolDesc + "的墙裙高度为" + res.Value.Mm2MRoundString(2) + "，低于规范规定的" + reqHeight.Mm2MRoundString(2);
                var component = IssueModelUtils.GetComponent(wall, description, null, null);
                issueDic.AddComponent(new IssueCaseInfo("0", mainDescription), component);
            }

            /// 2、针对教室走廊，墙裙不低于2100mm
            /// 获取所有需要检查的房间，只检查已经附着的墙，只检查房间内
            var targetRooms = new List<Space>();
            targetRooms.AddRange(DataFilterExtension4Space.GetSpaces(_data, SpaceCategory.PersonalCirculate, SpaceCategory.CivilCirculate));
            // Maps each space Id to the Ids of the walls attached to it; each wall is then looked
            // up by Id in the wall list fetched above.
            var roomToWalls = CheckUtils.GetSpaceToWallDic();
            reqHeight = 2100;
            foreach (var room in targetRooms)
            {
                var wallGuids = roomToWalls[room.Id];
                foreach (long wallId in wallGuids)
                {
                    var wall = walls.Find(o => o.Id == wallId);
                    if (CheckDadoHeightInRoom(wall, room, reqHeight, out double? res))
                    {
                        continue;
                    }
                    var description = schoolDesc + room.Name + "的墙裙高度为" + res.Value.Mm2MRoundString(2) + "，低于规范规定的" + reqHeight.Mm2MRoundString(2);
                    var component = IssueModelUtils.GetComponent(wall, description, null, null);
                    issueDic.AddComponent(new IssueCaseInfo("0", mainDescription), component);
                }
            }

            return new IssueModel(issueDic);
        }

        /// <summary>
        /// 检查墙的所有墙裙高度都大于要求高度
        /// </summary>
        /// <param name="targetWall">墙</param>
        /// <param name="limitHeight">阈值(mm)</param>
        /// <param name="minHeight">返回的一不合法的高度(mm)</param>
        private bool CheckAllDadoHeight(Wall targetWall, double limitHeight, out double? minHeight)
        {
            // Keeps the smallest absolute height below limitHeight. For example, heights 1300,
            // -1000 and 1600 with a limit of 1400: 1300 is kept first, then replaced by 1000, and
            // 1600 is skipped. The method returns false with 1000.
            minHeight = null;
            /// 取得墙裙高度
            if (!GetDadoHeight(targetWall, out List<double> dadoHeights))
            {
                return true;
            }
            foreach (double dadoHeight in dadoHeights)
            {
                // The sign is dropped here, so heights on either side of the wall are all
                // compared.
                var tmp = Math.Abs(dadoHeight);
                if (tmp >= limitHeight)
                {
                    continue;
                }

                if (minHeight != null && tmp >= minHeight)
                {
                    continue;
                }
                minHeight = tmp;
            }

            return minHeight == null;
        }

        /// <summary>
        /// 检查墙的被指定房间所围合一侧的所有墙裙高度都大于要求高度
        /// </summary>
        /// <param name="targetWall">墙</param>
        /// <param name="targetRoom">墙所附着的房间</param>
        /// <param name="limitHeight">阈值(mm)</param>
        /// <param name="minHeight">返回的一不合法的高度(mm)</param>
        private bool CheckDadoHeightInRoom(Wall targetWall, Space targetRoom, double limitHeight, out double? minHeight)
        {
            minHeight = null;
            /// 取得墙裙高度
            if (!GetDadoHeight(targetWall, out List<double> dadoHeights))
            {
                return true;
            }

            /// 如果只有一个高等于相关于墙高度的墙裙
            if (dadoHeights.Count == 1 && Math.Abs(dadoHeights[0]) == targetWall.Height && dadoHeights[0] < limitHeight)
            {
                minHeight = dadoHeights[0];
            }
            else if (Math.Abs(dadoHeights[0]) < targetWall.Height)
            {
                /// 取得墙几何中心线
                var wallLocation = targetWall.StrLocation.ToSegment3d();
                if (wallLocation is null)
                {
                    return true;
                }

                var sectionVec = new Vector3d(wallLocation.StartPoint, wallLocation.EndPoint);
                sectionVec.Normalize();
                // Crossing Z with the wall direction gives the horizontal normal to the left of
                // start-to-end. The probe is cast along it from the wall midpoint, for 1.5 times
                // the wall thickness.
                var planeNormal = Vector3d.BasisZ.Crossed(sectionVec);
                var origin = wallLocation.StartPoint.Mid(wallLocation.EndPoint);
                var end = origin.Translated(planeNormal * targetWall.Thickness * 1.5);
                // A zero thickness gives a zero-length probe, and the wall then passes.
                if (origin.IsAlmostEqualTo(end))
                {
                    return true;
                }
                var tmpSeg = new Segment3d(origin, end);
                /// 取得房间边界
                if (!IDBGeometryUtils.GetSpaceBoundarySegment3ds(targetRoom, out List<Segment3d> roomBoundaryList))
                {
                    return true;
                }

                /// 判断指定的房间是否在这一侧
                bool one = false;
                foreach (var tmp in roomBoundaryList)
                {
                    // The room is treated as lying on the probe's side when the probe crosses any
                    // of its boundary segments in plan.
                    if (CurveUtils.GetInsertPoints(tmpSeg.To2d(), tmp.To2d(), out var pts))
                    {
                        one = true;
                        break;
                    }
                }

                /// 取得最小值
                var posMin = dadoHeights.Where(o => o > 0).DefaultIfEmpty(0).Min();
                var negMin = Math.Abs(dadoHeights.Where(o => o < 0).DefaultIfEmpty(0).Max());

                if (one && posMin < limitHeight)
                {
                    minHeight = posMin;
                }
                else if (!one && negMin < limitHeight)
                {
                    minHeight = negMin;
                }
            }

            return minHeight == null;
        }

        private bool GetDadoHeight(Wall wall, out List<double> dadoHeights)
        {
            dadoHeights = new List<double>();
            if (wall.DadoHeights == null)
            {
                return false;
            }
            dadoHeights = wall.DadoHeights.ParseDoubleListString().ToList();
            // Returns false for a null string or for one that parses to no values; both callers
            // treat that as a pass.
            return dadoHeights.Any();
        }
    }
}
