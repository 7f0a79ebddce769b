/*
 * While its Enemy is active, grounded and past spawning, drops a pooled lava instance onto the
 * surface below every spawnDuration seconds.
 */
using UnityEngine;

[RequireComponent(typeof(Enemy))]
[RequireComponent(typeof(ObjectPool))]
public class EnemyLava : MonoBehaviour {
	Enemy e;
	ObjectPool lavaPool;

	public float spawnDuration = 1;
	float spawnTime = 0;

	void Awake() {
		e = GetComponent<Enemy>();
		lavaPool = GetComponent<ObjectPool>();

		lavaPool.Initialize(new PoolInfo());
	}

	void FixedUpdate() {
		// The timer is reset while the enemy is spawning, dead or inactive, so the first drop
		// comes spawnDuration after spawning ends.
		if (e.active && !e.isSpawning && !e.isDead) {
			spawnTime -= Time.fixedDeltaTime;
			if (spawnTime <= 0 && e.isGrounded) {
				spawnTime = spawnDuration;
				// The lava faces along the ground normal with a random horizontal up vector, and
				// is parented to the hit surface so it moves with it.
				lavaPool.Spawn( e.lastGroundHit.point, Quaternion.LookRotation(e.lastGroundHit.normal, new Vector3(Random.Range(-1f, 1), 0, Random.Range(-1f, 1))) ).transform.SetParent( e.lastGroundHit.transform );
			}
		} else {
			spawnTime = spawnDuration;
		}
	}
}
