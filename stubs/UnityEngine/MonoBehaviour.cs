// Plain stand-in for the Unity engine, which is not rebuilt: base of the script components, whose Awake and LateUpdate the engine calls by name.
namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
    }
}
