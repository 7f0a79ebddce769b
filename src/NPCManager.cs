/*
 * Populates the scene with NPCs in three passes: walkers placed between waypoints, sitters
 * parented to chairs taken from chair groups, and standers spread round-robin over stand zones.
 * The inspector counts are scaled by GraphicsManager.npcDensity. Awake saves the base counts,
 * chair poses and per-waypoint shuffled prefab lists, then spawns. OnResume spawns again only when
 * the density has changed. Each spawn destroys the previous NPCs, restores the chairs, and ends by
 * starting a self-restarting coroutine that runs GroundCheck on walkers and standers a batch per
 * frame.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NPCManager : MonoBehaviour
{
	public GameObject[] prefabs;
	/// <summary>
	/// Holds every spawned NPC so a respawn can destroy them and the ground-check coroutine can
	/// visit them.
	/// </summary>
	private List<NPC> spawnedNpcs = new List<NPC>();

	public int npcCount = 10;
	public int npcSitCount = 10;
	public int npcStandCount = 10;
	/// <summary>
	/// The base counts are kept separately so density scaling does not compound. For example, 10 at
	/// density 0.5 gives 5, and a later density of 1 gives 10 again.
	/// </summary>
	private float initialNpcCount;
	private float initialNpcSitCount;
	private float initialNpcStandCount;
	private float lastNpcDensity;

	public int groundChecksPerFrame = 10;

	private NPCWaypoint[] waypoints;
	/// <summary>
	/// Per-waypoint cursor into that waypoint's shuffled prefab array. Advancing it cycles through
	/// every prefab before any repeats.
	/// </summary>
	private int[] walkSpawnIndices;
	private GameObject[][] walkPrefabs;

	public Transform[] chairs;
	public ChairGroup[] chairGroups;

	public BoxCollider[] standZones;
	private int[] standSpawnIndices;
	private GameObject[][] standPrefabs;

	public Transform player;

	private Vector3[] chairPositions;
	private Quaternion[] chairRotations;

	public GameObject GetRandomPrefab()
	{
		return prefabs[UnityEngine.Random.Range(0, prefabs.Length)];
	}

	public NPCWaypoint GetRandomPoint()
	{
		return waypoints[UnityEngine.Random.Range(0, waypoints.Length)];
	}

	private void Awake()
	{
		initialNpcCount = npcCount;
		initialNpcSitCount = npcSitCount;
		initialNpcStandCount = npcStandCount;

		waypoints = FindObjectsOfType<NPCWaypoint>();

		walkSpawnIndices = new int[waypoints.Length];
		walkPrefabs = new GameObject[waypoints.Length][];
		// Each waypoint gets its own shuffled copy of prefabs and a random starting cursor, so
		// nearby walkers vary.
		for (int i = 0; i < walkSpawnIndices.Length; i++)
		{
			walkSpawnIndices[i] = UnityEngine.Random.Range(0, prefabs.Length);
			walkPrefabs[i] = new GameObject[prefabs.Length];

			Array.Copy(prefabs, walkPrefabs[i], prefabs.Length);

			walkPrefabs[i].Shuffle();
		}

		// Chair poses are recorded because empty chairs get knocked askew during spawning.
		// SpawnNpcs restores them first.
		chairPositions = new Vector3[chairs.Length];
		chairRotations = new Quaternion[chairs.Length];
		for (int i = 0; i < chairs.Length; i++)
		{
			chairPositions[i] = chairs[i].position;
			chairRotations[i] = chairs[i].rotation;
		}

		// Requires a LevelStateManager on the same GameObject.
		GetComponent<LevelStateManager>().ResumeEvent.AddListener(OnResume);

		SpawnNpcs();
	}

	private void OnResume()
	{
		if (!Mathf.Approximately(lastNpcDensity, GraphicsManager.npcDensity))
			SpawnNpcs();
	}

	private void SpawnNpcs()
	{
		// Stops the ground-check coroutine before the NPCs it iterates are destroyed. It restarts
		// at the end.
		StopAllCoroutines();

		lastNpcDensity = GraphicsManager.npcDensity;
		npcCount = Mathf.RoundToInt(initialNpcCount * lastNpcDensity);
		npcSitCount = Mathf.RoundToInt(initialNpcSitCount * lastNpcDensity);
		npcStandCount = Mathf.RoundToInt(initialNpcStandCount * lastNpcDensity);

		foreach (NPC curNpc in spawnedNpcs)
			Destroy(curNpc.gameObject);
		spawnedNpcs.Clear();

		for (int i = 0; i < chairs.Length; i++)
		{
			chairs[i].SetPositionAndRotation(chairPositions[i], chairRotations[i]);
		}

		// spawn npcs!
		for (int i = 0; i < npcCount; i++)
		{
			int index = UnityEngine.Random.Range(0, waypoints.Length);
			NPCWaypoint wayPoint = waypoints[index];

			NPC npc = Instantiate(walkPrefabs[index][walkSpawnIndices[index]], wayPoint.GetPoint(true), Quaternion.identity).GetComponent<NPC>();
			// The spawn point lies between wayPoint and its nextPoint, so the walker heads for
			// nextPoint.
			npc.SetTargetWaypoint(wayPoint.nextPoint);

			// place npc on ground
			RaycastHit hit = new RaycastHit();
			int groundMask = LayerMask.GetMask(new string[] { LayerInfo.defaultLayerName } );

			if (Physics.Raycast(npc.transform.position, Vector3.down, out hit, 100, groundMask, QueryTriggerInteraction.Ignore))
			{
				// Lifting by half the capsule height places the capsule's bottom on the ground
				// when its pivot is at the capsule's centre.
				npc.transform.position = hit.point + Vector3.up * npc.GetComponent<CapsuleCollider>().height * 0.5f;
			}

			npc.Walk();
			spawnedNpcs.Add(npc);

			// Wraps the cursor. For example, with 3 prefabs, cursor 2 becomes 0.
			walkSpawnIndices[index] = (walkSpawnIndices[index] + 1) % prefabs.Length;
		}

		List<ChairGroup> validChairGroups = new List<ChairGroup>();
		foreach (ChairGroup chairGroup in chairGroups)
		{
			// Copies keep RemoveAt below from emptying the inspector's chair lists between
			// respawns.
			validChairGroups.Add(new ChairGroup(chairGroup));
		}

		for (int i = 0; i < validChairGroups.Count; i++)
		{
			// Each group takes prefabs from the front of its own shuffled list, so no prefab
			// repeats within one group.
			validChairGroups[i].prefabs = prefabs.ToList();
			validChairGroups[i].prefabs.Shuffle();
		}

		for (int i = 0; i < npcSitCount; i++)
		{
			if (validChairGroups.Count == 0)
			{
				break;
			}

			// Ascending sort then reverse gives a descending order by remaining chairs, so indices
			// 0 and 1 are the fullest groups.
			validChairGroups.Sort((x, y) => x.chairs.Count.CompareTo(y.chairs.Count));
			validChairGroups.Reverse();

			int groupIndex = UnityEngine.Random.Range(0, validChairGroups.Count);

			// occasionally pick one of the 2 groups that have the most chairs
			if (UnityEngine.Random.value > 0.9f)
				groupIndex = groupIndex % 2;

			ChairGroup chairGroup = validChairGroups[groupIndex];

			// This break ends all sitter spawning, not just this iteration.
			if (chairGroup.chairs.Count == 0 || chairGroup.prefabs.Count == 0)
				break;

			int chairIndex = UnityEngine.Random.Range(0, chairGroup.chairs.Count);
			Transform chair = chairGroup.chairs[chairIndex];

			// Parenting to the chair makes sitOffset and sitRotation relative to the seat.
			NPC npc = Instantiate(chairGroup.prefabs[0], chair).GetComponent<NPC>();
			npc.transform.localPosition = npc.sitOffset;
			npc.transform.localEulerAngles = npc.sitRotation;
			npc.Sit();
			spawnedNpcs.Add(npc);

			chairGroup.prefabs.RemoveAt(0);
			chairGroup.chairs.RemoveAt(chairIndex);

			// An exhausted group is dropped so later picks and the re-sort skip it.
			if (chairGroup.chairs.Count == 0 || chairGroup.prefabs.Count == 0)
			{
				validChairGroups.RemoveAt(groupIndex);
			}
		}

		// knock empty chairs beyond z = 100 slightly out of place
		foreach (ChairGroup chairGroup in validChairGroups)
		{
			foreach (Transform chair in chairGroup.chairs)
			{
				if (chair.position.z > 100)
				{
					chair.Translate(Vector3.up * UnityEngine.Random.Range(0.2f, 0.4f), Space.World);
					chair.Rotate(Vector3.forward * UnityEngine.Random.Range(-10f, 10f), Space.World);
				}
			}
		}

		// npcs standing around
		standSpawnIndices = new int[standZones.Length];
		standPrefabs = new GameObject[standZones.Length][];
		for (int i = 0; i < standSpawnIndices.Length; i++)
		{
			standSpawnIndices[i] = UnityEngine.Random.Range(0, prefabs.Length);
			standPrefabs[i] = new GameObject[prefabs.Length];

			Array.Copy(prefabs, standPrefabs[i], prefabs.Length);

			standPrefabs[i].Shuffle();
		}

		// Zones start at a random index and then rotate. For example, 3 zones starting at 2 give
		// 2, 0, 1, 2.
		int zoneIndex = UnityEngine.Random.Range(0, standZones.Length);
		for (int i = 0; i < npcStandCount; i++)
		{
			BoxCollider standZone = standZones[zoneIndex];
			// Picks a random x/z point in the box footprint at the box centre height in local
			// space, then converts it to world space.
			Vector3 spawnPoint = standZone.transform.TransformPoint(standZone.center + new Vector3(standZone.size.x * UnityEngine.Random.Range(-0.5f, 0.5f), 0, standZone.size.z * UnityEngine.Random.Range(-0.5f, 0.5f)));
			NPC npc = Instantiate(
				standPrefabs[zoneIndex][standSpawnIndices[zoneIndex]], 
				spawnPoint,
				Quaternion.LookRotation(standZone.GetComponent<StandZone>().GetStandDir(), Vector3.up)
			).GetComponent<NPC>();

			// place npc on ground
			RaycastHit hit = new RaycastHit();
			int groundMask = LayerMask.GetMask(new string[] { LayerInfo.defaultLayerName });

			if (Physics.Raycast(npc.transform.position, Vector3.down, out hit, 100, groundMask, QueryTriggerInteraction.Ignore))
			{
				npc.transform.position = hit.point + Vector3.up * npc.GetComponent<CapsuleCollider>().height * 0.5f;
			}

			npc.BeginStanding(standZone.GetComponent<StandZone>().excludePoses.ToList());
			spawnedNpcs.Add(npc);

			standSpawnIndices[zoneIndex] = (standSpawnIndices[zoneIndex] + 1) % prefabs.Length;
			zoneIndex = (zoneIndex + 1) % standZones.Length;
		}

		// The coroutine starts only when something was spawned.
		if (spawnedNpcs.Count > 0)
			StartCoroutine(NpcGroundCheck());
	}

	/// <summary>
	/// Spreads GroundCheck over frames. For example, 25 walkers and standers with 10 per frame take
	/// batches of 10, 10 and 5. Destroyed NPCs compare equal to null and are skipped.
	/// </summary>
	private IEnumerator NpcGroundCheck()
	{
		int groundChecks = 0;
		foreach (NPC curNpc in spawnedNpcs)
		{
			if (curNpc == null)
				continue;

			if (curNpc.state == NPC.npcState.Walking || curNpc.state == NPC.npcState.Standing)
			{
				curNpc.GroundCheck();
				groundChecks++;
			}

			if (groundChecks >= groundChecksPerFrame)
			{
				groundChecks = 0;
				yield return null;
			}
		}

		yield return null;

		// Restarting keeps checks running indefinitely until StopAllCoroutines in SpawnNpcs ends
		// the chain.
		StartCoroutine(NpcGroundCheck());
	}
}

[Serializable]
public class ChairGroup
{
	public List<Transform> chairs = new List<Transform>();
	public List<GameObject> prefabs = new List<GameObject>();

	/// <summary>
	/// Builds new lists so removals leave the source group intact. The Transform and prefab
	/// references themselves are shared.
	/// </summary>
	public ChairGroup(ChairGroup group)
	{
		chairs.AddRange(group.chairs);	// copy the chairs over
		prefabs.AddRange(group.prefabs);
	}
}
