using System;
using System.Collections.Generic;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBModel.DataDefinition;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// Value type, but Path is a shared list, so copies see changes made to its points.
    /// </summary>
    public struct EvacuationPath
    {
        /// <summary>
        /// 距离的量法
        /// </summary>
        public enum DistanceType
        {
            /// <summary>
            /// Along the path as found (the walking distance), e.g. from a staircase to the door
            /// that leads directly outside.
            /// </summary>
            Direct,

            /// <summary>
            /// The straight line between the path's two ends: for a path between two doors, the
            /// horizontal distance between their nearest edges.
            /// </summary>
            ConnectDoor,

            /// <summary>
            /// Along the path to the exit's entrance: the path ends where a staircase is entered,
            /// so the width of the stair flights is not included.
            /// </summary>
            Tap,
        }

        public GraphicElement StartGraphicElement { get; private set; }

        public GraphicElement EndGraphicElement { get; private set; }

        /// <summary>
        /// Stored in millimetres; GetDistance converts it to metres.
        /// </summary>
        public double Dist { get; private set; }

        public List<Point2d> Path { get; private set; }

        public EvacuationPath(GraphicElement startGraphicElement, GraphicElement endGraphicElement, double dist, List<Point2d> path)
        {
            StartGraphicElement = startGraphicElement;
            EndGraphicElement = endGraphicElement;
            Dist = dist;
            Path = path;
        }

        public EvacuationPath(GraphicElement startGraphicElement, GraphicElement endGraphicElement,
            List<Point2d> path)
        {
            StartGraphicElement = startGraphicElement;
            EndGraphicElement = endGraphicElement;
            Path = path;
            // Length is recomputed from the points, so edited paths stay consistent.
            Dist = IDBGeometryUtils.CalculateDistance(path);
        }

        /// <summary>
        /// Only Dist is compared; the paths and elements play no part.
        /// </summary>
        public static bool operator >(EvacuationPath left, EvacuationPath right)
        {
            return left.Dist > right.Dist;
        }

        public static bool operator <(EvacuationPath left, EvacuationPath right)
        {
            return left.Dist < right.Dist;
        }

        public double GetDistance(int digits = 2)
        {
            // Midpoints round away from zero, so 12345 mm at 2 digits gives 12.35 m.
            return UnitUtils.Mm2MRound(Dist,digits, MidpointRounding.AwayFromZero);
        }

        public double GetDistance(DistanceType distanceType, int digits = 2)
        {
            if (distanceType == DistanceType.ConnectDoor)
            {
                return UnitUtils.Mm2MRound(Path.First().Distance(Path.Last()), digits);
            }
            return GetDistance(digits);
        }

        public List<Point3d> GetPath3d(double elavation)
        {
            return Path.Select(x => x.To3d(elavation)).ToList();
        }
    }
}
