// Stand-in for the model-checking platform (FENBEVO.IDBModel.DataDefinition): the bases of the
// building model's elements, as the model file carries them, and their answers about storeys and
// rooms (read from the loaded model, GlobalDataFilter._data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBCommon;
using Newtonsoft.Json;

namespace FENBEVO.IDBModel.DataDefinition
{
    /// <summary>An element with geometry, placed on a storey.</summary>
    public class GraphicElement : IDBRoot
    {
        public string Name { get; set; }

        public long? StoreyId { get; set; }

        public string StoreyName { get; set; }

        public string TypeName { get; set; }

        /// <summary>The element's location: a point "(x,y,z)" or a segment.</summary>
        public string StrLocation { get; set; }

        /// <summary>The element's outline: JSON text of loops of IDBLine/IDBArc curves.</summary>
        public string BoundaryLoops { get; set; }

        /// <summary>The id of the element's mesh, if it has one.</summary>
        public long? GeometryId { get; set; }

        /// <summary>
        /// The placement of the element's mesh: JSON array of 16 numbers, the axes x, y, z at 0-2,
        /// 4-6, 8-10 and the translation at 12-14; none means the mesh is placed as it is.
        /// </summary>
        public string Transformer { get; set; }

        public override string GetDisplayName()
        {
            return string.IsNullOrEmpty(Name) ? UserLabel : Name;
        }

        /// <summary>The storey the element stands on, from the loaded model.</summary>
        public Storey GetStorey()
        {
            return GlobalDataFilter._data?.Get<Storey>().FirstOrDefault(s => s.Id == StoreyId);
        }

        public bool IsOnStorey(Storey storey)
        {
            return storey != null && storey.Id == StoreyId;
        }

        public bool IsSameStorey(GraphicElement other)
        {
            return other != null && other.StoreyId == StoreyId;
        }

        /// <summary>Whether this element's storey lies below the other element's storey.</summary>
        public bool IsBelowStorey(GraphicElement other)
        {
            var own = GetStorey();
            var theirs = other?.GetStorey();
            return own != null && theirs != null && own.IsBelowStorey(theirs);
        }

        /// <summary>The storey's number (negative underground), or null when the storey is unknown.</summary>
        public int? GetStoreyNo()
        {
            return GetStorey()?.StoreyNo;
        }

        public bool IsUndergroundStorey()
        {
            return GetStorey()?.IsUndergroundStorey() ?? false;
        }

        /// <summary>The outline's loops of curves; none when the element has no outline.</summary>
        public List<List<IDBCurve>> GetBoundaryLoops()
        {
            return string.IsNullOrEmpty(BoundaryLoops)
                ? new List<List<IDBCurve>>()
                : JsonConvert.DeserializeObject<List<List<IDBCurve>>>(BoundaryLoops);
        }

        /// <summary>The points of the outline's curves and of the location.</summary>
        public List<Point3d> GetVertices()
        {
            var points = GetBoundaryLoops().SelectMany(loop => loop).SelectMany(c => c.GetPoints()).ToList();
            points.AddRange(ToLocationPoints(StrLocation));
            return points.Distinct().ToList();
        }

        /// <summary>
        /// The box around the element's points and its mesh. An element given only in plan reaches
        /// from its storey's elevation to the storey's top. Null when the element has no points.
        /// </summary>
        public BoundingBox3d GetBoundingBox()
        {
            var points = GetVertices();
            points.AddRange(GetMeshPoints());
            if (points.Count == 0)
            {
                return null;
            }
            var box = new BoundingBox3d(points);
            var storey = GetStorey();
            if (storey != null && box.Max.Z - box.Min.Z < 1e-6)
            {
                box.Add(new Point3d(box.Min.X, box.Min.Y, storey.Elevation));
                box.Add(new Point3d(box.Max.X, box.Max.Y, storey.Elevation + storey.Height));
            }
            return box;
        }

        /// <summary>The vertices of the element's mesh in the model, placed by its Transformer.</summary>
        private List<Point3d> GetMeshPoints()
        {
            var points = new List<Point3d>();
            Geometry mesh = null;
            if (!GeometryId.HasValue || GlobalDataFilter._data?.GetDict<Geometry>().TryGetValue(GeometryId.Value, out mesh) != true || string.IsNullOrEmpty(mesh.Vertices))
            {
                return points;
            }
            var xyz = JsonConvert.DeserializeObject<List<double>>(mesh.Vertices);
            var m = string.IsNullOrEmpty(Transformer)
                ? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }
                : JsonConvert.DeserializeObject<double[]>(Transformer);
            for (int i = 0; i + 2 < xyz.Count; i += 3)
            {
                double x = xyz[i], y = xyz[i + 1], z = xyz[i + 2];
                points.Add(new Point3d(m[0] * x + m[4] * y + m[8] * z + m[12], m[1] * x + m[5] * y + m[9] * z + m[13], m[2] * x + m[6] * y + m[10] * z + m[14]));
            }
            return points;
        }

        /// <summary>The points of a location string "(x,y,z),(x,y,z),...".</summary>
        public static List<Point3d> ToLocationPoints(string location)
        {
            var values = (location ?? string.Empty)
                .Split(new[] { ',', '(', ')', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture))
                .ToList();
            var points = new List<Point3d>();
            for (int i = 0; i + 2 < values.Count; i += 3)
            {
                points.Add(new Point3d(values[i], values[i + 1], values[i + 2]));
            }
            return points;
        }

