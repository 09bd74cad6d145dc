// Plain stand-in for the Unity engine, which is not rebuilt: float helpers.
namespace UnityEngine
{
    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0 ? 0 : value > 1 ? 1 : value;
    }
}
