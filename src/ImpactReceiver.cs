using UnityEngine;

// Receives the impact of a hit it sent, from the position of what it hit
public interface ImpactReceiver
{
	void ReceiveSentImpact(Vector3 senderPos, Transform sender);
}
