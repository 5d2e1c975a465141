// Stand-in for the ProBuilder package (UnityEngine.ProBuilder): a mesh keeps its vertices; ToMesh
// and Refresh copy their positions into the MeshFilter's mesh.
using System.Collections.Generic;

namespace UnityEngine.ProBuilder
{
    public class Vertex
    {
        public Vector3 position { get; set; }
    }

    public class ProBuilderMesh : MonoBehaviour
    {
        private Vertex[] _vertices = new Vertex[0];

        public Vertex[] GetVertices()
        {
            var copy = new Vertex[_vertices.Length];
            for (int i = 0; i < copy.Length; i++) copy[i] = new Vertex { position = _vertices[i].position };
            return copy;
        }

        public void SetVertices(IList<Vertex> vertices) => _vertices = new List<Vertex>(vertices).ToArray();

        public void ToMesh()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter == null) return;
            if (filter.sharedMesh == null) filter.sharedMesh = new Mesh();
            var positions = new List<Vector3>();
            foreach (var v in _vertices) positions.Add(v.position);
            filter.sharedMesh.SetVertices(positions);
        }

        public void Refresh() { }
    }
}
