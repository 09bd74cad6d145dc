/*
 * Moves a fresh host along x frame by frame and reads the trail's mesh to check vertex layout,
 * fading, lifetime culling and merging of short moves.
 */
using UnityEngine;
using VNyanSDK;
using Xunit;

// The trail ribbon, run as the engine runs it: AddComponent, then LateUpdate each frame.
public class TrailRendererTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own host and trail.
    /// </summary>
    private readonly GameObject host = new GameObject();
    private readonly VnyanTrailRenderer trail;
    private readonly Mesh mesh;

    public TrailRendererTests()
    {
        trail = host.AddComponent<VnyanTrailRenderer>();
        mesh = host.GetComponent<MeshFilter>().mesh;
    }

    private void Frame(float x)
    {
        host.transform.position = new Vector3(x, 0, 0);
        host.SendMessage("LateUpdate");
    }

    [Fact]
    public void EachLongMoveAddsAPartOfTwoVerticesInLocalSpace()
    {
        for (int k = 0; k < 4; k++)
        {
            Thread.Sleep(20);
            // Positions 4.25, 4.5, 4.75 and 5, with time passing between frames.
            Frame(5 - (3 - k) * 0.25f);
        }

        Assert.Equal(8, mesh.vertices.Length);
        Assert.Equal(new[] { 0, 2, 1, 1, 2, 3, 2, 4, 3, 3, 4, 5, 4, 6, 5, 5, 6, 7 }, mesh.GetIndices(0));
        // Vertices run newest first in local space: pair 0-1 at the origin, 0.025 above and below,
        // pair 6-7 at 4.25 - 5 = -0.75.
        Assert.Equal((0f, 0.025f), (mesh.vertices[0].x, mesh.vertices[0].y));
        Assert.Equal((0f, -0.025f), (mesh.vertices[1].x, mesh.vertices[1].y));
        Assert.Equal(-0.75f, mesh.vertices[6].x, 4);
        Assert.True(mesh.colors[6].a < mesh.colors[0].a);
        Assert.True(mesh.uv[6].x > mesh.uv[0].x);
        Assert.Equal((mesh.uv[6].x, 1f), (mesh.uv[7].x, mesh.uv[7].y));
    }

    [Fact]
    public void PartsAreDroppedAfterTheirLifeTime()
    {
        trail.lifeTime = 0.2f;
        Frame(0);
        Frame(1);
        Thread.Sleep(100);
        Frame(2);
        Assert.Equal(6, mesh.vertices.Length);

        Thread.Sleep(150);
        // Points at 0 and 1 are now over 0.2 s old and dropped; the one at 2 stays at local -1.
        Frame(3);

        Assert.Equal(4, mesh.vertices.Length);
        Assert.Equal(-1f, mesh.vertices[2].x, 4);
    }

    [Fact]
    public void ShortMoveDragsTheNewestPartAlong()
    {
        Frame(0);
        Frame(1);

        Frame(1.05f);

        Assert.Equal(4, mesh.vertices.Length);
        Assert.Equal(0f, mesh.vertices[0].x, 4);
        Assert.Equal(-1.05f, mesh.vertices[2].x, 4);
    }
}
