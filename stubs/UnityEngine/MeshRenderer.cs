// Plain stand-in for the Unity engine, which is not rebuilt: draws the MeshFilter's mesh; nothing is drawn here.
namespace UnityEngine
{
    public class MeshRenderer : Component
    {
    }
}
