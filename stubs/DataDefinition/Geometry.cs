// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the meshes that model
// elements name by their GeometryId.
namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>A triangle mesh: coordinates, triangle corner indices and normals as JSON text.</summary>
    public class Geometry : IDBObject
    {
        public string Vertices { get; set; }

        public string VertexIndexes { get; set; }

        public string Normals { get; set; }

        public string NormalIndexes { get; set; }
    }
}
