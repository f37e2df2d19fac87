using UnityEngine;

namespace _fenneTo.VRCore
{
    /// <summary>
    /// Keeps a CPU-readable copy of a mesh, for mesh colliders built from the game's item meshes.
    /// </summary>
    public class MeshHelper : MonoBehaviour
    {
        private Mesh _readableMesh;

        public void MakeReadableMeshCopy(Mesh source)
        {
            _readableMesh = new Mesh();
            _readableMesh.name = source.name + "_readable";
            _readableMesh.vertices = source.vertices;
            _readableMesh.triangles = source.triangles;
            _readableMesh.normals = source.normals;
            _readableMesh.uv = source.uv;
        }

        public void GetReadableMesh(out Mesh mesh)
        {
            mesh = _readableMesh;
        }
    }
}
