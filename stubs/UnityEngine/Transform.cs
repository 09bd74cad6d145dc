// Plain stand-in for the Unity engine, which is not rebuilt: a position only, without rotation or scale.
namespace UnityEngine
{
    public class Transform
    {
        public Vector3 position { get; set; }

        public Vector3 up => Vector3.up;

        public Matrix4x4 worldToLocalMatrix => Matrix4x4.Translate(position * -1);
    }
}
