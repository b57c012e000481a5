/*
 * Wraps one graphic element's mesh, resolving it once per element id and caching the result in
 * static dictionaries shared by every instance until Destroy clears them. The constructor first
 * checks the element cache. Otherwise it either merges the meshes of a complex element's child
 * proxies, or builds the referenced geometry's mesh from a copied global geometry table and
 * transforms it by the element's matrix. The 3D box and the oriented minimum box are cached per
 * element id. Surface outlines and facing triangles are recomputed on each call, and the mesh
 * accessors need IsVaild to be true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENBEVO.IDBModel.DataDefinition;
using FENBEVO.IDBCommon;
using FENBEVO.GeomAlgoWrapper;
using FENBEVO.IDBAlgorithm.GeomAlgo;
#pragma warning disable
namespace FENBEVO.IDBAlgorithm
{
	public class IDBGeometry : GlobalDataFilter
	{
		public List<Point3d> Vertices { get { return ElementMesh.Vertices; } }
		public List<Vector3d> Normals { get { return ElementMesh.Normals; } }
		public List<int> VertexIndices { get { return ElementMesh.VertexIndices; } }
		public List<int> NormalIndices { get { return ElementMesh.NormalIndices; } }

		public bool IsVaild { get; set; }
		private long ElementId { get; set; }
		private GeometryMesh ElementMesh;

		private static Dictionary<long, Geometry> GeometryDic;
		private static Dictionary<long, GeometryMesh> GeometryMeshDic;
		private static Dictionary<long, GeometryMesh> ElementMeshDic;
		private static Dictionary<long, BoundingBox3d> BoundingBox3dDic;
		private static Dictionary<long, MinBoundingBox2d> OMBBDic;

		/// <summary>
		/// The field is taken by ref so it can be set to null, which makes the next constructor or
		/// getter rebuild it.
		/// </summary>
		private static void ClearDictionary<Key, Value>(ref Dictionary<Key, Value> dict)
		{
			if (dict != null)
			{
				dict.Clear();
				dict = null;
			}
		}
		public static void Destroy()
		{
			ClearDictionary(ref GeometryDic);
			ClearDictionary(ref GeometryMeshDic);
			ClearDictionary(ref ElementMeshDic);
			ClearDictionary(ref BoundingBox3dDic);
			ClearDictionary(ref OMBBDic);
		}

		public IDBGeometry(GraphicElement graphicElement)
		{
			IsVaild = false;
			if (graphicElement is null)
			{
				return;
			}
			ElementId = graphicElement.Id;
			// 从临时字典中查找
			if (ElementMeshDic is null)
			{
				// The first instance after start-up or Destroy creates the caches and copies the
				// global geometry table into a new dictionary; the lookup is skipped because the
				// cache is empty.
				ElementMeshDic = new Dictionary<long, GeometryMesh>();
				GeometryMeshDic = new Dictionary<long, GeometryMesh>();
				GeometryDic = new Dictionary<long, Geometry>(GlobalDataFilter._data.GetDict<Geometry>());
			}
			else
			if (ElementMeshDic.TryGetValue(ElementId, out ElementMesh))
			{
				// An element seen before reuses its mesh, already transformed, without touching
				// the geometry tables.
				IsVaild = true;
				return;
			}
			// 没有关联的几何体，可能是复合构件
			if (!graphicElement.GeometryId.HasValue)
			{
				if (graphicElement is ComplexElement complexElement)
				{
					var complexRelations = GlobalDataFilter._data.Get<ComplexRelation>().Where(x => x.ParentId == ElementId);
					if (graphicElement is CurtainWall)
					{
						// Curtain wall children whose UserLabel contains this text are left out of
						// the merge.
						complexRelations = complexRelations.Where(x => !x.UserLabel.Contains("幕墙竖梃"));
					}
					var childIds = complexRelations.Select(x => x.ChildId);
					if (!childIds.Any())
					{
						return;
					}
					var proxys = GlobalDataFilter._data.Get<Proxy>().Where(x => childIds.Contains(x.Id));
					// 子构件求并集
					if (complexElement.GetCombinedGeometry(GeometryDic, proxys, out var meshInfo))
					{
						// Only a successful merge is cached, so after a failed merge the next
						// instance for this element repeats the query.
						ElementMesh = new GeometryMesh(meshInfo);
						ElementMeshDic.Add(ElementId, ElementMesh);
						IsVaild = true;
					}
				}
				// An element with no geometry id that is not complex ends with IsVaild false.
				return;
			}
			//查询构件几何体，与几何对象进行矩阵变换
			var transform = new Transform(graphicElement.Transformer);
			if(!transform.isValid){
				return;
			}
			var id = graphicElement.GeometryId.Value;
			var hasValue = GeometryMeshDic.TryGetValue(id, out var geometryMesh);

			if (!hasValue)
			{
				if (!GeometryDic.TryGetValue(id, out var geometry))
				{
					return;
				}
				geometryMesh = new GeometryMesh(geometry);
			}
			// 四单位矩阵直接赋值，不作变换了
			if (transform.isIdentity)
			{
				if (!hasValue)
				{
					// Parsed meshes are stored by geometry id only on the identity path, so
					// geometry placed only with other transforms is parsed again for each element.
					GeometryMeshDic.Add(id, geometryMesh);
				}
				// The same mesh object is shared by every identity-placed element that uses this
				// geometry id.
				ElementMesh = geometryMesh;
			}
			else
			{
				// 进行坐标变换
				ElementMesh = geometryMesh.Transform(transform);
			}
			// 保存到临时字典
			ElementMeshDic.Add(ElementId, ElementMesh);
			IsVaild = true;
		}

		public BoundingBox3d GetBoundingBox()
		{
			if (BoundingBox3dDic is null)
			{
				BoundingBox3dDic = new Dictionary<long, BoundingBox3d>();
			}
			else
			{
				if (BoundingBox3dDic.TryGetValue(ElementId, out var bBox))
				{
					return bBox;
				}
			}
			// The box comes from the transformed vertices and is kept until Destroy, so later
			// edits to the vertex list are not reflected.
			var bb = new BoundingBox3d(Vertices);
			BoundingBox3dDic.Add(ElementId, bb);
			return bb;
		}

		public BoundingBox2d GetBoundingBox2d()
		{
			// This box is not cached; every vertex is projected to X and Y on each call.
			return new BoundingBox2d(Vertices.Select(p => (new Point2d(p.X, p.Y))).ToList());
		}

		public MinBoundingBox2d GetOMBB()
		{
			if (OMBBDic is null)
			{
				OMBBDic = new Dictionary<long, MinBoundingBox2d>();
			}
			else
			{
				if (OMBBDic.TryGetValue(ElementId, out var bBox))
				{
					return bBox;
				}
			}
			// Computes the oriented minimum box of the X and Y projection, cached per element like
			// the 3D box.
			var omb = IDBGeometryUtils.ComputeOMBB(Vertices.Select(x => x.To2d()));
			OMBBDic.Add(ElementId, omb);
			return omb;
		}

		public List<Segment3d> GetSurface(Vector3d faceNormal, double tolerance = 0.000001)
		{
			var result = new List<Segment3d>();
			var duplicateDict = new Dictionary<GeometryEdge, bool>();
			for (int i = 0; i < Normals.Count; i++)
			{
				var n = Normals[i];
				// Keeps normals whose dot with faceNormal is within tolerance of 1; for unit
				// vectors, the default 1e-6 allows about 0.0014 rad of tilt.
				if (1 - n.Dot(faceNormal) > tolerance)
				{
					continue;
				}
				// A triangle is selected by its first normal index; NormalIndices is read with
				// stride three, in step with VertexIndices.
				for (int j = 0; j < NormalIndices.Count; j += 3)
				{
					if (NormalIndices[j] != i)
					{
						continue;
					}
					var index0 = VertexIndices[j];
					var index1 = VertexIndices[j + 1];
					var index2 = VertexIndices[j + 2];
					var e01 = new GeometryEdge(index0, index1);
					// An edge is true when first seen and false once seen again, so edges shared
					// by two selected triangles drop out, provided GeometryEdge treats both
					// directions as equal.
					duplicateDict[e01] = !duplicateDict.ContainsKey(e01);
					var e12 = new GeometryEdge(index1, index2);
					duplicateDict[e12] = !duplicateDict.ContainsKey(e12);
					var e20 = new GeometryEdge(index2, index0);
					duplicateDict[e20] = !duplicateDict.ContainsKey(e20);
				}
			}
			foreach (var key in duplicateDict.Keys)
			{
				if (duplicateDict[key])
				{
					var p0 = Vertices[key.i];
					var p1 = Vertices[key.j];
					result.Add(new Segment3d(p0, p1));
				}
			}
			return result;
		}

		public List<Segment3d> GetTopSurface(double tolerance = 0.000001)
		{
			return GetSurface(Vector3d.BasisZ, tolerance);
		}

		public List<Segment3d> GetBottomSurface(double tolerance = 0.000001)
		{
			return GetSurface(Vector3d.BasisZ * -1.0, tolerance);
		}

		private bool DownwardTriangle(int offset)
		{
			for (int i = 0; i < 3; i++)
			{
				// Every corner normal must point below the horizontal by more than 1e-6, so
				// vertical or mixed triangles are not counted as downward.
				if (Normals[NormalIndices[offset + i]].Dot(Vector3d.BasisZ) > -0.000001)
				{
					return false;
				}
			}
			return true;
		}

		private bool UpwardTriangle(int offset)
		{
			for (int i = 0; i < 3; i++)
			{
				// This mirrors the downward test: every corner normal's Z component must exceed
				// 1e-6.
				if (Normals[NormalIndices[offset + i]].Dot(Vector3d.BasisZ) < 0.000001)
				{
					return false;
				}
			}
			return true;
		}

		private List<Triangle> GetTriangles(Func<int, bool> func)
		{
			var result = new List<Triangle>();
			// Offset j indexes both VertexIndices and NormalIndices, so both lists must follow the
			// same triangle order.
			for (int j = 0; j < VertexIndices.Count; j += 3)
			{
				if (!func(j))
				{
					continue;
				}
				var index0 = VertexIndices[j];
				var index1 = VertexIndices[j + 1];
				var index2 = VertexIndices[j + 2];
				var p0 = Vertices[index0];
				var p1 = Vertices[index1];
				var p2 = Vertices[index2];
				result.Add(new Triangle(p0, p1, p2));
			}
			return result;
		}

		public List<Triangle> GetDownwardTriangles()
		{
			return GetTriangles(DownwardTriangle);
		}

		public List<Triangle> GetUpwardTriangles()
		{
			return GetTriangles(UpwardTriangle);
		}
	}
}
