/*
 * Checks washroom spaces (Sanitation) for their outer windows and reports Satisfy or NotSatisfy
 * components under case ids 7, 3 and 4. The building height picks the path. Above 100, washrooms
 * are split at an area of 5. Otherwise toilets are split at 9, then at 16 with a test on
 * constraint rectangles touching other washrooms, and again at 16 in a last pass. Window tests
 * compare window centre lines with the sub-space walls and with the StandardRectConstraint
 * rectangles that overlap the sub-space. All passes write into one IssueDic, which is returned as
 * the IssueModel.
 */
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;
using Point2D = FENBEVO.IDBModel.DataDefinition.Point2d;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-6.2.7")]
    public class Check6_2_7 : ClauseInspector
    {
        /// <summary>
        /// The result never depends on _rule; every limit used is written in this method.
        /// </summary>
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            IssueDic issueDic = new IssueDic();
            BuildingInformation buildingInfo = BuildingInfoUtils.GetDefaultBuildingInfo(_data);
            double? buildingHeight = BuildingInfoUtils.GetBuildingHeight(buildingInfo);
            List<Sanitation> sanitations = _data.Get<Sanitation>();
            List<StandardRectConstraint> sanitationConstraints = _data.Get<StandardRectConstraint>();
            // 3 serves twice: squared, it is the area limit 9, and multiplied by 1000 it is the
            // length limit, which gives 2999 after the 1 of tolerance. 4 squared gives the area
            // limit 16.
            double sanitationMaxLength = 3;
            double sanitationMaxLengthNew = 4;

            // Above 100, only the two area-5 passes run; otherwise, the four passes in the else
            // branch run.
            if (buildingHeight.IsGreater(100))
            {
                // Each washroom's area comes from the X and Y of the boundary points of all its
                // sub-spaces, passed to UnitUtils.AreaUnitConvert with AreaUnit.SM and the
                // building's area unit. This pass takes every washroom under 5, with no category
                // test.
                sanitations.FindAll(x =>
                {
                    var area = UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(x) select (from p3d in subComponent.Boundary.ToPointList() select new Point2D() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit);
                    double areaThreshold = 5;
                    return area < areaThreshold;
                }
                                  ).ForEach(sanitation =>
                                  {
                                      #region 外窗设置

                                      var sanitationDesc1 = new Description($"面积小于5m²的卫生间可设置外窗", false);
                                      var windows = sanitation.Ways;
                                      // A washroom with no windows at all is recorded as
                                      // satisfying under case 7.
                                      if (windows == null || windows.Count == 0)
                                      {
                                          var comp = IssueModelUtils.GetComponent(ComponentResult.Satisfy, sanitation, sanitationDesc1);
                                          issueDic.AddComponent(new IssueCaseInfo("7"), comp);
                                      }
                                      var outSideWindows = sanitation.GetOtWays();

                                      // Only a washroom with both outer windows and windows is
                                      // marked not satisfying. This is the one component in this
                                      // pass whose case info carries sanitationDesc1.
                                      if (outSideWindows != null && outSideWindows.Count > 0 && windows != null && windows.Count > 0)
                                      {
                                          // Each named window is listed as name(area), joined by
                                          // 、. Unnamed windows are left out, and 等 is appended
                                          // only when the list is not empty.
                                          var outSideWindowNames = string.Join("、", from o in outSideWindows where !string.IsNullOrEmpty(o.Name) select o.Name + "(" + UnitUtils.ToAreaString(o.Area) + ")");
                                          var allWindowNames = string.Join("、", from o in windows where !string.IsNullOrEmpty(o.Name) select o.Name + "(" + UnitUtils.ToAreaString(o.Area) + ")");

                                          var sanitationDesc2 = new Description($"面积小于5m²的卫生间应设置自然通风道。本工程{sanitation.Name}设置有外墙窗户{(outSideWindowNames.Length > 0 ? (outSideWindowNames + "等") : "")}", false);
                                          var comp = IssueModelUtils.GetComponent(ComponentResult.NotSatisfy, sanitation, sanitationDesc2);
                                          issueDic.AddComponent(new IssueCaseInfo("7", sanitationDesc1), comp);
                                      }
                                      else
                                      {
                                          var comp = IssueModelUtils.GetComponent(ComponentResult.Satisfy, sanitation, sanitationDesc1);
                                          issueDic.AddComponent(new IssueCaseInfo("7"), comp);
                                      }
                                      #endregion
                                  });

                // Unlike the pass above, this one also requires the toilet category, so a
                // non-toilet washroom of 5 or more is not checked.
                sanitations.FindAll(x =>
                {
                    var area = UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(x) select (from p3d in subComponent.Boundary.ToPointList() select new Point2D() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit);
                    double areaThreshold = 5;
                    return area >= areaThreshold && x.Is(SpaceCategory.toilet);
                }
                                  ).ForEach(sanitation =>
                                  {
                                      #region 外窗设置
                                      var sanitationDesc3 = new Description($"面积大于5m²的卫生间可设置外窗", false);
                                      var subComps = _data.GetSubByLogical<SubSpace>(sanitation);
                                      // A null sub-space list skips the washroom without any
                                      // component.
                                      if (subComps != null)
                                      {
                                          List<IDataProvider> idataProviders = sanitation.GetIrrelevantDataProvider();
                                          Space neighborRoom = null;
                                          foreach (var subComp in subComps)
                                          {
                                              // Only sub-spaces that overlap at least one
                                              // constraint rectangle are tested.
                                              // constraints.First() below is always the first of
                                              // these.
                                              List<StandardRectConstraint> constraints = sanitationConstraints.FindAll(o => subComp.Boundary.ToRegion().Intersects(o.LeftBottom, o.RightTop));
                                              if (!constraints.Any())
                                              {
                                                  continue;
                                              }
                                              var subWindows = sanitation.GetSubWay(subComp);

                                              var subLength = subComp.HorizontalLength;
                                              var subWidth = subComp.VerticalLength;

                                              // Type o gets 1800 by 900 and any other type gets
                                              // 1500 by 900. These are compared with
                                              // HorizontalLength and VerticalLength.
                                              var subLengthLimit = 0;
                                              var subWidthLimit = 0;

                                              if (sanitation.KitchenAndToiletType == KitchenAndToiletType.o)
                                              {
                                                  subLengthLimit = 1800;
                                                  subWidthLimit = 900;
                                              }
                                              else
                                              {
                                                  subLengthLimit = 1500;
                                                  subWidthLimit = 900;
                                              }

                                              // Flags are set per sub-space and stay false once
                                              // any window fails, so a single report per sub-space
                                              // covers all its windows.
                                              bool islengthSatisfied = true;
                                              bool iswidthSatisfied = true;

                                              // A sub-space under both limits less 1 is reported
                                              // at once. For type o, 1700 by 800 is reported,
                                              // while a length of 1800 is not below 1799 and goes
                                              // on to the window tests.
                                              if (subLength < subLengthLimit - 1 && subWidth < subWidthLimit - 1)
                                              {
                                                  var subWindowSize = UnitUtils.ToAreaString(subWindows.Sum(x => x.Area));

                                                  var sanitationDesc = new Description($"本工程{sanitation.Name}设置有外墙窗户{(subWindowSize.Length > 0 ? (subWindowSize + "等") : "")}", false);
                                                  var comp = IssueModelUtils.GetComponent(ComponentResult.NotSatisfy, sanitation, sanitationDesc);
                                                  issueDic.AddComponent(new IssueCaseInfo("3", sanitationDesc3), comp);


                                              }
                                              else
                                              {
                                                  foreach (var subWindow in subWindows)
                                                  {
                                                      var centerAxis = subWindow.Boundary.CenterLine;
                                                      var pPoints = centerAxis.ToPointList();
                                                      // The first two centre-line points give the window
                                                      // direction. A zero X difference means it runs along
                                                      // Y, a zero Y difference means it runs along X, and
                                                      // anything else is treated as diagonal.
                                                      var p1 = pPoints[0];
                                                      var p2 = pPoints[1];
                                                      var dir = new Point2d(p1.X - p2.X, p1.Y - p2.Y);
                                                      // Window tests run only for type o. For other types
                                                      // both flags stay true, so a sub-space that passed
                                                      // the size test is never reported.
                                                      if (sanitation.KitchenAndToiletType == KitchenAndToiletType.o)
                                                      {
                                                          if (dir.X == 0)
                                                          {
                                                              double gap = 100;
                                                              // Length fails when the sub-space is longer than the
                                                              // first constraint's Length by more than 1, or when
                                                              // the window lies within 100 of the left or right
                                                              // wall's first centre-line point in X.
                                                              if (subLength - 1 > constraints.First().Length || Math.Abs(p1.X - subComp.Boundary.GetLeftWall().Boundary.CenterLine.ToPointList()[0].X) < gap || Math.Abs(subComp.Boundary.GetRightWall().Boundary.CenterLine.ToPointList()[0].X - p1.X) < gap)
                                                              {
                                                                  islengthSatisfied = false;
                                                              }
                                                              // A window spanning less than 900 along Y also
                                                              // fails on length.
                                                              if (Math.Abs(p1.Y - p2.Y) < 900)
                                                              {
                                                                  islengthSatisfied = false;
                                                              }
                                                          }
                                                          else if (dir.Y == 0)
                                                          {
                                                              // The along-X case mirrors the one above on the
                                                              // other axis: width is tested against the first
                                                              // constraint's Width and the up and down walls in Y,
                                                              // and an X span under 1350 also fails width.
                                                              double gap = 100;
                                                              if (subWidth - 1 > constraints.First().Width || Math.Abs(p1.Y - subComp.Boundary.GetUpWall().Boundary.CenterLine.ToPointList()[0].Y) < gap || Math.Abs(subComp.Boundary.GetDownWall().Boundary.CenterLine.ToPointList()[0].Y - p1.Y) < gap)
                                                              {
                                                                  iswidthSatisfied = false;
                                                              }
                                                              if (Math.Abs(p1.X - p2.X) < 1350)
                                                              {
                                                                  iswidthSatisfied = false;
                                                              }
                                                          }
                                                          else
                                                          {
                                                              // A diagonal window is tested on both axes, each
                                                              // against its own pair of walls.
                                                              double gap = 100;
                                                              if (subLength - 1 > constraints.First().Length || Math.Abs(p1.X - subComp.Boundary.GetLeftWall().Boundary.CenterLine.ToPointList()[0].X) < gap || Math.Abs(subComp.Boundary.GetRightWall().Boundary.CenterLine.ToPointList()[0].X - p1.X) < gap)
                                                              {
                                                                  islengthSatisfied = false;
                                                              }
                                                              if (subWidth - 1 > constraints.First().Width || Math.Abs(p1.Y - subComp.Boundary.GetUpWall().Boundary.CenterLine.ToPointList()[0].Y) < gap || Math.Abs(subComp.Boundary.GetDownWall().Boundary.CenterLine.ToPointList()[0].Y - p1.Y) < gap)
                                                              {
                                                                  iswidthSatisfied = false;
                                                              }
                                                          }
                                                      }

                                                  }
                                                  // Either failed flag gives one NotSatisfy component
                                                  // carrying the total area of the sub-space's
                                                  // windows.
                                                  if (!islengthSatisfied || !iswidthSatisfied)
                                                  {
                                                      var subWindowSize = UnitUtils.ToAreaString(subWindows.Sum(x => x.Area));

                                                      var sanitationDesc = new Description($"本工程{sanitation.Name}设置有外墙窗户{(subWindowSize.Length > 0 ? (subWindowSize + "等") : "")}", false);
                                                      var comp = IssueModelUtils.GetComponent(ComponentResult.NotSatisfy, sanitation, sanitationDesc);
                                                      issueDic.AddComponent(new IssueCaseInfo("3", sanitationDesc3), comp);
                                                  }
                                              }
                                          }
                                      }
                                      #endregion
                                  });
            }
            else
            {
                // Below 100, toilets under 9 (3 by 3) are checked here, under case 3.
                sanitations.FindAll(x =>
                {
                    var area = UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(x) select (from p3d in subComponent.Boundary.ToPointList() select new Point2D() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit);
                    double areaThreshold = sanitationMaxLength * sanitationMaxLength;
                    return area < areaThreshold && x.Is(SpaceCategory.toilet);
                }
                                  ).ForEach(sanitation =>
                                  {
                                      #region 外窗设置
                                      var sanitationDesc1 = new Description($"小于3m*3m的卫生间可设置外窗", false);
                                      var subComps = _data.GetSubByLogical<SubSpace>(sanitation);
                                      List<IDataProvider> idataProviders = sanitation.GetIrrelevantDataProvider();
                                      // neighborRoom is kept across sub-spaces, so a match found
                                      // for one sub-space stays in use for later ones until
                                      // another match replaces it.
                                      Space neighborRoom = null;
                                      foreach (var subComp in subComps)
                                      {
                                          List<StandardRectConstraint> constraints = sanitationConstraints.FindAll(o => subComp.Boundary.ToRegion().Intersects(o.LeftBottom, o.RightTop));
                                          var center = subComp.Boundary.GetCenterPoint();
                                          // Nearby spaces around the sub-space centre are kept
                                          // when they are kitchens or staircases by category,
                                          // toilets by SpaceType, or balconies. The first one kept
                                          // becomes neighborRoom.
                                          var neighborDatas = _data.GetNearSpace(center.X, center.Y, 1.8).Where(x => x.Is(SpaceCategory.KITCHEN | SpaceCategory.Staircase) || x.SpaceType == SpaceType.Toilet || x.IsBalcony()).ToList();

                                          if (neighborDatas.Any())
                                          {
                                              neighborRoom = neighborDatas[0];
                                              idataProviders.InsertRange(0, _data.GetSubByLogical<SubSpace>(neighborDatas[0]));
                                          }
                                          // The neighbour lookup runs before this skip, so a
                                          // sub-space with no constraint can still set
                                          // neighborRoom.
                                          if (!constraints.Any())
                                          {
                                              continue;
                                          }
                                          var subWindows = sanitation.GetSubWay(subComp);

                                          var subLength = subComp.HorizontalLength;
                                          var subWidth = subComp.VerticalLength;
                                          // When both sides are under 2999, the sub-space is
                                          // reported at once: 2500 by 2800 is reported, while a
                                          // length of 3000 goes on to the window tests.
                                          if (subLength < sanitationMaxLength * 1000 - 1 && subWidth < sanitationMaxLength * 1000 - 1)
                                          {
                                              var subWindowSize = UnitUtils.ToAreaString(subWindows.Sum(x => x.Area));

                                              var sanitationDesc = new Description($"本工程{sanitation.Name}设置有外墙窗户{(subWindowSize.Length > 0 ? (subWindowSize + "等") : "")}", false);
                                              var comp = IssueModelUtils.GetComponent(ComponentResult.NotSatisfy, sanitation, sanitationDesc);
                                              issueDic.AddComponent(new IssueCaseInfo("3", sanitationDesc1), comp);


                                          }
                                          else
                                          {
                                              foreach (var subWindow in subWindows)
                                              {
                                                  var centerAxis = subWindow.Boundary.CenterLine;
                                                  var pPoints = centerAxis.ToPointList();
                                                  var p1 = pPoints[0];
                                                  var p2 = pPoints[1];
                                                  var dir = new Point2d(p1.X - p2.X, p1.Y - p2.Y);
                                                  // These flags are fresh for each window, and a
                                                  // window is reported only when both end up true.
                                                  bool lengthOver = false, widthOver = false;
                                                  if (dir.X == 0)
                                                  {
                                                      double gap = 100;
                                                      // widthOver is set when three constraints line up
                                                      // with the window's first point. One has its first
                                                      // boundary point within 100 of 900 above it in Y,
                                                      // one within 100 of 1800 below it, and one within
                                                      // 100 of it in X.
                                                      if (
                                                          constraints.Any(x => Math.Abs(p1.Y + 900 - x.Boundary[0].Y) < gap) &&
                                                          constraints.Any(x => Math.Abs(p1.Y - 1800 - x.Boundary[0].Y) < gap) &&
                                                          constraints.Any(x => Math.Abs(p1.X - x.Boundary[0].X) < gap)
                                                          )
                                                      {
                                                          widthOver = true;
                                                      }
                                                      // The wall test runs only when widthOver is false,
                                                      // so in this branch a report can only come from the
                                                      // span test below.
                                                      if (!widthOver)
                                                      {
                                                          if (subLength - 1 > constraints.First().Length || Math.Abs(p1.X - subComp.Boundary.GetLeftWall().Boundary.CenterLine.ToPointList()[0].X) < gap || Math.Abs(subComp.Boundary.GetRightWall().Boundary.CenterLine.ToPointList()[0].X - p1.X) < gap)
                                                          {
                                                              lengthOver = true;
                                                          }

                                                      }

                                                      if (Math.Abs(p1.Y - p2.Y) < 900)
                                                      {
                                                          // A span under 900 still passes when a neighbour
                                                          // exists and the span plus the neighbour's boundary
                                                          // area reaches 1600. For example, a span of 600
                                                          // needs a neighbour area of at least 1000.
                                                          if (neighborRoom != null && Math.Abs(p1.Y - p2.Y) + neighborRoom.Boundary.Area() >= 1600)
                                                          {

                                                          }
                                                          else
                                                          {
                                                              lengthOver = true;
                                                          }
                                                      }
                                                  }
                                                  else if (dir.Y == 0)
                                                  {
                                                      double gap = 100;
                                                      // The along-X case uses the same three-constraint
                                                      // test with the axes swapped.
                                                      if (
                                                          constraints.Any(x => Math.Abs(p1.X + 900 - x.Boundary[0].X) < gap) &&
                                                          constraints.Any(x => Math.Abs(p1.X - 1800 - x.Boundary[0].X) < gap) &&
                                                          constraints.Any(x => Math.Abs(p1.Y - x.Boundary[0].Y) < gap)
                                                          )
                                                      {
                                                          widthOver = true;
                                                      }

                                                      if (subWidth - 1 > constraints.First().Width || Math.Abs(p1.Y - subComp.Boundary.GetUpWall().Boundary.CenterLine.ToPointList()[0].Y) < gap || Math.Abs(subComp.Boundary.GetDownWall().Boundary.CenterLine.ToPointList()[0].Y - p1.Y) < gap)
                                                      {
                                                          lengthOver = true;
                                                      }
                                                      if (Math.Abs(p1.X - p2.X) < 1350)
                                                      {
                                                          {
                                                              // Same rule as the along-Y case, with 1350 for the
                                                              // span and 2550 for the sum.
                                                              if (neighborRoom != null && Math.Abs(p1.X - p2.X) + neighborRoom.Boundary.Area() >= 2550)
                                                              {

                                                              }
                                                              else
                                                              {
                                                                  lengthOver = true;
                                                              }
                                                          }
                                                      }
                                                  }
                                                  else
                                                  {
                                                      // widthOver stays false in this branch, so a
                                                      // diagonal window never produces a report here.
                                                      double gap = 100;
                                                      if (subLength - 1 > constraints.First().Length || Math.Abs(p1.X - subComp.Boundary.GetLeftWall().Boundary.CenterLine.ToPointList()[0].X) < gap || Math.Abs(subComp.Boundary.GetRightWall().Boundary.CenterLine.ToPointList()[0].X - p1.X) < gap)
                                                      {
                                                          lengthOver = true;
                                                      }
                                                      if (subWidth - 1 > constraints.First().Width || Math.Abs(p1.Y - subComp.Boundary.GetUpWall().Boundary.CenterLine.ToPointList()[0].Y) < gap || Math.Abs(subComp.Boundary.GetDownWall().Boundary.CenterLine.ToPointList()[0].Y - p1.Y) < gap)
                                                      {
                                                          lengthOver = true;
                                                      }
                                                  }
                                                  // Reports are made per window, so one washroom can
                                                  // receive several components under case 3.
                                                  if (lengthOver && widthOver)
                                                  {
                                                      var subWindowSize = UnitUtils.ToAreaString(subWindows.Sum(x => x.Area));

                                                      var sanitationDesc = new Description($"本工程{sanitation.Name}设置有外墙窗户{(subWindowSize.Length > 0 ? (subWindowSize + "等") : "")}", false);
                                                      var comp = IssueModelUtils.GetComponent(ComponentResult.NotSatisfy, sanitation, sanitationDesc);
                                                      issueDic.AddComponent(new IssueCaseInfo("3", sanitationDesc1), comp);
                                                  }
                                              }
                                          }
                                      }
                                      #endregion
                                  });

                // Toilets under 16 are checked here only when isTag is false. A toilet under 9 has
                // already gone through the pass above, so it can be reported in both.
                sanitations.FindAll(x =>
                {
                    var area = UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(x) select (from p3d in subComponent.Boundary.ToPointList() select new Point2D() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit);
                    double areaThreshold = sanitationMaxLengthNew * sanitationMaxLengthNew;
                    bool isSmall = area < areaThreshold;
                    // isTag does not look at this washroom's own shape. It is true when any
                    // constraint rectangle intersects the polygon of any washroom other than this
                    // one.
                    bool isTag = sanitationConstraints.Any(t => sanitations.FindAll(o => o.Id != x.Id).Any(o => o.Boundary.ToRegion().ToPolygon().Intersects(t.LeftBottom, t.RightTop)));
                    return isSmall && x.Is(SpaceCategory.toilet) && !isTag;
                }
                                  ).ForEach(sanitation =>
                                  {
                                      #region 外窗设置
                                      var desc = new Description($"面积小于16m²的卫生间可设置外窗", false);
                                      var windows = sanitation.Ways;
                                      // Case 4 here mirrors the area-5 pass: no windows counts as
                                      // satisfying, and outer windows plus windows count as not
                                      // satisfying, with the case info carrying desc.
                                      if (windows == null || windows.Count == 0)
                                      {
                                          var comp = IssueModelUtils.GetComponent(ComponentResult.Satisfy, sanitation, desc);
                                          issueDic.AddComponent(new IssueCaseInfo("4"), comp);
                                      }
                                      var outSideWindows = sanitation.GetOtWays();

                                      if (outSideWindows != null && outSideWindows.Count > 0 && outSideWindows.Count > 0 && windows != null && windows.Count > 0)
                                      {
                                          var outSideWindowNames = string.Join("、", from o in outSideWindows where !string.IsNullOrEmpty(o.Name) select o.Name + "(" + UnitUtils.ToAreaString(o.Area) + ")");
                                          var allWindowNames = string.Join("、", from o in windows where !string.IsNullOrEmpty(o.Name) select o.Name);
                                          var desc2 = new Description($"本工程{sanitation.Name}设置有外墙窗户{(outSideWindowNames.Length > 0 ? (outSideWindowNames + "等") : "")}", false);
                                          var comp = IssueModelUtils.GetComponent(ComponentResult.NotSatisfy, sanitation, desc2);
                                          issueDic.AddComponent(new IssueCaseInfo("4", desc), comp);
                                      }
                                      else
                                      {
                                          var comp = IssueModelUtils.GetComponent(ComponentResult.Satisfy, sanitation, desc);
                                          issueDic.AddComponent(new IssueCaseInfo("4"), comp);
                                      }
                                      #endregion
                                  });


                // Toilets of 16 or more get the size and window tests with limits of 2000 by 1500,
                // reported under case 4.
                sanitations.FindAll(x =>
                {
                    var area = UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(x) select (from p3d in subComponent.Boundary.ToPointList() select new Point2D() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit);
                    double areaThreshold = sanitationMaxLengthNew * sanitationMaxLengthNew;

                    return area >= areaThreshold && x.Is(SpaceCategory.toilet);
                }
                                  ).ForEach(sanitation =>
                                  {
                                      #region 外窗设置
                                      var desc = new Description($"面积大于等于16m²的卫生间可设置外窗", false);
                                      var subComps = _data.GetSubByLogical<SubSpace>(sanitation);
                                      if (subComps != null)
                                      {
                                          List<IDataProvider> idataProviders = sanitation.GetIrrelevantDataProvider();
                                          Space neighborRoom = null;
                                          foreach (var subComp in subComps)
                                          {
                                              List<StandardRectConstraint> constraints = sanitationConstraints.FindAll(o => subComp.Boundary.ToRegion().Intersects(o.LeftBottom, o.RightTop));
                                              if (!constraints.Any())
                                              {
                                                  continue;
                                              }
                                              // Windows are fetched per sub-space, so sizes and
                                              // windows are judged together for each part of the
                                              // washroom.
                                              var subWindows = sanitation.GetSubWay(subComp);

                                              var subLength = subComp.HorizontalLength;
                                              var subWidth = subComp.VerticalLength;

                                              var subLengthLimit = 2000;
                                              var subWidthLimit = 1500;

                                              // As in the area-5 pass, the two flags belong to the
                                              // sub-space and accumulate over its windows.
                                              bool islengthSatisfied = true;
                                              bool iswidthSatisfied = true;

                                              // For example, 1900 by 1400 is below 1999 and 1499
                                              // and is reported at once, while 2000 by 1400 goes
                                              // on to the window tests.
                                              if (subLength < subLengthLimit - 1 && subWidth < subWidthLimit - 1)
                                              {
                                                  var subWindowSize = UnitUtils.ToAreaString(subWindows.Sum(x => x.Area));

                                                  var sanitationDesc = new Description($"本工程{sanitation.Name}设置有外墙窗户{(subWindowSize.Length > 0 ? (subWindowSize + "等") : "")}", false);
                                                  var comp = IssueModelUtils.GetComponent(ComponentResult.NotSatisfy, sanitation, sanitationDesc);
                                                  issueDic.AddComponent(new IssueCaseInfo("4", desc), comp);


                                              }
                                              else
                                              {
                                                  foreach (var subWidow in subWindows)
                                                  {
                                                      var centerAxis = subWidow.Boundary.CenterLine;
                                                      var pPoints = centerAxis.ToPointList();
                                                      var p1 = pPoints[0];
                                                      var p2 = pPoints[1];
                                                      var dir = new Point2d(p1.X - p2.X, p1.Y - p2.Y);

                                                      if (dir.X == 0)
                                                      {
                                                          double gap = 100;
                                                          // The same three-constraint test as in the area-9
                                                          // pass here marks width as failing. The length tests
                                                          // then run whenever width has already failed,
                                                          // including a failure from an earlier window of the
                                                          // sub-space.
                                                          if (
                                                              constraints.Any(x => Math.Abs(p1.Y + 900 - x.Boundary[0].Y) < gap) &&
                                                              constraints.Any(x => Math.Abs(p1.Y - 1800 - x.Boundary[0].Y) < gap) &&
                                                              constraints.Any(x => Math.Abs(p1.X - x.Boundary[0].X) < gap)
                                                              )
                                                          {
                                                              iswidthSatisfied = false;
                                                          }
                                                          if (!iswidthSatisfied)
                                                          {
                                                              if (subLength - 1 > constraints.First().Length || Math.Abs(p1.X - subComp.Boundary.GetLeftWall().Boundary.CenterLine.ToPointList()[0].X) < gap || Math.Abs(subComp.Boundary.GetRightWall().Boundary.CenterLine.ToPointList()[0].X - p1.X) < gap)
                                                              {
                                                                  islengthSatisfied = false;
                                                              }
                                                              if (p1.X - p2.X < 900)
                                                              {
                                                                  islengthSatisfied = false;
                                                              }
                                                          }

                                                      }
                                                      else if (dir.Y == 0)
                                                      {
                                                          // Along X, width fails on the three-constraint test
                                                          // or on an X span under 1350, and length fails on
                                                          // the width and up/down wall test.
                                                          double gap = 100;
                                                          if (
                                                              constraints.Any(x => Math.Abs(p1.X + 900 - x.Boundary[0].X) < gap) &&
                                                              constraints.Any(x => Math.Abs(p1.X - 1800 - x.Boundary[0].X) < gap) &&
                                                              constraints.Any(x => Math.Abs(p1.Y - x.Boundary[0].Y) < gap)
                                                              )
                                                          {
                                                              iswidthSatisfied = false;
                                                          }

                                                          if (subWidth - 1 > constraints.First().Width || Math.Abs(p1.Y - subComp.Boundary.GetUpWall().Boundary.CenterLine.ToPointList()[0].Y) < gap || Math.Abs(subComp.Boundary.GetDownWall().Boundary.CenterLine.ToPointList()[0].Y - p1.Y) < gap)
                                                          {
                                                              islengthSatisfied = false;
                                                          }
                                                          if (Math.Abs(p1.X - p2.X) < 1350)
                                                          {
                                                              iswidthSatisfied = false;
                                                          }
                                                      }
                                                      else
                                                      {
                                                          // A diagonal window is checked against all four
                                                          // walls: length against the left and right walls,
                                                          // width against the up and down walls.
                                                          double gap = 100;
                                                          if (subLength - 1 > constraints.First().Length || Math.Abs(p1.X - subComp.Boundary.GetLeftWall().Boundary.CenterLine.ToPointList()[0].X) < gap || Math.Abs(subComp.Boundary.GetRightWall().Boundary.CenterLine.ToPointList()[0].X - p1.X) < gap)
                                                          {
                                                              islengthSatisfied = false;
                                                          }
                                                          if (subWidth - 1 > constraints.First().Width || Math.Abs(p1.Y - subComp.Boundary.GetUpWall().Boundary.CenterLine.ToPointList()[0].Y) < gap || Math.Abs(subComp.Boundary.GetDownWall().Boundary.CenterLine.ToPointList()[0].Y - p1.Y) < gap)
                                                          {
                                                              iswidthSatisfied = false;
                                                          }
                                                      }
                                                  }
                                                  // One NotSatisfy component is added per failing
                                                  // sub-space, under case 4 with desc as its case
                                                  // info.
                                                  if (!islengthSatisfied || !iswidthSatisfied)
                                                  {
                                                      var subWindowSize = UnitUtils.ToAreaString(subWindows.Sum(x => x.Area));

                                                      var sanitationDesc = new Description($"本工程{sanitation.Name}设置有外墙窗户{(subWindowSize.Length > 0 ? (subWindowSize + "等") : "")}", false);
                                                      var comp = IssueModelUtils.GetComponent(ComponentResult.NotSatisfy, sanitation, sanitationDesc);
                                                      issueDic.AddComponent(new IssueCaseInfo("4", desc), comp);
                                                  }
                                              }
                                          }
                                      }
                                      #endregion
                                  });

                // The constant repeats sanitationMaxLengthNew's value of 4 for the last pass.
                const double MaxSanitationLengthNew = 4;

                // This last pass filters on SpaceType.Toilet rather than the category test used
                // above. It takes toilets under 16 for which isExist, computed the same way as
                // isTag, is true.
                sanitations.FindAll(s => s.SpaceType == SpaceType.Toilet)
                           .FindAll(s =>
                           {
                               double areaThreshold = MaxSanitationLengthNew * MaxSanitationLengthNew;
                               var area = UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(s) select (from p3d in subComponent.Boundary.ToPointList() select new IDBModel.DataDefinition.Point2d() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit);
                               bool isSmall = area < areaThreshold;
                               bool isExist = sanitationConstraints.Any(t => sanitations.FindAll(o => o.Id != s.Id).Any(o => o.Boundary.ToRegion().ToPolygon().Intersects(t.LeftBottom, t.RightTop)));
                               return isSmall && isExist;
                           })
                           .ForEach(sanitation =>
                           {
                               {
                                   // Keeps the sub-spaces that contain a point of any constraint.
                                   // A washroom with no such sub-space is skipped.
                                   var subs = _data.GetSubByLogical<SubSpace>(sanitation).FindAll(c => sanitationConstraints.Any(t => t.Boundary.ToPointF().Select(p => p.ToPoint()).Any(c.Boundary.Contains)));
                                   if (subs.Count == 0)
                                   {
                                       return;
                                   }
                                   // Only the first matching sub-space is examined. rect is its
                                   // first boundary point, and the four walls come from its
                                   // boundary.
                                   var rect = subs[0].Boundary.ToPointList()[0];
                                   var leftWall = subs[0].Boundary.GetLeftWall();
                                   var rightWall = subs[0].Boundary.GetRightWall();
                                   var upWall = subs[0].Boundary.GetUpWall();
                                   var downWall = subs[0].Boundary.GetDownWall();

                                   foreach (var ways in sanitation.GetSubWay(subs[0]))
                                   {
                                       // Windows whose first two boundary points differ in X are
                                       // measured along X; the rest are measured along Y.
                                       if (!(ways.Boundary.ToPointList()[0].X - ways.Boundary.ToPointList()[1].X == 0))
                                       {
                                           // A window passes outright when it lies beyond rect in
                                           // X and more than 1000 from both side walls. With rect
                                           // and the left wall at X 0 and the right wall at 2500,
                                           // a window at 1200 is 1200 and 1300 away and passes. A
                                           // window at 800 fails the first test and is reported.
                                           if (rect.X < ways.Boundary.ToPointList()[0].X && ways.Boundary.ToPointList()[0].X - leftWall.Boundary.ToPointList()[0].X > 1000)
                                           {
                                               if (rightWall != null && rightWall.Boundary.ToPointList()[0].X - ways.Boundary.ToPointList()[0].X > 1000)
                                               {
                                                   continue;
                                               }
                                               else
                                               {
                                                   // Otherwise the window can still pass through a
                                                   // neighbour of the first constraint rectangle that
                                                   // touches another washroom. That rectangle exists
                                                   // because the filter above required one.
                                                   var rect2 = sanitationConstraints.Find(t => sanitations.FindAll(o => o.Id != sanitation.Id).Any(c => c.Boundary.ToRegion().ToPolygon().Intersects(t.LeftBottom, t.RightTop)));
                                                   // Neighbour spaces around that rectangle are kept
                                                   // only when they are not washrooms.
                                                   var neighborRoomSpace = _data.GetNeighborSpace(rect2.LeftBottom, rect2.RightTop).FindAll(x => sanitations.All(o => o.Id != x.Id));
                                                   // distance is measured from the up wall to the
                                                   // rectangle's corners, and is 0 when there is no up
                                                   // wall.
                                                   var distance = upWall != null ? GeometryUtils.GetDistanceFromLineToPoints(upWall.Boundary, new List<Point3d> { rect2.LeftBottom, rect2.RightTop }) : 0;
                                                   // The window passes when the first neighbour's area
                                                   // exceeds 9 (3 by 3), or exceeds 3 while distance is
                                                   // more than the rectangle's Width less 1. Otherwise
                                                   // it falls through to the report.
                                                   if (neighborRoomSpace != null && neighborRoomSpace.Count > 0 &&
                                                       (UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(neighborRoomSpace[0]) select (from p3d in subComponent.Boundary.ToPointList() select new IDBModel.DataDefinition.Point2d() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit) > (MaxSanitationLengthNew - 1) * (MaxSanitationLengthNew - 1)
                                                       || (distance > rect2.Width - 1 && UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(neighborRoomSpace[0]) select (from p3d in subComponent.Boundary.ToPointList() select new IDBModel.DataDefinition.Point2d() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit) > MaxSanitationLengthNew - 1)
                                                       ))
                                                   {
                                                       continue;
                                                   }
                                               }
                                           }
                                       }
                                       else
                                       {
                                           // The Y case mirrors the X case, using the down and up
                                           // walls, the right wall for distance, and the
                                           // rectangle's Height.
                                           if (rect.Y < ways.Boundary.ToPointList()[0].Y && ways.Boundary.ToPointList()[0].Y - downWall.Boundary.ToPointList()[0].Y > 1000)
                                           {
                                               if (upWall != null && upWall.Boundary.ToPointList()[0].Y - ways.Boundary.ToPointList()[0].Y > 1000)
                                               {
                                                   continue;
                                               }
                                               else
                                               {
                                                   var rect2 = sanitationConstraints.Find(t => sanitations.FindAll(o => o.Id != sanitation.Id).Any(c => c.Boundary.ToRegion().ToPolygon().Intersects(t.LeftBottom, t.RightTop)));
                                                   var neighborRoomSpace = _data.GetNeighborSpace(rect2.LeftBottom, rect2.RightTop).FindAll(x => sanitations.All(o => o.Id != x.Id));
                                                   var distance = rightWall != null ? GeometryUtils.GetDistanceFromLineToPoints(rightWall.Boundary, new List<Point3d> { rect2.LeftBottom, rect2.RightTop }) : 0;
                                                   if (neighborRoomSpace != null && neighborRoomSpace.Count > 0 && (UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(neighborRoomSpace[0]) select (from p3d in subComponent.Boundary.ToPointList() select new IDBModel.DataDefinition.Point2d() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit) > (MaxSanitationLengthNew - 1) * (MaxSanitationLengthNew - 1)

                                                            || (distance > rect2.Height - 1 && UnitUtils.AreaUnitConvert((from subComponent in _data.GetSubByLogical<SubSpace>(neighborRoomSpace[0]) select (from p3d in subComponent.Boundary.ToPointList() select new IDBModel.DataDefinition.Point2d() { X = p3d.X, Y = p3d.Y })), AreaUnit.SM, buildingInfo.AreaUnit) > MaxSanitationLengthNew - 1)
                                                            ))
                                                   {
                                                       continue;
                                                   }
                                               }
                                           }
                                       }

                                       // Each window that does not pass adds its own NotSatisfy
                                       // component under case 4.
                                       issueDic.AddComponent(new IssueCaseInfo("4"), new Component { Legend = new ElementProxy(sanitation), Result = ComponentResult.NotSatisfy, Statement = new Description($"卫生间，不满足一侧贴墙距离窗户横向超出1m或者竖向超出1m", false) });
                                   }

                               }

                           });
            }


            // The model is built from issueDic alone and is returned even when no pass added
            // anything.
            return new IssueModel(issueDic);

        }
    }



}
