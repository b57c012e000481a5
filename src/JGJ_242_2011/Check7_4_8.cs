/*
 * For residential buildings, checks each shaft space for an electrical lighting fixture and a
 * single-phase three-hole socket, then checks each such socket's bottom height above the floor
 * against a 0.5 to 1.0 range. Missing items for a shaft are joined into one description and
 * reported as one component. Each socket found yields its own pass or fail component, with a
 * height dimension and the horizontal element the height was measured to. Buildings that are not
 * residential, or that have no shafts, return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.JGJ_242_2011
{
    [ClauseIndex(Number = "JGJ 242-2011-7.4.8")]
    public class Check7_4_8 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }
            List<Space> SPACEs = _data.GetSpaces(SpaceCategory.Shaft);
            if (!SPACEs.Any())
            {
                return null;
            }
            List<Lighting> lightings = _data.Get<Lighting>().FindAll(o => o.LightingType == LightingType.Electrical);
            List<Socket> sockets = _data.Get<Socket>().FindAll(o => o.ProngType == ProngType.SingleAndAround);
            // Horizontal elements are the candidate surfaces that the socket height is measured
            // down to.
            List<GraphicElement> horizontalObjs = CheckUtils.GetAllHorizontalObjs();
            Dictionary<long, List<List<Segment3d>>> objId2GeoSegs;
            CheckUtils.GetObjsSurfaceVertices3ds(horizontalObjs, Vector3d.BasisZ, out objId2GeoSegs);
            // Both bounds are compared with the value returned by GetDistanceofElementToGround
            // through IsBetween.
            double upperlimit = 1;
            double lowerlimit = 0.5;
            IssueDic dic = new IssueDic();
            Description qualilyQualification = new Description("竖井内应设电气照明及至少一个单相三孔电源插座");
            Description distanceQualification = new Description("电源插座底边距地面宜为0．5m～1．0m");
            foreach (Space targetSpace in SPACEs)
            {
                Description description = new Description("竖井内未设置", true);
                // Presence is matched by a RoomId equal to the shaft's Id, not by geometry.
                if (!lightings.Any(o => o.RoomId == targetSpace.Id))
                {
                    description.Append("电气照明");
                }

                List<Socket> targetSockets = sockets.FindAll(o => o.RoomId == targetSpace.Id);
                if (!targetSockets.Any())
                {
                    // IsValid shows here whether the lighting item was already appended, so the
                    // And separator appears only between two missing items.
                    description.Append("至少一个单相三孔电源插座", description.IsValid() ? Separator.And : Separator.None);
                }

                // If nothing was appended the shaft gets no presence issue, only the height
                // results below.
                if (description.IsValid())
                {
                    Component material = IssueModelUtils.GetComponent(targetSpace, description);
                    dic.AddComponent(new IssueCaseInfo("2", qualilyQualification,
                        LegendId.NA, ViewType.BIM), material);
                }

                if (targetSockets.Any())
                {
                    foreach (Socket socket in targetSockets)
                    {
                        Segment3d minseg;
                        GraphicElement minobj;
                        // The out parameters return the measured segment and the element it ends
                        // on; they feed the dimension and the component's related elements.
                        bool isValid = DoubleExtend.IsBetween(
                            CheckUtils.GetDistanceofElementToGround(socket, targetSpace, horizontalObjs,
                                out minseg, out minobj, false),
                            lowerlimit, upperlimit);
                        string distanceString = UnitUtils.Mm2MRoundString(minseg.GetLength());
                        IssueSegment dimension =
                            IssueModelUtils.GetIssueSegment(minseg, "电源插座的底边距地面高度 = "+ distanceString);

                        IssueAnnotation annotation = new IssueAnnotation();
                        annotation.AddIssueSegment(dimension);

                        Description distanceString2 =
                            new Description("电源插座的底边距地面高度为" + distanceString + "，");
                        distanceString2.Append(isValid ? "满足" : "不满足");
                        distanceString2.Append("规范的" + UnitUtils.ToMString(lowerlimit) + "~" +
                                               UnitUtils.ToMString(upperlimit) + "的规定");

                        // Passing sockets are recorded as well, so the result lists every socket
                        // in a shaft, not only the failures.
                        Component material = IssueModelUtils.GetComponent(
                            isValid ? ComponentResult.Pass : ComponentResult.NonPass, socket, distanceString2,
                            new List<GraphicElement>() { minobj }, annotation);
                        dic.AddComponent(new IssueCaseInfo("2", distanceQualification,
                            LegendId.sjj, ViewType.BIM), material);
                    }
                }
            }
            return new IssueModel(dic);
        }
    }
}
