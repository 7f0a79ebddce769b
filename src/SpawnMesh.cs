/*
 * Picks spawn points from a mesh's vertices for groups of enemies and reports whether those
 * enemies are still active. CalculatePoints draws random, spaced-out vertices, converts them to
 * world space and recomputes center from them. Spawn hands this component to SpawnEvent listeners,
 * and EnemiesDefeated checks each spawned enemy's PoolObject state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpawnMesh : MonoBehaviour 
{
	public float pointRadius = 0.5f;
	public int pointCount = 1;
	[NonSerialized]
	public Vector3 center = Vector3.zero;
	public int maxActiveEnemies = 1;
	public List<GameObject> spawnedEnemies = new List<GameObject>();
	public float playerDetectRadius = 10f;
	[NonSerialized]
	public bool containsPlayer = false;
	[NonSerialized]
	public bool didContainPlayer = false;
	public int maxWaves = 1;
	[NonSerialized]
	public float waveCount = 0f;
	public bool useTrigger = false;

	private MeshFilter mf;
	[NonSerialized]
	public Vector3[] spawnPoints;
	public Enemy.EnemyType[] enemies;

	public Events.SpawnMeshEvent SpawnEvent;

	void Awake()
	{
		mf = GetComponent<MeshFilter>();
		center = transform.position;
	}

	public void CalculatePoints()
	{
		if (mf != null && pointCount > 0)
		{
			spawnPoints = new Vector3[pointCount];
			Vector3[] verts = mf.sharedMesh.vertices;

			// The first point is any vertex; each later one is tested against all points already
			// chosen.
			spawnPoints[0] = verts[UnityEngine.Random.Range(0, verts.Length)];
			List<int> indicesToRemove = new List<int>();
			



			for (int i = 1; i < pointCount; i++)
			{
				bool foundPoint = false;
				int tries = 0;
				while (!foundPoint)
				{
					tries += 1;	//ensures no endless testing of the same number of points
					int vertIndex = UnityEngine.Random.Range(0, verts.Length);

					bool good = true;
					for (int j = 0; j < i; j++)
					{
						// The bound is (2 * pointRadius) squared, so points closer than twice the
						// radius clash: radius 0.5 needs them more than 1 unit apart.
						if ((spawnPoints[j] - verts[vertIndex]).sqrMagnitude <= pointRadius * pointRadius * 2 * 2)
						{
							good = false;
							j = i;
						}
					}

					// After as many tries as the mesh has vertices, the last vertex is kept but
					// its index is dropped below, so fewer than pointCount points can result.
					if (good || tries >= verts.Length)
					{
						spawnPoints[i] = verts[vertIndex];
						foundPoint = true;

						if (tries >= verts.Length)
						{
							indicesToRemove.Add(i);
						}
					}
				}
			}

			List<Vector3> actualPoints = new List<Vector3>();
			for (int i = 0; i < spawnPoints.Length; i++)
			{
				if (!indicesToRemove.Contains(i))
				{
					actualPoints.Add(transform.TransformPoint(spawnPoints[i]));
				}
			}

			spawnPoints = actualPoints.ToArray();


			// Each point is averaged with the running center, so later points weigh more: A, B, C
			// give A/4 + B/4 + C/2.
			for (int i = 0; i < spawnPoints.Length; i++)
			{
				if (i == 0)
					center = spawnPoints[i];
				else
					center = (center + spawnPoints[i]) * 0.5f;
			}
		}
	}

	public bool EnemiesDefeated()
	{
		// An empty list counts as defeated.
		if (spawnedEnemies.Count == 0)
			return true;

		for (int i = 0; i < spawnedEnemies.Count; i++)
		{
			if (spawnedEnemies[i].GetComponent<PoolObject>().active)
			{
				return false;
			}
		}

		return true;
	}

	public void Spawn()
	{
		SpawnEvent.Invoke(this);
	}

	public void Reset()
	{
		if (maxWaves >= 0 && waveCount >= 0)
		{
			waveCount = 0f;
		}
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(center, pointRadius);

		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(center, playerDetectRadius);

		if (spawnPoints != null)
		{
			Gizmos.color = Color.red;
			for (int i = 0; i < spawnPoints.Length; i++)
			{
				Gizmos.DrawWireSphere(spawnPoints[i], pointRadius);
			}
		}
	}
}
