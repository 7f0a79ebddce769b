/*
 * Invokes openGate on every frame once the SpawnMesh's enemies, after having been seen undefeated,
 * are all defeated.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnemyDefeatGate : MonoBehaviour {
	public SpawnMesh sm;
	public UnityEvent openGate;

	bool enemiesActivated = false;
	void Update() {
		if (sm == null) return;
		if (!sm.EnemiesDefeated()) {
			enemiesActivated = true;
		} else {
			if (enemiesActivated) {
				openGate.Invoke();
			}
		}
	}
}
