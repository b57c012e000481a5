/*
 * Holds a triangle mesh as flat lists of points and normals plus separate index lists. It can be
 * built from given lists, from JSON strings on a stored geometry, or from already-parsed mesh
 * info. JSON coordinate arrays are read three numbers at a time into points or vectors. When a
 * conversion reports failure, the result is an empty list rather than an exception. Transform maps
 * every point and normal into new lists but hands the same index list objects to the new mesh.
 */
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.GeomAlgo;

namespace FENBEVO.IDBAlgorithm
{
	public class GeometryMesh
	{
		public List<Point3d> Vertices { get; private set; }
		public List<Vector3d> Normals { get; private set; }
		public List<int> VertexIndices { get; private set; }
		public List<int> NormalIndices { get; private set; }

		public GeometryMesh(List<Point3d> vertices, List<int> vertexIndices, List<Vector3d> normals, List<int> normalIndices)
		{
			Vertices = vertices;
			VertexIndices = vertexIndices;
			Normals = normals;
			NormalIndices = normalIndices;
		}

		public GeometryMesh(Geometry geometry)
		{
			Vertices = GetVertices(geometry.Vertices);
			VertexIndices = ParseIndices(geometry.VertexIndexes);
			Normals = GetNormals(geometry.Normals);
			NormalIndices = ParseIndices(geometry.NormalIndexes);
		}

		public GeometryMesh(GeometryMeshInfo geometryMeshInfo)
		{
			Vertices = GetVertices(geometryMeshInfo.Vertices);
			VertexIndices = geometryMeshInfo.VertexIndices;
			Normals = GetNormals(geometryMeshInfo.Normals);
			NormalIndices = geometryMeshInfo.NormalIndices;
		}

		/// <summary>
		/// The index lists are passed by reference, not copied, so changing them on the returned
		/// mesh also changes them on this one.
		/// </summary>
		public GeometryMesh Transform(FENBEVO.IDBAlgorithm.GeomAlgo.Transform transform)
		{
			var transformVertices = new List<Point3d>();
			Vertices.ForEach(e => transformVertices.Add(transform.OfPointed(e)));
			var transformNormals = new List<Vector3d>();
			Normals.ForEach(e => transformNormals.Add(transform.OfVectored(e)));
			return new GeometryMesh(transformVertices, VertexIndices, transformNormals, NormalIndices);
		}

		private List<Point3d> GetVertices(string verticesString)
		{
			if (!JsonConverter.ConvertFromJsonString<List<double>>(verticesString, out var coordList))
			{
				return new List<Point3d>();
			}
			return GetVertices(coordList);
		}

		private List<Point3d> GetVertices(List<double> coordList)
		{
			var result = new List<Point3d>();
			var count = coordList.Count();
			// The list must hold a multiple of three values, and each x, y, z triple becomes one
			// point; six values give two points.
			for (int i = 0; i < count; i += 3)
			{
				result.Add(new Point3d(coordList[i], coordList[i + 1], coordList[i + 2]));
			}
			return result;
		}

		private List<Vector3d> GetNormals(string normalsString)
		{
			if (!JsonConverter.ConvertFromJsonString<List<double>>(normalsString, out var normalList))
			{
				return new List<Vector3d>();
			}
			return GetNormals(normalList);
		}

		private List<Vector3d> GetNormals(List<double> normalList)
		{
			var result = new List<Vector3d>();
			var count = normalList.Count();
			// Uses the same triple grouping as the vertex reader: the values 0,0,1,1,0,0 give two
			// vectors, +Z and +X.
			for (int i = 0; i < count; i += 3)
			{
				result.Add(new Vector3d(normalList[i], normalList[i + 1], normalList[i + 2]));
			}
			return result;
		}

		private List<int> ParseIndices(string indicesString)
		{
			if (!JsonConverter.ConvertFromJsonString<List<int>>(indicesString, out var indices))
			{
				return new List<int>();
			}
			return indices;
		}
	}
}
