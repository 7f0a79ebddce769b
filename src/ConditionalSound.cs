using UnityEngine;

[System.Serializable]
public class ConditionalSound
{
	public AudioSource snd;
	public float maxVolume = 1f;
	public System.Func<bool> condition = () => false;

	public void Update()
	{
		if (snd != null)
		{
			// Plays while the condition holds, at maxVolume, and stops when it no longer does.
			if (condition())
			{
				snd.volume = maxVolume;
				if (!snd.isPlaying)
					snd.Play();
			}
			else
			{
				if (snd.isPlaying)
					snd.Stop();
			}
		}
	}
}
