// Replacement for the platform's geometry library (FENBEVO.GeomAlgoWrapper): triangle mesh data
// as the model stores it (flat coordinate and index lists).
using System.Collections.Generic;

namespace FENBEVO.GeomAlgoWrapper
{
    /// <summary>A mesh as lists of x, y, z triples and of triangle indices.</summary>
    public class GeometryMeshInfo
    {
        public List<double> Vertices { get; set; }

        public List<int> VertexIndices { get; set; }

        public List<double> Normals { get; set; }

        public List<int> NormalIndices { get; set; }
    }
}
