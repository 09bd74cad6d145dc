// Plain stand-in for the Unity engine, which is not rebuilt: a move by a vector, the only matrix that Transform makes.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        private Vector3 translation;

        public static Matrix4x4 Translate(Vector3 vector) => new Matrix4x4 { translation = vector };

        public Vector3 MultiplyPoint(Vector3 point) => point + translation;
    }
}
