// Replacement for the platform's geometry library (FENBEVO.GeomAlgoWrapper): triangle mesh data
// as the model stores it (flat coordinate and index lists).
using System.Collections.Generic;
using FENBEVO.IDBModel.DataDefinition;

namespace FENBEVO.GeomAlgoWrapper
{
    /// <summary>A mesh in the model: JSON arrays of x, y, z triples and of triangle indices.</summary>
    public class Geometry : IDBObject
    {
        public string Vertices { get; set; }

        public string VertexIndexes { get; set; }

        public string Normals { get; set; }

        public string NormalIndexes { get; set; }
    }

    public class GeometryMeshInfo
    {
        public List<double> Vertices { get; set; }

        public List<int> VertexIndices { get; set; }

        public List<double> Normals { get; set; }

        public List<int> NormalIndices { get; set; }
    }
}
