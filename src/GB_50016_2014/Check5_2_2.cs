/*
 * Checks fire separation distances between civil buildings that stand on the same land block.
 * Inspect groups buildings by land block id. CheckLandBlock then compares every unordered pair in
 * a group, building outline geometry through BuildingGeom and handing each pair to CheckBuilding.
 * CheckBuilding measures the closest distance between the two outlines and converts it to meters.
 * It picks the required spacing from the high-rise flags and fire-resistance levels, and adds a
 * failure issue with a marked distance segment when the spacing falls short. A land block whose
 * measured pairs all pass gets one summary pass entry carrying the smallest distance found.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBModel.MeasureUnits;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.2.2")]
    public class Check5_2_2 : ClauseInspector
    {
        /// <summary>
        /// Clause text shared by every issue case this inspector adds, whether pass or fail.
        /// </summary>
        private static Description issueDescription = new Description($"民用建筑之间的防火间距不应小于表5.2.2的规定，与其他建筑的防火间距，除应符合本节规定外，尚应符合本规范其他章的有关规定。");

        /// <summary>
        /// Pairs a building with the 2D curves of its outline, which are what distances are
        /// measured between.
        /// </summary>
        private class BuildingGeom
        {
            /// <summary>
            /// Returns null when the boundary JSON fails to parse or holds no loops. Only the first
            /// loop is turned into curves, and curves that ToGeomCurve cannot convert are dropped,
            /// so the list may be shorter than the loop or even empty.
            /// </summary>
            public static BuildingGeom From( BuildingInformation b )
            {
                if( !JsonConverter.ConvertFromJsonString< List<List<IDBCurve>> >( b.BoundaryLoops, out var curvesLoop ) )
                    return null;

                if( curvesLoop.Count == 0 )
                    return null;

                List<ICurve2d> boundaries = new List<ICurve2d>();
                foreach( var curve in curvesLoop[0] )
                {
                    var boundCurve = ToGeomCurve( curve );
                    if( boundCurve == null )
                        continue;

                    boundaries.Add( boundCurve );
                }

                return new BuildingGeom {
                    Building = b,
                    Boundaries = boundaries
                };
            }

            public BuildingInformation Building { get; set; }
            public List<ICurve2d> Boundaries { get; set; }
        }

        public override object Inspect( IDataFilter dataFilter, InspectRule rule )
        {
            // 很明显，我们需要把建筑分组，因为距离只需要检查单个地块内的建筑。

            var blds = dataFilter.Get< BuildingInformation >();
            Dictionary< long, LandBlock > lands = dataFilter.Get< LandBlock >().ToDictionary( d => d.Id );

            Dictionary< long, List< BuildingInformation > > grouping = new Dictionary< long, List< BuildingInformation > >();
            foreach( var b in blds ) {
                // Buildings without a land block id are grouped under key 0, which the lookup
                // below never resolves, so they are checked together with a null land and the
                // unnamed label.
                var lid = b.LandBlockId ?? 0;
                if( !grouping.ContainsKey( lid ) )
                    grouping.Add( lid, new List< BuildingInformation >() );

                grouping[ lid ].Add( b );
            }

            // Coordinates are taken as millimeters unless the model information names another
            // unit; CheckBuilding uses this unit to convert distances to meters.
            var idbInfo      = dataFilter.Get< IDBInformation >().FirstOrDefault();
            var lengthUnit   = LengthCategory.MillimeterUnit;
            if( idbInfo != null )
                lengthUnit = idbInfo.VerticesUnitType;

            var issueDic = new IssueDic();

            foreach( var item in grouping ) {
                var lid = item.Key;
                var buildings = item.Value;

                LandBlock land = null;
                // Ids of zero or below skip the lookup, and an id missing from the land blocks
                // also leaves land null.
                if( lid > 0 )
                    lands.TryGetValue( lid, out land );

                CheckLandBlock( issueDic, land, buildings, lengthUnit );
            }

            return new IssueModel( issueDic );
        }

        /// <summary>
        /// Compares each pair (i, j) with i &lt; j exactly once. With zero or one building no pair
        /// is checked, minDist stays null and no summary is written. Returns the smallest distance
        /// among pairs that produced one.
        /// </summary>
        private double? CheckLandBlock( IssueDic issueDic, LandBlock land, List< BuildingInformation > builds, LengthCategory unit )
        {
            double? minDist = null;
            var boundGeoms = new BuildingGeom[ builds.Count ];

            var allPass = true;
            for( int i = 0; i < builds.Count - 1; ++i )
            {
                var fg = boundGeoms[ i ];
                if( fg == null )
                    fg = BuildingGeom.From( builds[ i ] );

                for( int j = i + 1; j < builds.Count; ++j )
                {
                    var sg = boundGeoms[ j ];
                    if( sg == null )
                        sg = BuildingGeom.From( builds[ j ] );

                    // A skipped pair (missing geometry, or not both civil) returns pass with no
                    // distance, so it neither fails the block nor affects the minimum.
                    var pass = CheckBuilding( issueDic, land, fg, sg, unit, out var curDist );
                    if( !pass ) {
                        allPass = pass;
                    }

                    if( !curDist.HasValue )
                        continue;

                    if( !minDist.HasValue ) {
                        minDist = curDist;
                        continue;
                    }

                    if( minDist.Value > curDist.Value ) {
                        minDist = curDist;
                    }
                }
            }

            // The summary pass entry needs every pair to pass and at least one measured distance;
            // failures have already been recorded pair by pair in CheckBuilding.
            if( allPass && minDist.HasValue ) {
                var landDesc = GetLandDesc( land );
                var desc     = new Description($"{landDesc}民用建筑间最小防火间距 {minDist:0.00}m >= 14m");
                var comp     = IssueModelUtils.GetComponent( ComponentResult.PASS, land, desc );
                issueDic.AddComponent( new IssueCaseInfo( "0", issueDescription, LegendId.G, ViewType.Context ), comp );
            }

            return minDist;
        }

        /// <summary>
        /// Lines map to segments, and arcs to three-point arcs through their on-arc point. Any
        /// other curve with at least two points is reduced to the straight chord from its first to
        /// its last point, and one with fewer points yields null.
        /// </summary>
        private static ICurve2d ToGeomCurve( IDBCurve crv )
        {
            if( crv is IDBLine line )
            {
                var sp = line.StartPoint;
                var ep = line.EndPoint;
                return new Segment2d( new Point2d( sp.X, sp.Y ), new Point2d( ep.X, ep.Y ) );
            }

            if( crv is IDBArc arc )
            {
                var sp = arc.StartPoint;
                var ep = arc.EndPoint;
                var hp = arc.OnArcPoint;

                return new Arc2d( new Point2d( sp.X, sp.Y ), new Point2d( ep.X, ep.Y ), new Point2d( hp.X, hp.Y ) );
            }

            var ptCount = crv.GetPoints().Count;
            if( ptCount > 1 ) {
                var sp = crv.GetPoints().First();
                var ep = crv.GetPoints().Last();
                return new Segment2d( new Point2d( sp.X, sp.Y ), new Point2d( ep.X, ep.Y ) );
            }
            return null;
        }

        /// <summary>
        /// Label put in front of messages; a null land gives the unnamed form.
        /// </summary>
        private static string GetLandDesc( LandBlock land )
        {
            var landDesc = "地块(未命名)";
            if( land != null )
                landDesc = $"地块({land.Name})";

            return landDesc;
        }

        /// <summary>
        /// Returns false only when a measured distance is below the required one, after adding an
        /// issue with b0 as main component and b1 as related. minDist is set whenever both
        /// buildings are civil and have geometry.
        /// </summary>
        private static bool CheckBuilding( IssueDic issueDic, LandBlock land, BuildingGeom bg1, BuildingGeom bg2,
                                           LengthCategory unit, out double? minDist )
        {
            bool isPass = true;
            minDist = null;

            // Missing geometry on either side counts as a pass with no distance.
            if( bg1 == null || bg2 == null ) {
                return isPass;
            }

            var b0 = bg1.Building;
            var b1 = bg2.Building;

            var isB0Civil = BuildingInfoUtils.IsCivil( b0 );
            var isB1Civil = BuildingInfoUtils.IsCivil( b1 );

            if( !isB0Civil || !isB1Civil ) {
                return isPass;
            }

            var landDesc = GetLandDesc( land );

            var b0FireLv = b0.OvergroundFireRating;
            var b1FireLv = b1.OvergroundFireRating;

            var isHighCivil0 = BuildingInfoUtils.IsHighCivil( b0 );
            var isHighCivil1 = BuildingInfoUtils.IsHighCivil( b1 );

            // The distance is still in model units here; the closest point found on each outline
            // is kept for the annotation.
            var dist = CurveUtils.GetMinDistance( bg1.Boundaries, bg2.Boundaries, out var minDistPt1, out var minDistPt2 );
            IssueAnnotation annotation = new IssueAnnotation();

            IssueSegment segment = null;
            // The segment is attached only when both closest points exist. On failure its
            // description is set to the message, so the drawn line carries it.
            if( minDistPt1.Point != null && minDistPt2.Point != null )
            {
                segment = new IssueSegment
                {
                    StartPoint = new IDBCommon.Point
                    {
                        X = minDistPt1.Point.Value.X,
                        Y = minDistPt1.Point.Value.Y
                    },

                    EndPoint = new IDBCommon.Point
                    {
                        X = minDistPt2.Point.Value.X,
                        Y = minDistPt2.Point.Value.Y
                    },
                };
                annotation.AddIssueSegment( segment );
            }

            // Converts to meters: for example 12500 mm becomes 12.5 m and 40 ft becomes 12.192 m.
            // Any other unit is left as it is.
            switch( unit )
            {
                case LengthCategory.MillimeterUnit:
                    dist /= 1000;
                    break;

                case LengthCategory.InchUnit:
                    dist *= 0.0254;
                    break;

                case LengthCategory.FootUnit:
                    dist *= 0.3048;
                    break;
            }

            // Two high-rises need 13 m. A high-rise next to a lower building needs 9 m, or 11 m or
            // 14 m when the lower one's fire-resistance level is Three or Four.
            if( isHighCivil0 )
            {
                if( isHighCivil1 ) {
                    const double REQ = 13;
                    if( dist < REQ ) {
                        isPass = false;
                        var message = $"{landDesc}民用建筑高层间({b0FireLv} vs {b1FireLv})防火间距 {dist:0.00}m < {REQ}m";
                        var desc    = new Description( message );

                        if ( segment != null )
                            segment.Description = desc.ToString();

                        var comp    = IssueModelUtils.GetComponent( b0, desc, new[] { b1 }, annotation );
                        issueDic.AddComponent( new IssueCaseInfo( "0", issueDescription, LegendId.G, ViewType.Context ), comp );
                    }

                    minDist = dist;
                    return isPass;
                }

                // Only the other building's level is consulted here; the high-rise's own level
                // only appears in the message.
                double reqDist = 9;
                if( b1FireLv == FireResistantLevel.Three ) {
                    reqDist = 11;
                }

                else if( b1FireLv == FireResistantLevel.Four ) {
                    reqDist = 14;
                }

                if( dist < reqDist ) {
                    isPass = false;
                    var message = $"{landDesc}民用建筑高层({b0FireLv})与多层或裙房({b1FireLv})间防火间距 {dist:0.00}m < {reqDist}m";
                    var desc    = new Description( message );

                    if ( segment != null )
                        segment.Description = desc.ToString();

                    var comp    = IssueModelUtils.GetComponent( b0, desc, new[] { b1 }, annotation );
                    issueDic.AddComponent( new IssueCaseInfo( "0", issueDescription, LegendId.G, ViewType.Context ), comp );
                }

                minDist = dist;
                return isPass;
            }

            // Mirrors the branch above with the roles swapped, so the required spacing does not
            // depend on which building comes first in the pair.
            if( isHighCivil1 )
            {
                double reqDist = 9;
                if( b0FireLv == FireResistantLevel.Three ) {
                    reqDist = 11;
                }

                else if( b0FireLv == FireResistantLevel.Four ) {
                    reqDist = 14;
                }

                if( dist < reqDist ) {
                    isPass = false;
                    var message = $"{landDesc}民用多层建筑或裙房({b0FireLv})与高层({b1FireLv})间防火间距 {dist:0.00}m < {reqDist}m";
                    var desc    = new Description( message );

                    if ( segment != null )
                        segment.Description = desc.ToString();

                    var comp    = IssueModelUtils.GetComponent( b0, desc, new[] { b1 }, annotation );
                    issueDic.AddComponent( new IssueCaseInfo( "0", issueDescription, LegendId.G, ViewType.Context ), comp );
                }

                minDist = dist;
                return isPass;
            }

            // When neither building is high-rise, 6 m is the default, raised by the level pair:
            // One or Two against Three gives 7, Three against Three 8, Three against Four 10, Four
            // against Four 12. Pairs not matched, such as One against One or an unrecognized
            // level, keep 6.
            double reqDist2 = 6;

            if( b0FireLv == FireResistantLevel.One || b0FireLv == FireResistantLevel.Two )
            {
                if( b1FireLv == FireResistantLevel.Three ) {
                    reqDist2 = 7;
                }

                else if( b1FireLv == FireResistantLevel.Four ) {
                    reqDist2 = 9;
                }
            }
            else if( b0FireLv == FireResistantLevel.Three )
            {
                if( b1FireLv == FireResistantLevel.One || b1FireLv == FireResistantLevel.Two ) {
                    reqDist2 = 7;
                }


                if( b1FireLv == FireResistantLevel.Three ) {
                    reqDist2 = 8;
                }

                else if( b1FireLv == FireResistantLevel.Four ) {
                    reqDist2 = 10;
                }
            }
            else if( b0FireLv == FireResistantLevel.Four ) {
                if( b1FireLv == FireResistantLevel.One || b1FireLv == FireResistantLevel.Two ) {
                    reqDist2 = 9;
                }

                if( b1FireLv == FireResistantLevel.Three ) {
                    reqDist2 = 10;
                }

                else if( b1FireLv == FireResistantLevel.Four ) {
                    reqDist2 = 12;
                }
            }
            // Example: two level Four buildings 10500 mm apart give 10.5 m < 12 m, so an issue is
            // added and false is returned.
            if( dist < reqDist2 ) {
                isPass = false;
                var message = $"{landDesc}民用多层建筑或裙房({b0FireLv} vs {b1FireLv})间防火间距 {dist:0.00}m < {reqDist2}m";
                var desc    = new Description( message );

                if ( segment != null )
                    segment.Description = desc.ToString();

                var comp = IssueModelUtils.GetComponent( b0, desc, new[] { b1 }, annotation );
                issueDic.AddComponent( new IssueCaseInfo( "0", issueDescription, LegendId.G, ViewType.Context ), comp );
            }

            minDist = dist;
            return isPass;
        }
    }
}
