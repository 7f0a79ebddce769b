/*
 * Each Update starts or stops every particle system in the array to match the condition, which is
 * evaluated again for each system.
 */
using UnityEngine;

[System.Serializable]
public class ConditionalParticles
{
	public ParticleSystem[] particles;
	public System.Func<bool> condition = () => false;
	
	public void Update()
	{
		for (int i = 0; i < particles.Length; i++)
		{
			if (condition())
			{
				if (!particles[i].isEmitting)
					particles[i].Play();
			}
			else
			{	
				if (particles[i].isEmitting)
					particles[i].Stop();
			}
		}
	}
}