        /// <summary>The value of the named property, or null when the element has none.</summary>
        public object GetPropertyValue(string name)
        {
            return GetType().GetProperty(name)?.GetValue(this);
        }
    }

    /// <summary>An element without geometry.</summary>
    public class NonGraphicElement : IDBRoot
    {
    }

    /// <summary>An element placed in a room (furniture, fittings, ...).</summary>
    public class GraphicComponent : GraphicElement
    {
        public long RoomId { get; set; }
    }

    /// <summary>An element that belongs to a host element (a stair's step, a wall's railing, ...).</summary>
    public class HostedElement : GraphicElement
    {
        public long? HostId { get; set; }

        public long? RoomId { get; set; }
    }

    /// <summary>An element that lies between two rooms (doors, windows, ...).</summary>
    public class RoomSideGraphicElement : GraphicComponent
    {
        public long? FromRoomId { get; set; }

        public long? ToRoomId { get; set; }

        /// <summary>Whether the element lies in the building's outer shell.</summary>
        public bool IsShell { get; set; }

        public bool IsFromSpace(Space space)
        {
            return space != null && FromRoomId == space.Id;
        }

        public bool IsToSpace(Space space)
        {
            return space != null && ToRoomId == space.Id;
        }

        public bool ConnectToSpace(Space space)
        {
            return IsFromSpace(space) || IsToSpace(space);
        }

        /// <summary>Whether both elements open onto one and the same room.</summary>
        public bool ConnectToSameSpace(RoomSideGraphicElement other)
        {
            var own = new[] { FromRoomId, ToRoomId }.Where(id => id.HasValue);
            return other != null && own.Any(id => id == other.FromRoomId || id == other.ToRoomId);
        }

        public bool RoomIdBothValid()
        {
            return FromRoomId.HasValue && ToRoomId.HasValue;
        }

        public bool RoomIdBothInvalid()
        {
            return !FromRoomId.HasValue && !ToRoomId.HasValue;
        }

        /// <summary>Whether the element connects the room with nothing but the outside.</summary>
        public bool IsOutOfSpace(Space space)
        {
            return ConnectToSpace(space) && !RoomIdBothValid();
        }
    }

    /// <summary>An element made of other elements (a curtain wall, ...).</summary>
    public class ComplexElement : GraphicElement
    {
        /// <summary>
        /// The meshes of the parts, each placed by its Transformer, as one mesh. False when no
        /// part has a mesh among <paramref name="geometries"/>.
        /// </summary>
        public bool GetCombinedGeometry(Dictionary<long, Geometry> geometries, IEnumerable<Proxy> parts, out GeometryMeshInfo mesh)
        {
            mesh = new GeometryMeshInfo
            {
                Vertices = new List<double>(),
                VertexIndices = new List<int>(),
                Normals = new List<double>(),
                NormalIndices = new List<int>(),
            };
            foreach (var part in parts)
            {
                if (!part.GeometryId.HasValue || !geometries.TryGetValue(part.GeometryId.Value, out var geometry))
                {
                    continue;
                }
                var m = string.IsNullOrEmpty(part.Transformer)
                    ? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }
                    : JsonConvert.DeserializeObject<double[]>(part.Transformer);
                int vertexOffset = mesh.Vertices.Count / 3;
                int normalOffset = mesh.Normals.Count / 3;
                mesh.Vertices.AddRange(Place(Read<double>(geometry.Vertices), m, true));
                mesh.Normals.AddRange(Place(Read<double>(geometry.Normals), m, false));
                mesh.VertexIndices.AddRange(Read<int>(geometry.VertexIndexes).Select(i => i + vertexOffset));
                mesh.NormalIndices.AddRange(Read<int>(geometry.NormalIndexes).Select(i => i + normalOffset));
            }
            return mesh.VertexIndices.Count > 0;
        }

        private static List<T> Read<T>(string json)
        {
            return string.IsNullOrEmpty(json) ? new List<T>() : JsonConvert.DeserializeObject<List<T>>(json);
        }

        /// <summary>x, y, z triples through the matrix; vectors (normals) without the translation.</summary>
        private static IEnumerable<double> Place(List<double> xyz, double[] m, bool translate)
        {
            double t = translate ? 1 : 0;
            for (int i = 0; i + 2 < xyz.Count; i += 3)
            {
                double x = xyz[i], y = xyz[i + 1], z = xyz[i + 2];
                yield return m[0] * x + m[4] * y + m[8] * z + m[12] * t;
                yield return m[1] * x + m[5] * y + m[9] * z + m[13] * t;
                yield return m[2] * x + m[6] * y + m[10] * z + m[14] * t;
            }
        }
    }

    /// <summary>Links a complex element to one of its parts.</summary>
    public class ComplexRelation : NonGraphicElement
    {
        public long ParentId { get; set; }

        public long ChildId { get; set; }
    }

    /// <summary>An element of a kind the model has no class for (canopy, mailbox, barrier gate, ...).</summary>
    public class Proxy : GraphicElement
    {
    }

    /// <summary>A module of the building (a prefabricated unit, ...).</summary>
    public class Module : GraphicElement
    {
    }

    /// <summary>The formwork of a storey: its outline as JSON.</summary>
    public class FormworkConstruction : NonGraphicElement
    {
        public long? StoreyId { get; set; }

        public Newtonsoft.Json.Linq.JArray Outline { get; set; }
    }

    /// <summary>A deformation joint of the building.</summary>
    public class DeformationJoint : GraphicElement
    {
    }
}
