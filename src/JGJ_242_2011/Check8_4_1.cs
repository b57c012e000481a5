/*
 * For residential buildings, requires each residential suite to contain at least one load
 * distribution box, and each box's bottom to sit at least 1.6 above the floor. Boxes are assigned
 * to suites by geometry through IsInSpace but measured within the room found by their RoomId, with
 * horizontal elements as candidate floors. A suite without a box yields one failure. Each measured
 * box yields a pass or fail component carrying a height dimension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.JGJ_242_2011
{
    [ClauseIndex(Number = "JGJ 242-2011-8.4.1")]
    public class Check8_4_1 : ClauseInspector
    {
        public override Object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!BuildingInfoUtils.IsResidence(BuildingInfoUtils.GetDefaultBuildingInfo(_data)))
            {
                return null;
            }
            List<Space> Suites = _data.GetSpaces(SpaceCategory.ResidentialSuite);
            if (!Suites.Any())
            {
                return null;
            }

            List<Space> Rooms = _data.GetRooms();
            List<ElectricDistributionBoard> Boards = _data.Get<ElectricDistributionBoard>().FindAll(o => o.ElectricDistributionBoardType == ElectricDistributionBoardType.LoadDistributionBox);

            List<GraphicElement> horizontalObjs = CheckUtils.GetAllHorizontalObjs();

            double lowerlimit = 1.6;

            IssueDic dic = new IssueDic();

            // The box type's description text is reused in both rule texts and in the missing-box
            // message, so all three name the same type.
            string loadDistributionBoxString = ElectricDistributionBoardType.LoadDistributionBox.ToDescription();

            Description qualilyQualification = new Description("每套住宅应设置不少于一个" + loadDistributionBoxString);
            Description distanceQualification = new Description("箱底距地高度不应低于" + UnitUtils.ToMString(lowerlimit));
            foreach (Space suite in Suites)
            {
                // Membership is decided by geometry rather than RoomId, so a box whose room lookup
                // fails still counts as present in the suite.
                List<ElectricDistributionBoard> targetBoards = Boards.FindAll(o => SpaceUtils.IsInSpace(o, suite));
                if (!targetBoards.Any())
                {
                    Description description = new Description(suite.Name + "内未设置至少一个" + loadDistributionBoxString);
                    Component material = IssueModelUtils.GetComponent(suite, description);
                    dic.AddComponent(new IssueCaseInfo("2", qualilyQualification,
                        LegendId.NA, ViewType.BIM), material);
                }

                foreach (ElectricDistributionBoard edb in targetBoards)
                {
                    Space room = Rooms.Find(o => o.Id == edb.RoomId);
                    // A box whose RoomId matches no room therefore gets no height result at all.
                    if (room != null)
                    {
                        Segment3d minseg;
                        GraphicElement minobj;
                        // Because IsNotLess is used, a height of exactly 1.6 passes; the text
                        // shows the measured segment's length rounded, not the compared value.
                        bool isValid = DoubleExtend.IsNotLess(
                            CheckUtils.GetDistanceofElementToGround(edb, room, horizontalObjs,
                                out minseg, out minobj, false), lowerlimit);
                        string distanceString = UnitUtils.Mm2MRoundString(minseg.GetLength());
                        IssueSegment dimension =
                            IssueModelUtils.GetIssueSegment(minseg, "配电箱的底部距地面高度 = " + distanceString);

                        IssueAnnotation annotation = new IssueAnnotation();
                        annotation.AddIssueSegment(dimension);

                        Description distanceString2 =
                            new Description("配电箱的箱底距地面高度为" + distanceString + "，");
                        // The failing wording says "less than" because IsNotLess fails only below
                        // the limit.
                        distanceString2.Append(isValid ? "满足" : "小于");
                        distanceString2.Append("规范规定的" + UnitUtils.ToMString(lowerlimit));

                        Component material = IssueModelUtils.GetComponent(
                            isValid ? ComponentResult.Pass : ComponentResult.NonPass, edb, distanceString2,
                            new List<GraphicElement>() { minobj }, annotation);
                        dic.AddComponent(new IssueCaseInfo("2", distanceQualification,
                            LegendId.DistributionBox, ViewType.BIM), material);
                    }
                }
            }

            return new IssueModel(dic);
        }
    }
}
