/*
 * Places and plays an enemy's particle effects. Spawn particles follow the Enemy's isSpawning flag
 * through ConditionalParticle; hit and land particles play at the positions given.
 */
using UnityEngine;

public class EnemyEffects : MonoBehaviour {
	Enemy e;

	public ConditionalParticle spawnParticles;
	public ParticleSystem hitParticles;
	public ParticleSystem landParticles;

	void Awake() {
		e = GetComponent<Enemy>();

		spawnParticles.condition = () => {
			return e.isSpawning;
		};
	}

	void Update() {
		spawnParticles.Update();
	}

	public void PlaceSpawnParticle(Vector3 pos) {
		if (spawnParticles.particles != null) {
			spawnParticles.particles.transform.position = pos;
		}
	}

	public void PlayHitParticle(Vector3 pos) {
		if (hitParticles != null) {
			hitParticles.transform.position = pos;
			hitParticles.Play(true);
		}
	}

	public void PlayLandParticle(Vector3 pos) {
		if (landParticles != null) {
			landParticles.transform.position = pos;
			landParticles.transform.rotation = Quaternion.identity;
			landParticles.Play();
		}
	}
}
