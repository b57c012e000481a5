/*
 * Pairs an integer index with an optional 2D point; both can be changed after construction.
 */
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm
{
	public struct Curve2dIndexPoint
	{
		public Curve2dIndexPoint(int index, Point2d? pnt)
		{
			Index = index;
			Point = pnt;
		}

		public int Index { get; set; }
		public Point2d? Point { get; set; }
	}
}
