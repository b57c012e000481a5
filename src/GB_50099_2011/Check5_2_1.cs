/*
 * Flags undersized single desks in classrooms for primary and middle school projects. For each
 * desk whose room is a classroom zone, it takes the vertices at the top of the desk's bounding box
 * and projects them to 2D. It fits an oriented minimum box to them, rounds both sides to three
 * decimals in metres, and compares them with the limits for the school level.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50099_2011
{
    /// <summary>
    /// 中小学建筑装饰室内物理环境有关检查
    /// 普通教室内单人课桌的平面尺寸为：
    /// 小学：0.60m × 0.40m；
    /// 初中、高中： 0.65m × 0.45m。
    /// 公办幼儿园内桌子的平面尺寸为0.90m × 0.55m。
    /// </summary>
    [ClauseIndex(Number = "GB 50099-2011-5.2.1")]
    public class Check5_2_1 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            // Other projects get null rather than an empty IssueModel.
            if (!SchoolUtils.IsPrimaryOrMiddleSchool())
            {
                return null;
            }

            var allDesks = _data.Get<SchoolDesk>();
            var classrooms = _data.GetSpaces(SpaceCategory.ClassroomZone);
            // Primary schools get the 0.60 × 0.40 limit, the other schools 0.65 × 0.45.
            bool isPrimarySchool = SchoolUtils.IsPrimarySchool();
            double lengthLimit = isPrimarySchool ? 0.6 : 0.65;
            double widthLimit = isPrimarySchool ? 0.4 : 0.45;
            string limitText = isPrimarySchool ? "0.60m × 0.40m" : "0.65m × 0.45m";
            Description descDeskSize = new Description("普通教室内单人课桌的平面尺寸不满足" + limitText);
            foreach (var desk in allDesks)
            {
                // Only SchoolDeskType.SchoolDesk items count, and only if RoomId matches a
                // classroom zone's Id.
                if (desk.SchoolDeskType == SchoolDeskType.SchoolDesk && classrooms.Any(x=>x.Id == desk.RoomId))
                {
                    double zMax;
                    {
                        var geo = new IDBGeometry(desk);
                        var box = geo.GetBoundingBox();
                        zMax = box.Max.Z;
                    }
                    // Vertices within 0.000001 of the box's top Z form the desk top.
                    var topVertics = new IDBGeometry(desk).Vertices.FindAll(v => Math.Abs(v.Z - zMax) < 0.000001);
                    var topVerticsInPlane = topVertics.Select(v => Point3dUtils.To2d(v)).ToList();
                    // The oriented box measures a rotated desk's real sides, not its axis-aligned
                    // extents.
                    MinBoundingBox2d omb = IDBGeometryUtils.ComputeOMBB(topVerticsInPlane);
                    double length = omb.Length();
                    double width = omb.Width();

                    // Rounding happens before the comparison, so a value of 0.5995 becomes 0.600
                    // and passes the 0.6 limit.
                    double length_M = UnitUtils.Mm2MRound(length, 3, MidpointRounding.AwayFromZero);
                    double width_M = UnitUtils.Mm2MRound(width, 3, MidpointRounding.AwayFromZero);
                    if (length_M < lengthLimit || width_M < widthLimit)
                    {
                        var descResult = new Description(String.Format("普通教室内单人课桌的平面尺寸为{0}m x {1}m，不满足{2}规范要求", length_M, width_M, limitText));
                        var desc = IssueModelUtils.GetComponent(desk, descResult);
                        // All failing desks share case "0" and its general description; each
                        // desk's measured size is carried in descResult.
                        issueDic.AddComponent(new IssueCaseInfo("0", descDeskSize), desc);
                    }
                }
            }
            return new IssueModel(issueDic);
        }
    }
}
