/*
 * Checks that neighboring fire-proof zones are separated by a fire wall or a fire-rated division
 * opening. Inspect first builds two lookups, wall to zones and zone to walls, from geometric
 * proximity on the same storey. It passes both to CheckUtils to find which zones touch each zone
 * and across which wall. Every unordered zone pair is judged once and recorded as a pass or
 * not-pass component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm.GB_50016_2014
{
    [ClauseIndex(Number = "GB 50016-2014-5.3.3")]
    public class Check5_3_3 : ClauseInspector
    {
        public override object Inspect( IDataFilter _data, InspectRule _rule )
        {
            var issueDic = new IssueDic();

            Description desc = new Description("防火分区之间应采用防火墙分隔，确有困难时，可采用防火卷帘等防火分隔设施分隔。");

            var fpzoneList = DataFilterExtension4Space.GetSpaces( _data, SpaceCategory.FireProofZone );
            var wallList   = _data.Get< Wall >();
            var wallfpzoneDic = GetWallToFpzoneDic( wallList, fpzoneList );
            var fpzonewallDic = GetFpzoneToWallDic( fpzoneList, wallList );
            var doorList = _data.Get< Door >().FindAll( d => d.DoorCategory == DoorCategory.Division);
            // Holds pairs already judged, in the order first seen. Both orders are looked up, so
            // each pair of zones gets one entry even though both zones list each other.
            var checkedFpzonePair = new HashSet< Tuple< long, long > >();

            foreach ( var currFpzone in fpzoneList )
            {
                Description description;
                // The current zone is removed from the candidates so it cannot be reported as its
                // own neighbor.
                var fpzoneCopy = new List<Space>( fpzoneList );
                fpzoneCopy.Remove( currFpzone );

                CheckUtils.GetNearbySpacesCntWalls( currFpzone, fpzoneCopy, wallList, wallfpzoneDic, fpzonewallDic, out var adjacentSpaceWalls );
                foreach ( Tuple< Wall, Space > item in adjacentSpaceWalls )
                {
                    var ContainsId = checkedFpzonePair.Contains( Tuple.Create( currFpzone.Id, item.Item2.Id ) );
                    var ContainsId2 = checkedFpzonePair.Contains( Tuple.Create( item.Item2.Id, currFpzone.Id ) );
                    // Because the pair is marked on its first wall, any further walls shared by
                    // the same two zones are skipped.
                    if ( ContainsId || ContainsId2 ) continue;
                    
                    checkedFpzonePair.Add( Tuple.Create( currFpzone.Id, item.Item2.Id ) );
                    var wall  = item.Item1;
                    var fpone = item.Item2;
                    var isFireWall = wall.IsFireWall;
                    // Only division doors hosted in this wall and having a specified fire-proof
                    // level count as a separating device.
                    var doors = doorList.FindAll(d => d.HostId == wall.Id && d.FireProofLevel != FireProofLevel.unspecified);
                    var hasDoor = doors.Any();

                    var relatedObj = new List<IDBObject>();
                    relatedObj.Add(wall);
                    relatedObj.Add(fpone);

                    description = new Description($"{currFpzone.Name}与{fpone.Name}之间的分割");
                    description.Append(isFireWall ? "采用了" : "未采用", "");
                    description.Append("防火墙", "");

                    if (!isFireWall ) { 
                        description.Append(hasDoor ? "，设置了" : "，未设置", "");
                        description.Append("防火卷帘等防火分隔设施分隔", "");
                        relatedObj.AddRange(doors);
                    }

                    // Passes when the wall is a fire wall or hosts at least one such door; doors
                    // are listed as related objects only when the wall is not a fire wall.
                    var comp = IssueModelUtils.GetComponent(isFireWall|| hasDoor ? ComponentResult.PASS : ComponentResult.NOT_PASS, currFpzone, description, relatedObj);
                    issueDic.AddComponent( new IssueCaseInfo("0", desc,  LegendId.A), comp);
                }
            }
            return new IssueModel( issueDic );
        }


        /// <summary>
        /// Maps each zone id to the ids of same-storey walls lying beside its boundary loops within
        /// tolerance 300. Dictionary.Add throws if two zones share an id.
        /// </summary>
        public static Dictionary< long, List< long > > GetFpzoneToWallDic( List< Space > fpzones , List<Wall> walls)
        {
            var fpzonewallDic = new Dictionary< long, List< long > >();
            fpzones.ForEach( fpzone =>
            {
                var relatedWallsId = new List< long >();
                var wallsInFpzoneStorey = walls.FindAll( x => StoreyUtils.IsSameStorey(x, fpzone));
                var fpzoneBoundary = JsonConverter.ConvertJsonToBoundaryLoops2d(fpzone.BoundaryLoops);

                wallsInFpzoneStorey.FindAll( x => CheckUtils.BesideBoundaryLoop2d( fpzoneBoundary , x, 300))
                    .ForEach(w => 
                    {
                        relatedWallsId.Add(w.Id);
                    });

                fpzonewallDic.Add( fpzone.Id, relatedWallsId );
            } );
            return fpzonewallDic;
        }

        /// <summary>
        /// Reverse of GetFpzoneToWallDic, with the same storey filter and tolerance. The zone
        /// boundary JSON is parsed again for every wall and zone combination.
        /// </summary>
        public static Dictionary<long, List< long >> GetWallToFpzoneDic( List< Wall > walls, List< Space > fpzones )
        {
            var wallFpzonsDic = new  Dictionary<long, List< long >>();
            walls.ForEach( wall =>
            {
                var relatedfpzoneId = new List< long >();
                var fpzoneInStorey = fpzones.FindAll( f => StoreyUtils.IsSameStorey( f, wall ) );
                fpzoneInStorey.FindAll( f => CheckUtils.BesideBoundaryLoop2d(JsonConverter.ConvertJsonToBoundaryLoops2d(f.BoundaryLoops), wall, 300))
                    .ForEach(w => 
                    {
                        relatedfpzoneId.Add(w.Id);
                    });

                wallFpzonsDic.Add(wall.Id, relatedfpzoneId);
            } );
            return wallFpzonsDic;
        }
    }            
}
