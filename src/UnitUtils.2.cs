using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.IDBAlgorithm
{
    /// <summary>
    /// 面积单位换算
    /// </summary>
    static partial class UnitUtils
    {
        /// <summary>
        /// Total area of the polygons, whose coordinates give areas in unit from, stated in unit to.
        /// </summary>
        public static double AreaUnitConvert(IEnumerable<IEnumerable<Point2d>> polygons, AreaUnit from, AreaUnit to)
        {
            double area = 0;
            foreach (var polygon in polygons)
            {
                var points = polygon.ToList();
                double twice = 0;
                // Shoelace formula; the sign depends on the winding, so each polygon counts as a
                // positive area.
                for (int i = 0; i < points.Count; i++)
                {
                    var p = points[i];
                    var q = points[(i + 1) % points.Count];
                    twice += p.X * q.Y - q.X * p.Y;
                }
                area += Math.Abs(twice) / 2;
            }
            return area * SquareMetres(from) / SquareMetres(to);
        }

        /// <summary>
        /// Square metres in one of the unit.
        /// </summary>
        private static double SquareMetres(AreaUnit unit)
        {
            switch (unit)
            {
                case AreaUnit.SM:
                    return 1;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit));
            }
        }
    }
}
