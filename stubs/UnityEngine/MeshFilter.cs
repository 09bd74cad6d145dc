// Plain stand-in for the Unity engine, which is not rebuilt: holds the mesh that a GameObject shows.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }
}
