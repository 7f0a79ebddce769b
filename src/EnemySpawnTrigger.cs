/*
 * Raises Activation when a player-layer collider enters while EnemyManager allows triggers.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnemySpawnTrigger : MonoBehaviour {
	public UnityEvent Activation;

	private void OnTriggerEnter(Collider other) {
		if (other.gameObject.layer == LayerInfo.playerLayer && EnemyManager.triggersEnabled) {
			Activation.Invoke();
		}
	}
}
