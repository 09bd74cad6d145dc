// Plain stand-in for the Unity engine, which is not rebuilt: base of the engine's objects. Destroy releases one; a
// destroyed Mesh holds nothing.
namespace UnityEngine
{
    public class Object
    {
        public static void Destroy(Object obj) => (obj as Mesh)?.Clear();
    }
}
