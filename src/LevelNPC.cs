/*
 * Keeps a respawn pose for an NPC. The rigidbody pose is recorded on startup and on every respawn
 * event, and the character is sent walking to it. The waypoint overload sets the pose without
 * walking.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterSimple))]
public class LevelNPC : MonoBehaviour {

	private CharacterSimple cs;
	private RaceRivalAgent agent;

	[System.NonSerializedAttribute]
	public Vector3 spawnPosition;
	[System.NonSerializedAttribute]
	public Quaternion spawnRotation;

	void Awake()
	{
		cs = GetComponent<CharacterSimple>();
		agent = GetComponent<RaceRivalAgent>();
		Initialize();
	}

	public void Initialize()
	{
		// Pair this with Disable; calling Initialize twice registers the listener twice.
		cs.respawnEvent.AddListener(UpdateSpawnPosition);
		UpdateSpawnPosition();
	}

	public void Disable()
	{
		cs.respawnEvent.RemoveListener(UpdateSpawnPosition);
	}

	public void UpdateSpawnPosition()
	{
		spawnPosition = cs.rb.position;
		spawnRotation = cs.rb.rotation;
		cs.SetWalkTo(spawnPosition, spawnRotation * Vector3.forward);
	}

	public void UpdateSpawnPosition(RaceRivalWaypoint waypoint)
	{
		spawnPosition = waypoint.tr.position + Vector3.up * waypoint.radius;
		// Faces the next waypoint. At the last waypoint, the current body rotation is kept.
		spawnRotation = (waypoint.nextPoint != null) ? Quaternion.LookRotation(waypoint.nextPoint.tr.position - waypoint.tr.position) : cs.rb.rotation;
	}

}
