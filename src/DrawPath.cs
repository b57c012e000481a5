/*
 * Writes geometry to JSON files under a relative Drawing folder so it can be inspected. Point
 * lists go to EvacuationPath.json, curves to Segment3ds.json, and lists of curve groups to
 * ListSegment3ds.json. Point and 2D curve inputs are lifted to 3D curves through LineUtils before
 * they reach the segment writers. Each writer creates the folder if needed and overwrites its
 * fixed file on every call, so only the data from the latest call of each kind survives.
 */
using Newtonsoft.Json;
using FENBEVO.GeomAlgoWrapper;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
    public class DrawPath
    {
        /// <summary>
        /// The path is relative, so it resolves against the process's current working directory,
        /// not the executable's location.
        /// </summary>
        public static string saveFolder = @".\Drawing";

        public class EvacuationPathModel
        {
            [JsonProperty("path")]
            public List<Point2d> Path { set; get; }
            [JsonProperty("safedoorLoc")]
            public List<Point2d> SafedoorLocation { set; get; }
        }

        /// <summary>
        /// An empty path writes nothing. With endPoint true the first point is stored as the door
        /// location, otherwise the last one; for a path [A, B, C] that is A or C.
        /// </summary>
        public static void SavePath(List<Point2d> path, bool endPoint = true)
        {
            if (path.Any())
            {
                if (endPoint)
                {
                    SaveEvacuationPath(path, new List<Point2d> { path.First() });
                }
                else
                {
                    SaveEvacuationPath(path, new List<Point2d> { path.Last() });
                }
            }
        }

        /// <summary>
        /// The points go only into the door-location list, and the path list is written empty.
        /// </summary>
        public static void SavePoints(List<Point2d> points)
        {
            SaveEvacuationPath(new List<Point2d>(), points);
        }

        public static void SavePoints2Segs(List<Point2d> points)
        {
            // The points become 2D segments through IDBGeometryUtils, and each segment is lifted
            // to 3D before the segment writer runs.
            var segs = IDBGeometryUtils.Point2dsToSegment2ds(points);
            SaveSegment3ds(segs.ConvertAll<ICurve3d>(o => LineUtils.To3d(o)));
        }

        /// <summary>
        /// Each inner list becomes its own Segment3dsModel entry in the output array, so the file
        /// keeps the grouping of the input.
        /// </summary>
        public static void SaveListPoints2Segs(List<List<Point2d>> points)
        {
            var curve3ds = new List<List<ICurve3d>>();
            points.ForEach(p =>
            {
                var segs = IDBGeometryUtils.Point2dsToSegment2ds(p);
                curve3ds.Add(segs.ConvertAll<ICurve3d>(o => LineUtils.To3d(o)));
            });
            SaveListSegment3ds(curve3ds);
        }

        public static void SaveEvacuationPath(List<Point2d> pt2ds, List<Point2d> safedoorLoc)
        {
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            var saveFile = Path.Combine(saveFolder, "EvacuationPath.json");
            var model = new EvacuationPathModel
            {
                Path = pt2ds,
                SafedoorLocation = safedoorLoc
            };
            var json = JsonConvert.SerializeObject(model, Formatting.Indented);
            File.WriteAllText(saveFile, json);
        }

        /// <summary>
        /// Arcs are approximated by two chords, start to midpoint and end to midpoint. Curve types
        /// other than Segment2d and Arc2d are dropped without notice.
        /// </summary>
        public static void SaveICurve2ds(List<ICurve2d> curve2ds)
        {
            List<ICurve3d> curve3ds = new List<ICurve3d>();
            foreach (var curve in curve2ds)
            {
                if (curve is Segment2d segment)
                {
                    curve3ds.Add(LineUtils.To3d(segment));
                }
                else if (curve is Arc2d arc)
                {
                    Segment2d seg11 = new Segment2d(arc.GetStartPoint(), arc.GetMidPoint());
                    Segment2d seg22 = new Segment2d(arc.GetEndPoint(), arc.GetMidPoint());

                    curve3ds.Add(LineUtils.To3d(seg11));
                    curve3ds.Add(LineUtils.To3d(seg22));
                }
            }
            SaveSegment3ds(curve3ds);
        }

        /// <summary>
        /// SaveSegment3ds writes one of these as a single object, and SaveListSegment3ds writes an
        /// array of them.
        /// </summary>
        public class Segment3dsModel
        {
            [JsonProperty("Segment3ds")]
            public List<ICurve3d> Curve3ds { set; get; }
        }

        public static void SaveSegment3ds(List<ICurve3d> curve3ds)
        {
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            var saveFile = Path.Combine(saveFolder, "Segment3ds.json");
            var model = new Segment3dsModel
            {
                Curve3ds = curve3ds
            };
            var json = JsonConvert.SerializeObject(model, Formatting.Indented);
            File.WriteAllText(saveFile, json);
        }

        public static void SaveListSegment3ds(List<List<ICurve3d>> curve3ds)
        {
            if (!Directory.Exists(saveFolder))
            {
                Directory.CreateDirectory(saveFolder);
            }
            var saveFile = Path.Combine(saveFolder, "ListSegment3ds.json");

            var outData = new List<Segment3dsModel>();

            curve3ds.ForEach(o => outData.Add(new Segment3dsModel
            {
                Curve3ds = o
            }));
            var json = JsonConvert.SerializeObject(outData, Formatting.Indented);
            File.WriteAllText(saveFile, json);
        }
    }
}
