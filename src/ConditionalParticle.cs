/*
 * Each Update starts or stops the particle system and its child systems to match the condition,
 * skipping when none is assigned.
 */
using UnityEngine;

[System.Serializable]
public class ConditionalParticle
{
	public ParticleSystem particles;
	public System.Func<bool> condition = () => false;

	public void Update()
	{
		if (particles != null)
		{
			if (condition())
			{
				if (!particles.isEmitting)
					particles.Play(true);
			}
			else
			{	
				if (particles.isEmitting)
					particles.Stop(true);
			}
		}
	}
}
