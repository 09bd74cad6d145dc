// Plain stand-in for the Unity engine, which is not rebuilt: keeps what it is given, so that the host can read it back.
namespace UnityEngine
{
    public class Mesh : Object
    {
        private int[] indices = new int[0];

        public Vector3[] vertices { get; private set; } = new Vector3[0];
        public Color[] colors { get; private set; } = new Color[0];
        public Vector2[] uv { get; private set; } = new Vector2[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            colors = new Color[0];
            uv = new Vector2[0];
            indices = new int[0];
        }

        public void SetVertices(Vector3[] inVertices) => vertices = (Vector3[])inVertices.Clone();

        public void SetColors(Color[] inColors) => colors = (Color[])inColors.Clone();

        public void SetUVs(int channel, Vector2[] inUVs) => uv = (Vector2[])inUVs.Clone();

        public void SetIndices(int[] inIndices, MeshTopology topology, int submesh) => indices = (int[])inIndices.Clone();

        public int[] GetIndices(int submesh) => (int[])indices.Clone();
    }
}
