/*
 * Models a cubic Hermite curve through 3D control points, with one polynomial segment for each
 * adjacent pair, each fixed by its end points and end tangents. Every tangent is divided by the
 * control point count before its segment is built. A global parameter picks a segment by its
 * integer part and a local t by its fraction. A normalized parameter in 0..1 is first scaled by
 * the last point index. Lengths are sums of chords sampled along each segment, and slope,
 * curvature and turning angle come from segment derivatives.
 */
using FENBEVO.GeomAlgoWrapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENBEVO.IDBAlgorithm
{
	public struct HermiteSplineSegment
	{
		public HermiteSplineSegment(Point3d start, Point3d end, Vector3d startTangent, Vector3d endTangent)
		{
			var p1 = Point3dUtils.ToVector(start);
			var p2 = Point3dUtils.ToVector(end);

			// These are power-basis coefficients of the Hermite form: Evaluate gives p1 at t=0 and
			// p2 at t=1, and the derivative equals startTangent at 0 and endTangent at 1.
			A = p1 * 2 - p2 * 2 + startTangent + endTangent;
			B = p1 * -3 + p2 * 3 + startTangent * -2 - endTangent;
			C = startTangent;
			D = p1;
		}

		public Point3d Evaluate(double t)
		{
			var pnt = A * Math.Pow(t, 3) + B * Math.Pow(t, 2) + C * t + D;
			return new Point3d(pnt.X, pnt.Y, pnt.Z);
		}

		public Vector3d ComputeDerivative(double t)
		{
			return A * 3 * Math.Pow(t, 2) + B * 2 * t + C;
		}

		public Vector3d ComputeSecondDerivative(double t)
		{
			return A * 6 * t + B * 2;
		}

		public double ComputeLength(double step = 0.001)
		{
			double length = 0;
			// Approximates arc length by summing about 1/step chords between successive samples; a
			// chord is never longer than its arc, so a coarser step gives a shorter result.
			for (double t = 0; t <= 1 - step; t += step)
			{
				var p0 = Evaluate(t);
				var p1 = Evaluate(t + step);
				length += p0.Distance(p1);
			}
			return length;
		}

		public double ComputeLength2d(double step = 0.001)
		{
			double length = 0;
			for (double t = 0; t <= 1 - step; t += step)
			{
				// This is the same chord sum after each sample is reduced to 2D, giving the length
				// of the flattened curve.
				var p0 = Evaluate(t).To2d();
				var p1 = Evaluate(t + step).To2d();
				length += p0.Distance(p1);
			}
			return length;
		}

		public Point3d GetStartPoint()
		{
			return Evaluate(0);
		}

		public Point3d GetEndPoint()
		{
			return Evaluate(1);
		}

		public double ComputeCurvature(double t)
		{
			var dt = ComputeDerivative(t);
			var dt_len = dt.Length;
			var dtt = ComputeSecondDerivative(t);
			var dtt_len = dtt.Length;

			// Computes sqrt(|r'|²|r''|² − (r'·r'')²) / |r'|³, which equals |r'×r''| / |r'|³; a
			// zero first derivative makes the denominator zero.
			return Math.Sqrt(Math.Pow(dt_len, 2) * Math.Pow(dtt_len, 2) - Math.Pow(dt.Dot(dtt), 2)) / Math.Pow(dt_len, 3); 
		}

		public double ComputeCurvature(double t, Vector3d normal)
		{
			// Applies the same formula after both derivatives have passed through ProjectOnToPlane
			// with the given normal.
			var dt = ComputeDerivative(t).ProjectOnToPlane(normal);
			var dt_len = dt.Length;
			var dtt = ComputeSecondDerivative(t).ProjectOnToPlane(normal);
			var dtt_len = dtt.Length;

			return Math.Sqrt(Math.Pow(dt_len, 2) * Math.Pow(dtt_len, 2) - Math.Pow(dt.Dot(dtt), 2)) / Math.Pow(dt_len, 3);
		}

		private Vector3d A;
		private Vector3d B;
		private Vector3d C;
		private Vector3d D;
	}

	public class HermiteSpline
	{
		public HermiteSpline(List<Point3d> ControlPoints, List<Vector3d> Tangents, List<double> Parameters)
		{
			this.ControlPoints = ControlPoints;
			this.Tangents = Tangents;
			this.Parameters = Parameters;
			CurveSegments = new List<HermiteSplineSegment>();
			var num = ControlPoints.Count;
			for (int i = 0; i < num - 1; i++)
			{
				var p0 = ControlPoints[i];
				var p1 = ControlPoints[i + 1];
				// The tangents are divided by the number of control points, not by the number of
				// segments; with 5 points, a tangent (10,0,0) becomes (2,0,0).
				var t0 = Tangents[i] / (double)num;
				var t1 = Tangents[i + 1] / (double)num;
				CurveSegments.Add(new HermiteSplineSegment(p0, p1, t0, t1));
			}
		}

		public double ComputeAverageSlope()
		{
			var start = ControlPoints.First();
			var end = ControlPoints.Last();
			var zDif = Math.Abs(start.Z - end.Z);
			// Gives the vertical difference between the end points per unit of 3D length; ends at
			// Z 0 and 3 on a curve of length 10 give 0.3.
			return zDif / ComputeLength();
		}

		public double ComputeSlope(double normalizedParameter)
		{
			var dt = ComputeDerivative(normalizedParameter);
			var xyDist = Math.Sqrt(Math.Pow(dt.X, 2) + Math.Pow(dt.Y, 2));
			// Computes rise over run of the local derivative: a tangent (3,4,5) gives 5/5 = 1, and
			// a vertical tangent makes the run zero.
			return Math.Abs(dt.Z) / xyDist;
		}

		/// <summary>
		/// The integer part picks the segment and the fraction is the local t; parameter 2.25 uses
		/// segment 2 at t = 0.25. The parameter equal to the last point index is taken as the end
		/// of the last segment.
		/// </summary>
		public Point3d Evaluate(double parameter)
		{
			var left = Math.Min((int)Math.Floor(parameter), CurveSegments.Count - 1);
			var t = parameter - left;
			return Evaluate(left, t);
		}

		public Point3d EvaluateNorm(double normalizedParameter)
		{
			// Scales 0..1 to 0..last index; with 5 points, 0.5 becomes 2.0, the start of segment
			// 2.
			var parameter = normalizedParameter * (ControlPoints.Count - 1);
			return Evaluate(parameter);
		}

		public Vector3d ComputeDerivative(double normalizedParameter)
		{
			var parameter = normalizedParameter * (ControlPoints.Count - 1);
			// The result is the derivative with respect to the local segment t; it is not rescaled
			// to the normalized parameter.
			var left = Math.Min((int)Math.Floor(parameter), CurveSegments.Count - 1);
			var t = parameter - left;
			return ComputeDerivative(left, t);
		}

		public double ComputeLength()
		{
			return CurveSegments.Sum(c => c.ComputeLength());
		}

		public double ComputeLength2d()
		{
			return CurveSegments.Sum(c => c.ComputeLength2d());
		}

		public double ComputeTurningAngle()
		{ 
			var tangent1 = Tangents.First();
			if (tangent1.Z < 0)
			{
				tangent1 *= -1.0;
			}
			var tangent2 = Tangents.Last();
			if (tangent2.Z < 0)
			{
				tangent2 *= -1.0;
			}
			var tangentMid = ComputeDerivative(0.5);
			if (tangentMid.Z < 0)
			{
				tangentMid *= -1.0;
			}
			// The tangents were flipped upward so that direction reversal does not count as
			// turning, and angles are measured about +Z. If the midpoint tangent lies more than
			// 90° from the start tangent, the turn is taken as 2π minus the end angle.
			var angle1 = tangent1.AngleOnPlaneTo(tangent2, Vector3d.BasisZ);
			var angle2 = tangent1.AngleOnPlaneTo(tangentMid, Vector3d.BasisZ);
			return angle2 > Math.PI / 2 ? 2 * Math.PI - angle1 : angle1;
		}

		private Point3d Evaluate(int index, double t)
		{
			return CurveSegments[index].Evaluate(t);
		}

		private Vector3d ComputeDerivative(int index, double t)
		{
			return CurveSegments[index].ComputeDerivative(t);
		}

		public List<Point3d> ControlPoints { get; }
		public List<Vector3d> Tangents { get; }
		public List<double> Parameters { get; }

		private List<HermiteSplineSegment> CurveSegments;
	}
}
