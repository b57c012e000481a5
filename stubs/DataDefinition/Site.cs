// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the site (land
// blocks, roads, entrances) and parking, as the model file carries them.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBModel.DataDefinition
{
    [DisplayName("地块")]
    public class LandBlock : GraphicElement
    {
    }

    [DisplayName("地块出入口")]
    public class LandBlockEntrance : GraphicElement
    {
        public long? LandBlockId { get; set; }

        /// <summary>The kind of entrance as text (e.g. "车库出入口").</summary>
        public string EntranceType { get; set; }

        public double Width { get; set; }

        /// <summary>The model elements the entrance combines (e.g. its vehicle and its pedestrian way).</summary>
        public List<EntranceElement> CombinedElements { get; set; } = new List<EntranceElement>();

        public List<EntranceElement> GetEntranceType()
        {
            return CombinedElements ?? new List<EntranceElement>();
        }
    }

    /// <summary>A model element that is part of a land block entrance.</summary>
    public class EntranceElement
    {
        public long DbId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>A stretch of a road with its width and its smallest turning radius.</summary>
    public class RoadCurve
    {
        public double Width { get; set; }

        public double MinRadius { get; set; }

        /// <summary>The road's centre line.</summary>
        public IDBCurve CenterCurve { get; set; }

        /// <summary>The road's two edges.</summary>
        public IDBCurve Curve1 { get; set; }

        public IDBCurve Curve2 { get; set; }
    }

    /// <summary>A slope mark on a road.</summary>
    public class RoadSlope : IDBObject
    {
        public long DbId { get; set; }

        public Point3d Location { get; set; }

        public double Value { get; set; }
    }

    /// <summary>The road area of a land block: its stretches and its slope marks.</summary>
    [DisplayName("地块道路")]
    public class LandBlockRoadArea : GraphicElement
    {
        public long? LandBlockId { get; set; }

        public List<RoadCurve> Curves { get; set; } = new List<RoadCurve>();

        public List<RoadSlope> Slopes { get; set; } = new List<RoadSlope>();

        /// <summary>The stretch with the smallest turning radius, or null when there is none.</summary>
        public RoadCurve GetMinRadiusRoad()
        {
            return (Curves ?? new List<RoadCurve>()).OrderBy(c => c.MinRadius).FirstOrDefault();
        }

        /// <summary>The narrowest stretch, or null when there is none.</summary>
        public RoadCurve GetMinWidthRoad()
        {
            return (Curves ?? new List<RoadCurve>()).OrderBy(c => c.Width).FirstOrDefault();
        }

        public IEnumerable<RoadSlope> GetSlopes()
        {
            return Slopes ?? new List<RoadSlope>();
        }
    }

    public class Road : GraphicElement
    {
        public bool IsTopLayer { get; set; }

        public double Thickness { get; set; }

        public RoadMaterialSymbol MaterialSymbol { get; set; }
    }

    [DisplayName("回车场")]
    public class RoadTurnaround : GraphicElement
    {
        public double Area { get; set; }
    }

    public class LaneLine : GraphicElement
    {
        public LaneType LaneType { get; set; }
    }

    public class TrafficLane : GraphicElement
    {
        public TrafficLaneType LaneType { get; set; }

        public bool IsOneWay { get; set; }

        /// <summary>The lane's centre line: JSON text of one curve.</summary>
        public string Centerline { get; set; }
    }

    public class Parking : GraphicElement
    {
        public ParkingSpaceType ParkingType { get; set; }

        public ParkingModelType ParkingModelType { get; set; }

        /// <summary>Id of the parking space (a Space) the parking lies in.</summary>
        public long? ParkingSpaceId { get; set; }

        /// <summary>The centre point, "(x,y,z)".</summary>
        public string Center { get; set; }

        /// <summary>The direction of the long side, "(x,y,z)".</summary>
        public string Direction { get; set; }

        public double Length { get; set; }

        public double Width { get; set; }
    }

    public class ParkingEntrance : GraphicElement
    {
        public double Width { get; set; }
    }

    public class RampEntrance : GraphicElement
    {
        public RampEntranceType EntranceType { get; set; }
    }

    public class FlatEntrance : GraphicElement
    {
    }

    public class VehicleEntrance : GraphicElement
    {
        public VehicleEntrancType EntranceType { get; set; }

        public bool IsOneWay { get; set; }

        public double Width { get; set; }
    }
}
