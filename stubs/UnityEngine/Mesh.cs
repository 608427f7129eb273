// Stand-in for UnityEngine (Unity 4.6 API): Mesh (a data holder), MeshFilter and CombineInstance.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] positions = new Vector3[0];
        readonly List<int[]> subMeshes = new List<int[]>();

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[]) positions.Clone(); }
            set { positions = value == null ? new Vector3[0] : (Vector3[]) value.Clone(); }
        }

        public Vector3[] normals { get; set; }

        public Vector2[] uv { get; set; }

        public Color[] colors { get; set; }

        public Color32[] colors32 { get; set; }

        public int vertexCount
        {
            get { return positions.Length; }
        }

        /// <summary>The indices of every submesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] indices in subMeshes)
                    all.AddRange(indices);
                return all.ToArray();
            }
            set { SetTriangles(value, 0); }
        }

        /// <summary>The box around the vertices, kept up to date as Unity does when vertices are set.</summary>
        public Bounds bounds
        {
            get
            {
                if (positions.Length == 0)
                    return new Bounds(Vector3.zero, Vector3.zero);
                Bounds result = new Bounds(positions[0], Vector3.zero);
                foreach (Vector3 position in positions)
                    result.Encapsulate(position);
                return result;
            }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool keepVertexLayout)
        {
            positions = new Vector3[0];
            normals = null;
            uv = null;
            colors = null;
            colors32 = null;
            subMeshes.Clear();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SetIndices(triangles, MeshTopology.Triangles, submesh);
        }

        /// <summary>
        /// Indices are not checked to stay below vertexCount or to come in threes; Unity logs an
        /// error and rejects such triangles.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            while (subMeshes.Count <= submesh)
                subMeshes.Add(new int[0]);
            subMeshes[submesh] = indices == null ? new int[0] : (int[]) indices.Clone();
        }

        public int[] GetIndices(int submesh)
        {
            return submesh < subMeshes.Count ? (int[]) subMeshes[submesh].Clone() : new int[0];
        }

        public void CombineMeshes(CombineInstance[] combine)
        {
            CombineMeshes(combine, true, true);
        }

        /// <summary>Appends the vertices (moved by each instance's matrix) and the indices of the meshes.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> combined = new List<Vector3>();
            List<int> merged = new List<int>();
            // Clear drops normals, uv and colors, and only positions and indices are rebuilt, so
            // these attributes are lost; Unity carries them over from the sources.
            Clear();
            for (int i = 0; i < combine.Length; i++)
            {
                Mesh source = combine[i].mesh;
                if (source == null)
                    continue;
                int[] indices = source.GetIndices(combine[i].subMeshIndex);
                for (int j = 0; j < indices.Length; j++)
                    indices[j] += combined.Count;
                foreach (Vector3 position in source.positions)
                    combined.Add(useMatrices ? combine[i].transform.MultiplyPoint(position) : position);
                if (mergeSubMeshes)
                    merged.AddRange(indices);
                else
                    SetIndices(indices, MeshTopology.Triangles, subMeshes.Count);
            }
            positions = combined.ToArray();
            if (mergeSubMeshes)
                SetIndices(merged.ToArray(), MeshTopology.Triangles, 0);
        }

        public void MarkDynamic()
        {
        }

        public void Optimize()
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>Never null: an empty mesh is made when there is none.</summary>
        public Mesh mesh
        {
            get
            {
                // Returns the shared mesh itself, where Unity makes a copy for this filter on
                // first access, so edits here reach every user of that mesh.
                if (sharedMesh == null)
                    sharedMesh = new Mesh();
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
