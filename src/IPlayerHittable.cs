using UnityEngine;

// Something the player's spin and dash can hit
public interface IPlayerHittable
{
	void OnPlayerSpinCollision(Collider playerCol, Vector3 playerVel, float damage);
	void OnPlayerDashCollision(Collider playerCol, Vector3 playerVel, float damage);
}
