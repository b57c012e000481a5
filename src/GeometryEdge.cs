/*
 * Represents an undirected edge between two integer indices, treating (i, j) and (j, i) as equal
 * so edges can be deduplicated in hashed collections.
 */
namespace FENBEVO.IDBAlgorithm
{
    public class GeometryEdge : System.IEquatable<GeometryEdge>
    {
        public int i;
        public int j;

        public GeometryEdge(int i, int j)
        {
            this.i = i;
            this.j = j;
        }

        public bool Equals(GeometryEdge other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.i == this.i && other.j == this.j)
            {
                return true;
            }

            // A reversed pair is the same undirected edge.
            if (other.i == this.j && other.j == this.i)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GeometryEdge);
        }

        public override int GetHashCode()
        {
            // Symmetric in i and j so reversed edges hash alike, e.g. (2,3) and (3,2) both give
            // 2+3+2*3*5 = 35.
            return this.i.GetHashCode() + this.j.GetHashCode() + this.i * this.j * (this.i + this.j);
        }
    }

}
