/*
 * Checks bedrooms and living rooms in residential buildings for clear height against 2400 and 2100
 * thresholds, and for the share of floor area under low elements. Slabs, beams and ceilings are
 * precomputed once into bounding boxes and 2D outlines of their bottom faces. For each space,
 * every element above its floor that overlaps its plan gives a height above storey elevation and
 * an overlap area. The highest such element sets the indoor height and the lowest sets the local
 * minimum, while elements under 2100 are summed for the area ratio. Findings from all three tests
 * are merged into one issue per space.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50096_2011
{
    [ClauseIndex(Number = "GB 50096-2011-5.5.2")]
    public class Check5_5_2 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            if (!_data.GetDefaultBuildingInfo().IsResidence())
                return null;

            List<Space> kitchens = _data.GetSpaces(SpaceCategory.STKITCHEN);
            var issues = new IssueDic();

            List<GraphicElement> essentialModels = new List<GraphicElement>();
            essentialModels.AddRange(_data.Get<Slab>());
            essentialModels.AddRange(_data.Get<Beam>());
            essentialModels.AddRange(_data.Get<Ceiling>());
            // ToDictionary throws if two elements share an Id; objDic maps the Ids kept in the
            // height maps back to their elements.
            Dictionary<long, GraphicElement> objDic = essentialModels.ToDictionary(x => x.Id);
            // Each element maps to its lowest Z, its bottom-face loops projected onto the XY
            // plane, and its bounding box. These are computed once and reused for every space.
            var objHeightBoundryDics = essentialModels.ToDictionary(x => x.Id, x =>
            {
                IDBGeometry geometry = new IDBGeometry(x);
                List<List<Segment3d>> boundSegments = CurveUtils.SortSegment3d(geometry.GetBottomSurface(1e-6));
                List<GeomAlgoWrapper.BoundarySurface2d> bounds = new List<GeomAlgoWrapper.BoundarySurface2d>();
                foreach (var boundSegs in boundSegments)
                {
                    GeomAlgoWrapper.BoundarySurface2d botSurface = new GeomAlgoWrapper.BoundarySurface2d();
                    boundSegs.ForEach((s) => { botSurface.AppendBoundary(new GeomAlgoWrapper.Segment2d(s.StartPoint.To2d(), s.EndPoint.To2d())); });
                    bounds.Add(botSurface);
                }
                var bbox = geometry.GetBoundingBox();
                return new Tuple<double, List<GeomAlgoWrapper.BoundarySurface2d>, BoundingBox3d>(bbox.Min.Z,
                    bounds, bbox);
            });

            foreach (Space space in _data.GetSpaces(new SpaceCategory[] { SpaceCategory.STROOM, SpaceCategory.STRECEPTION }))
            {
                var indoorHeight = default(double);
                var relatedComponents = default(List<GraphicElement>);
                // Spaces without a storey are skipped entirely.
                if (space.GetStorey() is Storey storey)
                {
                    var spaceArea = space.Area;
                    GeomAlgoWrapper.BoundarySurface2d spaceBoundary = space.GetSpaceBoundary();
                    var spaceBbox = space.GetBoundingBox();
                    // This is the plan diagonal of the space's bounding box, a distance rather
                    // than a squared value.
                    var spaceDisXYSquare = spaceBbox.Min.To2d().Distance(spaceBbox.Max.To2d());

                    var heightDic = new Dictionary<long, double>();
                    var areaDic = new Dictionary<long, double>();
                    foreach (var obj in essentialModels)
                    {
                        var floorSb = obj.GetStorey();
                        // An element is considered only if it is on the space's storey or if
                        // IsBelowStorey holds for its storey.
                        if (!space.IsSameStorey(obj) && !storey.IsBelowStorey(floorSb))
                            continue;

                        var objGeometryLimits = objHeightBoundryDics[obj.Id];
                        var targetBbox = objGeometryLimits.Item3;
                        var deltaZ = targetBbox.Min.Z - spaceBbox.Min.Z;

                        // Elements whose bottom sits more than 2400 above the space's bottom are
                        // ignored: 2500 above is dropped, while exactly 2400 is kept.
                        if (deltaZ > 2400)
                            continue;

                        // Elements whose bottom is at or below the space's bottom, within 1e-6,
                        // are ignored as well.
                        if (targetBbox.Min.Z < spaceBbox.Min.Z + 1e-6)
                            continue;

                        var targetdisXYSquare = targetBbox.Min.To2d().Distance(targetBbox.Max.To2d());

                        // This is a cheap reject. Each box fits in a circle of half its diagonal,
                        // so if the plan centres are further apart than half the sum of both
                        // diagonals, the boxes cannot overlap and the polygon intersection is
                        // skipped.
                        if (spaceBbox.Center.To2d().Distance(targetBbox.Center.To2d()) > (spaceDisXYSquare + targetdisXYSquare) / 2)
                            continue;

                        if (!IntersectWithRoomBoundary(objGeometryLimits.Item2, spaceBoundary, out var objArea))
                            continue;

                        // Height is measured from the storey elevation, not from the space bottom,
                        // and rounded to one decimal; a bottom at 5300 on a storey at 3000 gives
                        // 2300. The overlap area is divided by 1E+6 before it is compared with the
                        // space area.
                        heightDic[obj.Id] = UnitUtils.RoundAwayFromZero(objGeometryLimits.Item1 - storey.Elevation, 1);
                        areaDic[obj.Id] = objArea / 1E+6;

                    }

                    if (heightDic.Any())
                    {
                        Description caseDescGen = new Description("卧室、起居室（厅）的", true);
                        string suiteType = SuiteTypeUtils.GetSuiteTypeName(SuiteTypeUtils.GetSuiteType(space));
                        var floor = storey.GetStoreyNo();
                        Description caseDescGen3 = new Description($"{floor}F{suiteType}套型内{space.Name}", true);

                        relatedComponents = new List<GraphicElement>();
                        // For heights {2300, 2050}, indoorHeight is 2300, which is below 2400, so
                        // the elements at 2300 are attached; the minimum of 2050 also trips the
                        // 2100 test.
                        indoorHeight = heightDic.Values.Max();
                        if (indoorHeight < 2400)
                        {
                            caseDescGen.Append("室内净高低于2．40m");
                            caseDescGen3.Append("室内净高为" + UnitUtils.Mm2MRoundString(indoorHeight, 3, MidpointRounding.AwayFromZero), Separator.COMMA_SEPERATOR);
                            relatedComponents.AddRange(
                                heightDic.Keys.ToList().FindAll(x => heightDic[x] == indoorHeight).Select(x => objDic[x]).Where(x => !relatedComponents.Contains(x)));
                        }

                        var localMinHeight = heightDic.Values.Min();
                        if (localMinHeight < 2100)
                        {
                            // The first finding appended gets no separator and later ones get a
                            // comma, depending on whether IsValid already returns true.
                            caseDescGen.Append("局部净高低于2．10m", caseDescGen.IsValid() ? Separator.COMMA_SEPERATOR : Separator.EMPTY_SEPERATOR);
                            caseDescGen3.Append("局部净高为" + UnitUtils.Mm2MRoundString(localMinHeight, 3, MidpointRounding.AwayFromZero), Separator.COMMA_SEPERATOR);
                            // Every element lower than the indoor height is attached here, not
                            // only those under 2100; the Contains filter skips elements added by
                            // an earlier test.
                            relatedComponents.AddRange(
                                heightDic.Keys.ToList().FindAll(x => heightDic[x] < indoorHeight).Select(x => objDic[x]).Where(x => !relatedComponents.Contains(x)));
                        }

                        // Sums the overlap areas of elements under 2100. With a space area of 12
                        // and 5 under that height, 5/12 ≈ 0.42 exceeds 1/3 and is reported.
                        var heightSubFas = heightDic.Keys.ToList().FindAll(x => heightDic[x] < 2100).Sum(x => areaDic[x]);
                        if ((heightSubFas / spaceArea > 1.0 / 3) && localMinHeight < 2400)
                        {
                            caseDescGen.Append("局部净高的室内面积不应大于室内使用面积的1/3",
                                caseDescGen.IsValid() ? Separator.COMMA_SEPERATOR : Separator.EMPTY_SEPERATOR);
                            caseDescGen3.Append($"室内使用面积{spaceArea}平方m，局部净高面积{UnitUtils.RoundAwayFromZero(heightSubFas, 3)}平方m", Separator.COMMA_SEPERATOR);

                            relatedComponents.AddRange(
                                heightDic.Keys.ToList().FindAll(x => heightDic[x] < indoorHeight)
                                .Select(x => objDic[x]).Where(x => !relatedComponents.Contains(x)));
                        }

                        // An issue is raised only when both the general text and the case text
                        // hold a finding.
                        if (caseDescGen.IsValid() && caseDescGen3.IsValid())
                        {
                            Component component = space.GetComponent(caseDescGen3, relatedComponents);
                            issues.AddComponent(new IssueCaseInfo("0", caseDescGen, default(LegendId), default(ViewType)), component);
                        }
                    }
                }

            }

            return new IssueModel(issues);
        }

        /// <summary>
        /// Intersects each bottom-face loop with the room outline at 1e-6 tolerance and stops at
        /// the first loop that yields exactly one piece, returning that piece's area. Areas from
        /// other loops are not summed. If no loop qualifies, it returns false with area 0.
        /// </summary>
        private bool IntersectWithRoomBoundary(List<GeomAlgoWrapper.BoundarySurface2d> objBoundaries, GeomAlgoWrapper.BoundarySurface2d roomBoundary, out double area)
        {
            area = 0;
            using (var cutter = new GeomAlgoWrapper.Geom2dIntSurface())
            {
                foreach (var objBoundary in objBoundaries)
                {
                    if (cutter.Perform(roomBoundary, objBoundary, 1e-6) && cutter.NbInnerSurfaces() == 1)
                    {
                        // The inner surface is disposed once its area is read; the cutter itself
                        // is disposed by the using block.
                        var innerBoundary = cutter.InnerSurface(0);
                        area = innerBoundary.GetArea();
                        innerBoundary.Dispose();
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
