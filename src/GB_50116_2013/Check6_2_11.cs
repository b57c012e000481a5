using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using FENBEVO.IDBModel.DataDefinition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm.GB_50116_2013
{
    /// <summary>
    /// Checks that a point-type detector's tilt, taken from the slope of the host face containing
    /// it, is not over 45°.
    /// </summary>
    [ClauseIndex(Number = "GB 50116-2013-6.2.11")]
    public class Check6_2_11 : ClauseInspector
    {
        public override object Inspect(IDataFilter _data, InspectRule _rule)
        {
            var pointFireSensors = _data.Get<FireSensor>().FindAll(o => o.SensorDeviceType == SensorDeviceType.PointTypeFireDetector);

            if(!pointFireSensors.Any())
            {
                return null;
            }

            var hostObjs = new List<GraphicElement>();
            hostObjs.AddRange(_data.Get<Slab>());
            hostObjs.AddRange(_data.Get<Roof>());
            hostObjs.AddRange(_data.Get<Ceiling>());
            // With no slab, roof or ceiling there is nothing to host a detector, and null is
            // returned.
            if(!hostObjs.Any())
            {
                return null;
            }

            var maxAngle = 45;
            var res = new IssueDic();
            var rightDes = new Description($"点型探测器宜水平安装。当倾斜安装时，倾斜角不应大于{maxAngle}°");

            foreach (var fireSensor in pointFireSensors)
            {
                var host = hostObjs.Find(o => o.Id == fireSensor.HostId);

                // Detectors whose host is not one of these elements, or has invalid geometry, are
                // skipped without a report.
                if(host == null)
                {
                    continue;
                }

                var gem = new IDBGeometry(host);
                if(!gem.IsVaild)
                {
                    continue;
                }

                var lists = IDBGeometryUtils.GetSurfaceVertices3dList(gem, Vector3d.BasisZ * -1);
                var ele3Ds = new List<GraphicElement> { host };

                var point = JsonConverter.ToPoint3d(fireSensor.StrLocation).Value;

                // Each downward-facing face containing the detector is tested, so one detector can
                // be reported more than once.
                foreach(var list in lists)
                {
                    if(GetPointInVertice3dSlopeAngle(point, list, out double angle))
                    {
                        // Exactly 45° passes; the angle is rounded to one decimal before this
                        // comparison.
                        if(angle > maxAngle)
                        {
                            var wrongDes = new Description($"当点型探测器倾斜安装时，安装角度为" + angle + $"°，大于" + maxAngle + "°", true);
                            var component = IssueModelUtils.GetComponent(fireSensor, wrongDes, ele3Ds);
                            res.AddComponent(new IssueCaseInfo("2", rightDes), component);
                        }
                    }
                }

            }

            return new IssueModel(res);
        }

        /// <summary>
        /// Gives the slope of the face holding the point from three of its vertices by Z: the highest
        /// and the two lowest, or, when the two highest are nearer in height than the two lowest,
        /// the lowest and the two highest. The lone vertex is projected in plan onto the line
        /// through the pair, and the angle is asin of the height difference over the 3D distance.
        /// Example: a drop of 1 over a distance of 2 gives 30°. Returns false when the point is
        /// outside the face or the projection fails.
        /// </summary>
        private bool GetPointInVertice3dSlopeAngle(Point3d targetPt, List<Segment3d> verticeSeg3ds, out double angle)
        {
            angle = 0.0;

            var vertice3dPts = new List<Point3d>();
            verticeSeg3ds.ForEach(o => vertice3dPts.Add(o.StartPoint));

            if (!CurveUtils.IsPointInPolygon(targetPt, vertice3dPts))
            {
                return false;
            }

            var temps = vertice3dPts.OrderByDescending(x => x.Z).ToList();
            temps = temps[0].Z - temps[1].Z < temps[temps.Count - 2].Z - temps[temps.Count - 1].Z
                ? new List<Point3d> { temps[temps.Count - 1], temps[0], temps[1] }
                : new List<Point3d> { temps[0], temps[temps.Count - 2], temps[temps.Count - 1] };

            var minDisProjectVerticeV2d = new Extrema2dPoint2Curve(LineUtils.To2d(new Segment3d(temps[1], temps[2])));
            minDisProjectVerticeV2d.Perform(Point3dUtils.To2d(temps[0]));

            if (minDisProjectVerticeV2d.NbExt() == 0)
            {
                return false;
            }

            var ptV2d = minDisProjectVerticeV2d.Point(0);

            var disV2d = ptV2d.Distance(Point3dUtils.To2d(temps[1]));
            var disV2d2 = ptV2d.Distance(Point3dUtils.To2d(temps[2]));

            // The Z of the projected point is interpolated between the pair's two vertices in
            // proportion to the plan distances.
            var disToPtV3d = disV2d / (disV2d + disV2d2) * (temps[1].Z - temps[2].Z) + temps[2].Z;

            var targetProjectPt = Point2dUtils.To3d(ptV2d, disToPtV3d);
            var dis = temps[0].Distance(targetProjectPt);

            var verticalDis = Math.Abs(temps[0].Z - targetProjectPt.Z);
            angle = UnitUtils.RoundAwayFromZero(Math.Asin(verticalDis / dis) / Math.PI * 180, 1);
            return true;
        }
    }
}
