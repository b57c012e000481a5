/*
 * Parses a JSON array of 16 numbers as a 4x4 affine matrix and applies it to points and vectors.
 * Null or empty text means identity, and any other text must parse to exactly 16 values. The array
 * is read column by column: indices 0–2, 4–6 and 8–10 are the axes and 12–14 the translation, and
 * the bottom row is never read. Points get the translation added and vectors do not. The methods
 * ending in "ed" return new values, while the ref methods overwrite their argument.
 */
using FENBEVO.GeomAlgoWrapper;

namespace FENBEVO.IDBAlgorithm.GeomAlgo
{
    // 图元的transform矩阵,矩阵规格4*4，排列如左上矩阵，平移向量在最后一列，实际使用时相乘后组件需要重新规格化
    // |x.x  y.x  z.x  t.x|  
    // |x.y  y.y  z.y  t.y| 
    // |x.z  y.z  z.z  t.z| 
    // |0     0     0   1 |  
    public class Transform
    {
        private Point3d x, y, z;
        private Vector3d translation;
        private double[] values = null;
        public bool isValid { get; }
        public bool isIdentity { get; }
        public Transform(string strTransform)
        {
            // isValid stays false when the JSON fails to parse or has a length other than 16. In
            // that case the axis and translation fields are left at their defaults.
            isValid = false;
            if (string.IsNullOrEmpty(strTransform))
            {
                isValid = true;
                isIdentity = true;
                values = new double[] {1, 0, 0, 0,
                                       0, 1, 0, 0,
                                       0, 0, 1, 0,
                                       0, 0, 0, 1 };
            }
            else if (JsonConverter.ConvertFromJsonString<double[]>(strTransform, out values) && values.Length == 16)
            {
                isValid = true;
                isIdentity = true;
                for (int i = 0; i < 16; i++)
                {
                    // Indices divisible by 5 (0, 5, 10, 15) form the diagonal and must equal
                    // exactly 1, and all others must equal exactly 0. For example, a value of 1 at
                    // index 12 makes isIdentity false.
                    int condition = (i % 5 != 0) ? 0 : 1;
                    if (values[i] != condition)
                    {
                        isIdentity = false;
                        break;
                    }
                }
            }
            if (isValid)
            {
                x = new Point3d(values[0], values[1], values[2]);
                y = new Point3d(values[4], values[5], values[6]);
                z = new Point3d(values[8], values[9], values[10]);
                translation = new Vector3d(values[12], values[13], values[14]);
            }
        }
        public Point3d OfPointed(Point3d p)
        {
            // Each output coordinate is a row of the matrix times (p, 1), so the translation is
            // added once. With identity axes and translation (10, 0, 0), the point (1, 2, 3) maps
            // to (11, 2, 3).
            double x = this.x.X * p.X + this.y.X * p.Y + this.z.X * p.Z + translation.X;
            double y = this.x.Y * p.X + this.y.Y * p.Y + this.z.Y * p.Z + translation.Y;
            double z = this.x.Z * p.X + this.y.Z * p.Y + this.z.Z * p.Z + translation.Z;
            return new Point3d(x, y, z);
        }
        public void OfPoint(ref Point3d p)
        {
            double x = this.x.X * p.X + this.y.X * p.Y + this.z.X * p.Z + translation.X;
            double y = this.x.Y * p.X + this.y.Y * p.Y + this.z.Y * p.Z + translation.Y;
            double z = this.x.Z * p.X + this.y.Z * p.Y + this.z.Z * p.Z + translation.Z;
            p.X = x; p.Y = y; p.Z = z;
        }
        public Vector3d OfVectored(Vector3d v)
        {
            // Only the 3x3 part is applied, so a pure translation leaves a vector unchanged.
            double x = this.x.X * v.X + this.y.X * v.Y + this.z.X * v.Z;
            double y = this.x.Y * v.X + this.y.Y * v.Y + this.z.Y * v.Z;
            double z = this.x.Z * v.X + this.y.Z * v.Y + this.z.Z * v.Z;
            return new Vector3d(x, y, z);
        }
        public void OfVector(ref Vector3d v)
        {
            double x = this.x.X * v.X + this.y.X * v.Y + this.z.X * v.Z;
            double y = this.x.Y * v.X + this.y.Y * v.Y + this.z.Y * v.Z;
            double z = this.x.Z * v.X + this.y.Z * v.Y + this.z.Z * v.Z;
            v.X = x; v.Y = y; v.Z = z;
        }
    }
}
