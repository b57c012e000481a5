/*
 * Finds clear-height shortfalls by projecting points vertically between the face loops of building
 * elements, and records storey and space issues in an IssueDic. CheckSpacesLimitHeight drives the
 * space check. It selects lower elements near the space floor and upper elements within reach
 * above it, using bounding-box elevation filters. It then pairs them when their plan rectangles
 * overlap and their vertical gap is within the limit, and projects sampled points of each
 * element's loops onto the other's loops. Face loops arrive as dictionaries keyed by element Id,
 * and the shortest gap found is carried between calls through a ref Segment3d.
 */
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm {
    public partial class CheckUtils : GlobalDataFilter {
        /// <summary>
        /// Projects targetPt vertically onto the face bounded by vertice3ds. Returns true only if
        /// the hit lies at or below the point when downProject is set, or at or above it otherwise.
        /// The face height is interpolated from its highest vertex and the edge joining the second
        /// and third highest vertices, so the loop needs at least three segments. With condiderEdge
        /// false, points on the outline or on a vertex in plan are rejected.
        /// </summary>
        public static bool GetProjectZInVertices3d(Point3d targetPt, List<Segment3d> vertice3ds, out Point3d projectPoint, bool downProject = true, bool condiderEdge = false) {
            double? value = null;
            projectPoint = new Point3d();
            List<Segment2d> segments2ds;
            if (!IDBGeometryUtils.GetProjectPtsOnHorizontalPlane(vertice3ds, out segments2ds)) {
                return false;
            }
            var targetPt2d = Point3dUtils.To2d(targetPt);
            // Each segment's start point is one polygon vertex, so the segments must be chained in
            // order.
            var surfacePts = segments2ds.Select(x => x.StartPoint).ToList();
            if (!CurveUtils.IsPointInPolygon2d(targetPt2d, surfacePts)) {
                return false;
            }
            if (!condiderEdge) {
                if (CurveUtils.IsPointOnPolygon(surfacePts, targetPt2d, false) || surfacePts.Any(o => Point2dUtils.IsAlmostEqualTo(o, targetPt2d))) {
                    return false;
                }
            }
            // Sorted highest first: index 0 is the apex used for interpolation and the last entry
            // is the lowest vertex.
            var vertices3ds = vertice3ds.Select(x => x.StartPoint).ToList().OrderByDescending(x => x.Z).ToList();
            // A point below the lowest vertex cannot have this face beneath it, and a point above
            // the highest cannot have it overhead.
            if (downProject) {
                if (targetPt.Z < vertices3ds.Last().Z) {
                    return false;
                }
            }
            if (!downProject) {
                if (targetPt.Z > vertices3ds.First().Z) {
                    return false;
                }
            }
            // When the point sits on the highest vertex in plan, that vertex is the answer and the
            // extension below would have no direction.
            var orighPt = Point3dUtils.To2d(vertices3ds[0]);
            if (Point2dUtils.IsAlmostEqualTo(Point3dUtils.To2d(targetPt), orighPt)) {
                projectPoint = vertices3ds[0];
                value = projectPoint.Z;
                return true;
            }
            // The plan line from the highest vertex through the target is extended to meet the
            // edge between the second and third highest vertices; the 3D point there gives the low
            // end of the interpolation.
            var lowSegment = new Segment3d(vertices3ds[1], vertices3ds[2]);
            Point3d? closestPt = null;
            Point2d lowClosePoint;
            if (CurveUtils.GetExtensionPoint2d(Point3dUtils.To2d(targetPt), orighPt, LineUtils.To2d(lowSegment), out lowClosePoint)) {
                closestPt = CurveUtils.GetPointOnCurve(lowSegment, lowClosePoint).Value;
            }
            if (!closestPt.HasValue) {
                return false;
            }
            var lowClosePt = Point3dUtils.To2d(closestPt.Value);
            var higDis = targetPt2d.Distance(orighPt);
            var lowDis = targetPt2d.Distance(lowClosePt);
            // Linear interpolation weighted by plan distances. Example: highest Z 3000, edge point
            // Z 1000, target 1 from the highest vertex and 3 from the edge point gives 2000 * 3 /
            // 4 + 1000 = 2500.
            value = (vertices3ds[0].Z - closestPt.Value.Z) * lowDis / (lowDis + higDis) + closestPt.Value.Z;
            projectPoint = new Point3d(targetPt.X, targetPt.Y, value.Value);
            if (value == null) {
                return false;
            }
            // Equality passes, so a point lying exactly on the face is accepted here; the caller
            // drops those.
            if (downProject && value <= targetPt.Z || !downProject && value >= targetPt.Z) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Closes a ring of points into segments, last point back to the first, so n points give n
        /// segments. It needs at least one point, since the closing segment reads index count - 1.
        /// </summary>
        public static List<Segment3d> SurfaceEckPtsToBoundary(List<Point3d> surfaceEckPts) {
            var boundarySegments = new List<Segment3d>();
            var count = surfaceEckPts.Count() - 1;
            for (int i = 0; i < count; i++) {
                boundarySegments.Add(new Segment3d(surfaceEckPts[i], surfaceEckPts[i + 1]));
            }
            boundarySegments.Add(new Segment3d(surfaceEckPts[count], surfaceEckPts[0]));
            return boundarySegments;
        }
        /// <summary>
        /// Stores the segment from upPt to downPt in minValue when its Z difference beats the
        /// stored length under option; a null minValue is always replaced. Returns true on
        /// replacement. The stored full length matches a Z difference because the callers pass
        /// points sharing X and Y. Example with LessThan: stored 2100, new 1800 replaces it; 2400
        /// does not.
        /// </summary>
        public static bool ControlMinValueInHeight(Point3d upPt, Point3d downPt, RelationOption option, ref Segment3d minValue) {
            var newValue = Math.Abs(upPt.Z - downPt.Z);
            if (minValue == null) {
                minValue = new Segment3d(upPt, downPt);
                return true;
            }
            if ((option == RelationOption.GreaterThan && minValue.GetLength() < newValue) ||
                (option == RelationOption.LessThan && minValue.GetLength() > newValue) ||
                (option == RelationOption.GreaterThanOrEqualTo && minValue.GetLength() <= newValue) ||
                (option == RelationOption.LessThanOrEqualTo && minValue.GetLength() >= newValue)) {
                minValue = new Segment3d(upPt, downPt);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Text is appended only when the named storey exists and its height is below limitHeight,
        /// and a component is added to issueDic only when storeyDes reports itself valid.
        /// </summary>
        public static void CheckStoreyLimitHeight(string storeyName, double limitHeight, Description issueDescription, ref IssueDic issueDic) {
            var storeyDes = new Description($"{storeyName}的楼层标高差为", true);
            var storey = StoreyUtils.GetStoreys().Find(o => o.StoreyName == storeyName);
            if (storey != null && storey.Height < limitHeight) {
                storeyDes.Append(UnitUtils.Mm2MString(storey.Height) + "，小于规范规定的" + (UnitUtils.Mm2MString(limitHeight, 1)));
            }
            if (storeyDes.IsValid()) {
                var component = IssueModelUtils.GetComponent(storey, storeyDes);
                issueDic.AddComponent(new IssueCaseInfo("0", issueDescription), component);
            }
        }
        /// <summary>
        /// Collects, for each element with valid geometry, the face loops GetSurfaceVertices3dList
        /// returns for vector3d, keyed by element Id; Dictionary.Add throws if two elements share
        /// an Id. Returns true when at least one element contributed.
        /// </summary>
        public static bool GetObjsSurfaceVertices3ds(List<GraphicElement> allObjs, Vector3d vector3d, out Dictionary<long, List<List<Segment3d>>> objSurfVertice3dDic) {
            objSurfVertice3dDic = new Dictionary<long, List<List<Segment3d>>>();
            foreach (var item in allObjs) {
                var idbGeometry = new IDBGeometry(item);
                if (!idbGeometry.IsVaild) {
                    continue;
                }
                var vertices3d = IDBGeometryUtils.GetSurfaceVertices3dList(idbGeometry, vector3d);
                objSurfVertice3dDic.Add(item.Id, vertices3d);
            }
            return objSurfVertice3dDic.Any();
        }
        /// <summary>
        /// Reports the lowest clear height in checkSpace when an upper element stands less than
        /// limitHeight above a lower element inside it. Both dictionaries need an entry for every
        /// paired element Id, or the lookups throw. Returns true only when an issue was added.
        /// </summary>
        public static bool CheckSpacesLimitHeight(Space checkSpace, List<GraphicElement> downEleObjs, List<GraphicElement> targetObjs, Dictionary<long, List<List<Segment3d>>> deObjsTSVerticesDic,
            Dictionary<long, List<List<Segment3d>>> tgObjsBSVerticesDic, double limitHeight, int digits, Description issueDes, string compoDesStr, ref IssueDic issueDic) {
            var bsLimitGraphics = new List<GraphicElement>();
            var issueAnnotation = new IssueAnnotation();
            double? minLength = null;
            var spaceBoundary = new List<Segment3d>();
            if (!IDBGeometryUtils.GetSpaceBoundarySegment3ds(checkSpace, out spaceBoundary)) {
                return false;
            }
            // The floor level comes from the first boundary point, so the boundary is taken as
            // horizontal.
            var spaceBotEle = spaceBoundary.First().StartPoint.Z;
            var inSpaceTopEleObjs = new List<GraphicElement>();
            // With limitHeight and spaceHeight at 0 this keeps boxes overlapping the floor ± 1500;
            // for floor 0 that is -1500 to 1500.
            if (!CheckObjsElevationInSpace(spaceBotEle, 0, 0, downEleObjs, out inSpaceTopEleObjs)) {
                return false;
            }
            var resDownEleObjs = new List<GraphicElement>();
            // Narrows them to non-stair elements whose top rectangle overlaps the space in plan.
            if (!GetElevationObjsInSpace(spaceBoundary, inSpaceTopEleObjs, out resDownEleObjs)) {
                return false;
            }
            // On balcony platforms, stairs inside the space also count as lower elements, taken
            // from the unfiltered list.
            if (checkSpace.Is(SpaceCategory.BalcnyPlatform)) {
                var stairs = downEleObjs.FindAll(o => o is Stair && SpaceUtils.IsInSpace(o, checkSpace));
                resDownEleObjs.AddRange(stairs);
            }
            // An element already counted as lower is never treated as upper, so it is not measured
            // against itself.
            var upEleObjs = targetObjs.FindAll(o => !resDownEleObjs.Contains(o));
            var spaceHeight = StoreyUtils.GetStorey(checkSpace.StoreyId).Height;
            var inSpaceBotEleObjs = new List<GraphicElement>();
            // Keeps boxes reaching the floor and starting no higher than floor + storey height +
            // limit + 1500; floor 0, storey 3000 and limit 2200 give a ceiling of 6700.
            if (!CheckObjsElevationInSpace(spaceBotEle, limitHeight, spaceHeight, upEleObjs, out inSpaceBotEleObjs, 1500.0, false)) {
                return false;
            }
            foreach (var downGE in resDownEleObjs) {
                foreach (var upGE in inSpaceBotEleObjs) {
                    // The bounding-box test comes first and rejects most pairs before any loop
                    // projection.
                    if (!CheckGraphicElementsBoundingBoxIntersectOrOverlap(downGE, upGE, limitHeight)) {
                        continue;
                    }
                    if (!CheckGraphicElementsInSpaceOrOverlap(upGE, spaceBoundary)) {
                        continue;
                    }
                    Segment3d minValue = null;
                    // Upper loops are projected down onto lower loops, then lower loops up onto
                    // upper loops; both calls share minValue, which stays null when no gap under
                    // the limit exists.
                    CheckGraphicElementsInSpaceUnderLimitHeight(tgObjsBSVerticesDic[upGE.Id], deObjsTSVerticesDic[downGE.Id], spaceBoundary, limitHeight, ref minValue);
                    CheckGraphicElementsInSpaceUnderLimitHeight(deObjsTSVerticesDic[downGE.Id], tgObjsBSVerticesDic[upGE.Id], spaceBoundary, limitHeight, ref minValue, false);
                    if (minValue == null) {
                        continue;
                    }
                    // minLength tracks the smallest gap over all pairs, including pairs whose
                    // upper element was already annotated.
                    if (!minLength.HasValue || (minLength > minValue.GetLength())) {
                        minLength = minValue.GetLength();
                    }
                    // Each upper element is listed and annotated once, with the segment from its
                    // first pair that found a short gap.
                    if (bsLimitGraphics.Contains(upGE)) {
                        continue;
                    }
                    bsLimitGraphics.Add(upGE);
                    var segment = IssueModelUtils.GetIssueSegment(minValue, $"构件最小净高 = {UnitUtils.Mm2MRoundString(minValue.GetLength(), 3)}");
                    issueAnnotation.AddIssueSegment(segment);
                }
            }
            // A listed element means minLength has a value; the text gives the space name, its
            // lowest clear height to 3 places and the limit to digits places.
            if (bsLimitGraphics.Any()) {
                var compoDes = new Description(compoDesStr + $"{checkSpace.Name}的最低处净高为{UnitUtils.Mm2MRoundString(minLength.Value, 3)}，小于规范规定的{UnitUtils.Mm2MString(limitHeight, digits)}");
                var component = IssueModelUtils.GetComponent(checkSpace, compoDes, bsLimitGraphics, issueAnnotation);
                issueDic.AddComponent(new IssueCaseInfo("0", issueDes, LegendId.ErrorInfo), component);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Filters by bounding-box elevation relative to the space floor and returns true if any
        /// remain. In floor mode the box must overlap floor ± (limitHeight + heightTolerance).
        /// Otherwise, and for stairs in every mode, the box must reach the floor and start no
        /// higher than floor + spaceHeight + limitHeight + heightTolerance. Elements without a
        /// bounding box are dropped.
        /// </summary>
        public static bool CheckObjsElevationInSpace(double spaceBotEle, double limitHeight, double spaceHeight, List<GraphicElement> allEleObjs, out List<GraphicElement> resEleObjs, double heightTolerance = 1500.0, bool rangeInSpaceBotEle = true) {
            resEleObjs = allEleObjs.FindAll(o => {
                var inSpaceBotRange = rangeInSpaceBotEle;
                if (o is Stair) {
                    inSpaceBotRange = false;
                }
                var boundingBox = IDBGeometryUtils.GetBoundingBox(o);
                if (boundingBox == null) {
                    return false;
                }
                if (inSpaceBotRange) {
                    if (boundingBox.Min.Z > spaceBotEle + limitHeight + heightTolerance ||
                        boundingBox.Max.Z < spaceBotEle - limitHeight - heightTolerance) {
                        return false;
                    }
                }
                if (!inSpaceBotRange) {
                    if (boundingBox.Min.Z > spaceBotEle + spaceHeight + limitHeight + heightTolerance ||
                        boundingBox.Max.Z < spaceBotEle) {
                        return false;
                    }
                }
                return true;
            });
            return resEleObjs.Any();
        }
        /// <summary>
        /// Keeps non-stair elements whose bounding-box top rectangle overlaps spaceBoundary in
        /// plan, each once; returns true if any remain.
        /// </summary>
        public static bool GetElevationObjsInSpace(List<Segment3d> spaceBoundary, List<GraphicElement> allDownEleObjs, out List<GraphicElement> resDownObjs) {
            resDownObjs = new List<GraphicElement>();
            foreach (var downGE in allDownEleObjs) {
                if (downGE is Stair) {
                    continue;
                }
                var boundingBox = IDBGeometryUtils.GetBoundingBox(downGE);
                if (boundingBox != null) {
                    var downBoundarySegment3ds = SurfaceEckPtsToBoundary(BoundingBox3dUtils.GetTopSurfacePoints(boundingBox));
                    if (CheckBoundarySegment3dsIntersectOrOverlap(downBoundarySegment3ds, spaceBoundary) && !resDownObjs.Contains(downGE)) {
                        resDownObjs.Add(downGE);
                    }
                }
            }
            return resDownObjs.Any();
        }
        /// <summary>
        /// A pair passes only when the lower box does not start above the upper box's top, the gap
        /// from lower top to upper bottom is at most limitHeight, and the top rectangles overlap in
        /// plan. Example: lower top 100, upper bottom 2500, limit 2200 gives a gap of 2400 and
        /// fails.
        /// </summary>
        public static bool CheckGraphicElementsBoundingBoxIntersectOrOverlap(GraphicElement downGE, GraphicElement upGE, double limitHeight) {
            var downBoundingBox = IDBGeometryUtils.GetBoundingBox(downGE);
            if (downBoundingBox == null) {
                return false;
            }
            var upBoundingBox = IDBGeometryUtils.GetBoundingBox(upGE);
            if (upBoundingBox == null) {
                return false;
            }
            if (downBoundingBox.Min.Z > upBoundingBox.Max.Z) {
                return false;
            }
            if (upBoundingBox.Min.Z - downBoundingBox.Max.Z > limitHeight) {
                return false;
            }
            var downEckPoints = BoundingBox3dUtils.GetTopSurfacePoints(downBoundingBox);
            var upEckPoints = BoundingBox3dUtils.GetTopSurfacePoints(upBoundingBox);
            return CheckBoundarySegment3dsIntersectOrOverlap(SurfaceEckPtsToBoundary(upEckPoints), SurfaceEckPtsToBoundary(downEckPoints));
        }
        /// <summary>
        /// Falls back to the bounding-box top rectangle when no horizontal outline is available.
        /// </summary>
        public static bool CheckGraphicElementsInSpaceOrOverlap(GraphicElement ge, List<Segment3d> spaceBoundary) {
            List<Segment3d> outlines;
            if (!GetGraphicElementHorizontalSurfaceOutline(ge, out outlines)) {
                var boundingBox = IDBGeometryUtils.GetBoundingBox(ge);
                if (boundingBox == null) {
                    return false;
                }
                var eckPoints = BoundingBox3dUtils.GetTopSurfacePoints(boundingBox);
                outlines = SurfaceEckPtsToBoundary(eckPoints);
            }
            if (!CheckBoundarySegment3dsIntersectOrOverlap(outlines, spaceBoundary)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Plan overlap test that ignores Z. True when any up vertex lies in the down polygon, when
        /// IsInserted holds for the pair, or when every down vertex lies in the up polygon, which
        /// covers the down outline sitting wholly inside the up one.
        /// </summary>
        public static bool CheckBoundarySegment3dsIntersectOrOverlap(List<Segment3d> upSegments3ds, List<Segment3d> downSegments3ds) {
            List<Segment2d> downSegments2ds;
            List<Segment2d> upSegments2ds;
            IDBGeometryUtils.ConvertSegment3dTo2d(upSegments3ds, out upSegments2ds);
            IDBGeometryUtils.ConvertSegment3dTo2d(downSegments3ds, out downSegments2ds);
            var upPoints = upSegments3ds.Select(x => Point3dUtils.To2d(x.StartPoint)).ToList();
            if (upPoints.Any(c => CurveUtils.IsPointInPolygon2d(c, downSegments2ds))) {
                return true;
            }
            if (CurveUtils.IsInserted(downSegments2ds, upSegments2ds)) {
                return true;
            }
            var downPoints = downSegments3ds.Select(x => Point3dUtils.To2d(x.StartPoint)).ToList();
            if (downPoints.Any(c => !CurveUtils.IsPointInPolygon2d(c, upSegments2ds))) {
                return false;
            }
            return true;
        }
        private static void CheckGraphicElementsInSpaceUnderLimitHeight(
            List<List<Segment3d>> projectingVertices3dsList, List<List<Segment3d>> projectedVertices3dsList,
            List<Segment3d> spaceBoundary, double limitHeight, ref Segment3d minValue, bool downProject = true) {
            var contrlPointes = IDBGeometryUtils.GetControlPts(projectingVertices3dsList);
            // With four or fewer control points, as on a plain rectangle, segment midpoints are
            // added so spans between corners are sampled too.
            if (contrlPointes.Count <= 4) {
                var vertices3d = new List<Segment3d>();
                projectingVertices3dsList.ForEach(x => { vertices3d.AddRange(x); });
                if (CurveUtils.GetMidPtsInBoundarySegment3ds(vertices3d, out var midPoint)) {
                    contrlPointes.AddRange(midPoint);
                }
            }
            // For upward projection the space corners are also sampled, at floor level, against
            // the upper loops.
            if (!downProject) {
                spaceBoundary.ForEach(x => contrlPointes.Add(x.StartPoint));
            }
            var spaceBoundSurface2d = new BoundarySurface2d();
            spaceBoundary.ForEach(x => spaceBoundSurface2d.AppendBoundary(new Segment2d(Point3dUtils.To2d(x.StartPoint), Point3dUtils.To2d(x.EndPoint))));
            foreach (var item in contrlPointes) {
                // Only samples inside the space in plan are measured.
                if (!BoundarySurface2dUtils.IsPointInsideSurface(Point3dUtils.To2d(item), spaceBoundSurface2d)) {
                    continue;
                }
                foreach (var downPtsList in projectedVertices3dsList) {
                    // Edges count here, so samples on an outline still project.
                    if (!GetProjectZInVertices3d(item, downPtsList, out var projectPoint, downProject, true)) {
                        continue;
                    }
                    // Skips zero gaps and gaps at or above limitHeight, so minValue only ever
                    // holds a shortfall.
                    if (Point3dUtils.IsAlmostEqualTo(item, projectPoint) || Math.Abs(item.Z - projectPoint.Z) >= limitHeight) {
                        continue;
                    }
                    // The upper point always goes first in the stored segment, whichever direction
                    // was projected.
                    if (downProject) {
                        ControlMinValueInHeight(item, projectPoint, RelationOption.LessThan, ref minValue);
                    } else {
                        ControlMinValueInHeight(projectPoint, item, RelationOption.LessThan, ref minValue);
                    }
                }
            }
        }
    }
}
