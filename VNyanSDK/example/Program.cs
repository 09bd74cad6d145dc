// Does the engine's part for VnyanTrailRenderer: creates the object, adds the component, moves it and
// runs a frame after each move, then waits past the trail's lifetime and runs one more frame.
using System;
using System.Threading;
using UnityEngine;
using VNyanSDK;

var trailObject = new GameObject();
var trail = trailObject.AddComponent<VnyanTrailRenderer>();
trail.lifeTime = 0.5f;
var mesh = trailObject.GetComponent<MeshFilter>().mesh;

for (int frame = 0; frame < 5; frame++)
{
    trailObject.transform.position = new Vector3(frame * trail.minDistance * 2, 0, 0);
    trailObject.SendMessage("LateUpdate");
    Console.WriteLine($"frame {frame}: {mesh.vertices.Length} vertices, {mesh.GetIndices(0).Length} indices");
}

Thread.Sleep(600);
trailObject.SendMessage("LateUpdate");
Console.WriteLine($"after {trail.lifeTime} s: {mesh.vertices.Length} vertices, {mesh.GetIndices(0).Length} indices");
