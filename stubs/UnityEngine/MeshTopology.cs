// Plain stand-in for the Unity engine, which is not rebuilt: how a mesh's indices are read.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles
    }
}
