/*
 * Draws a fading ribbon behind the object by rebuilding a runtime mesh every frame from
 * timestamped points sampled along its path. Each LateUpdate adds a point once the object has
 * moved past minDistance, drops points older than lifeTime, then fills vertex, color, UV and index
 * arrays. Points are kept newest first, and each becomes two vertices offset along its stored up
 * direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VNyanSDK
{
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class VnyanTrailRenderer : MonoBehaviour
	{
		public float lifeTime = 3; 
		public float minDistance = 0.1f;
		public float trailWidth = 0.05f;

		private Mesh mesh;
		private MeshFilter meshFilter;
		private MeshRenderer meshRenderer;
		private Vector3[] vertices;
		private int[] indices;
		private Color[] colors;
		private Vector2[] uvs;

		private Vector3 lastSpawn = Vector3.zero;
		private List<VNyanTrailPart> trailParts = new List<VNyanTrailPart>();
		private void Awake()
		{
			mesh = new Mesh();
			meshFilter = GetComponent<MeshFilter>();
			meshRenderer = GetComponent<MeshRenderer>();
			if(meshFilter != null)
				meshFilter.mesh = mesh;
		}
		private void OnDestroy()
		{
			// The mesh was made at runtime, so the engine frees it only when told to.
			Destroy(mesh);
		}
		private void LateUpdate()
		{
			UpdateTrail();
		}
		private void UpdateTrail()
		{
			// An empty list always gets a point, so a trail starts without any movement.
			if(trailParts.Count == 0 || Vector3.Distance(transform.position, lastSpawn) > minDistance)
			{
				trailParts.Insert(0, new VNyanTrailPart() { position = transform.position, up = transform.up, spawnTime = DateTime.Now });
				lastSpawn = transform.position;
			}

			DateTime now = DateTime.Now;
			// Walking backwards lets RemoveAt run without skipping the next element.
			for (int i = trailParts.Count - 1; i >= 0; i--)
			{
				if(now.Subtract(trailParts[i].spawnTime).TotalSeconds >= lifeTime)
					trailParts.RemoveAt(i);
            }

			// Clearing first leaves the mesh empty whenever fewer than two points remain.
			mesh.Clear();
			if(trailParts.Count >= 2)
			{
				vertices = new Vector3[trailParts.Count * 2];
				uvs = new Vector2[trailParts.Count * 2];
				colors = new Color[trailParts.Count * 2];
				// Each gap between points is two triangles: 4 points give 3 × 2 × 3 = 18 indices.
				indices = new int[(trailParts.Count - 1) * 2 * 3];

				// The newest point tracks the object between spawns, so the ribbon stays attached
				// to it.
				trailParts[0].position = transform.position;
				trailParts[0].up = transform.up;

				// Points are stored in world space, but the mesh is drawn through this transform.
				Matrix4x4 mat = transform.worldToLocalMatrix;
				for (int i = 0; i < trailParts.Count; i++)
				{
					vertices[i * 2] = mat.MultiplyPoint(trailParts[i].position + trailParts[i].up * (trailWidth * 0.5f));
					vertices[i * 2 + 1] = mat.MultiplyPoint(trailParts[i].position + trailParts[i].up * -(trailWidth * 0.5f));

					// Age as a fraction of lifeTime: with lifeTime 3, a 1.5-second-old point gives
					// 0.5, so alpha 0.5 and U 0.5.
					float lerp = Mathf.Clamp01((float)DateTime.Now.Subtract(trailParts[i].spawnTime).TotalSeconds / lifeTime);

					Color col = new Color(1, 1, 1, 1 - lerp);
					colors[i * 2] = col;
					colors[i * 2 + 1] = col;

					uvs[i * 2] = new Vector2(lerp, 0);
					uvs[i * 2 + 1] = new Vector2(lerp, 1);
				}

				for (int i = 0; i < indices.Length / 6; i++)
				{
					// Quad i uses vertices 2i to 2i+3.
					indices[i * 6] = i * 2;
					indices[i * 6 + 1] = i * 2 + 2;
					indices[i * 6 + 2] = i * 2 + 1;

					indices[i * 6 + 3] = i * 2 + 1;
					indices[i * 6 + 4] = i * 2 + 2;
					indices[i * 6 + 5] = i * 2 + 3;
				}

				mesh.SetVertices(vertices);
				mesh.SetColors(colors);
				mesh.SetUVs(0, uvs);
				mesh.SetIndices(indices, MeshTopology.Triangles, 0);
			}
		}
	}
	public class VNyanTrailPart
	{
		public Vector3 position;
		public Vector3 up;
		public DateTime spawnTime;
	}
}
