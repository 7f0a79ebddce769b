/*
 * Plays an enemy's sounds through one AudioSource: a spawn sound gated on the Enemy's isSpawning
 * flag, one-shot clips chosen by index, and a random break clip.
 */
using UnityEngine;

public class EnemyAudio : MonoBehaviour {
	Enemy e;

	public AudioClip[] oneShotClips;
	public AudioSource oneShotSource;
	public AudioClip[] breakClips;

	public ConditionalSound spawnSnd;

	void Awake() {
		e = GetComponent<Enemy>();
		spawnSnd.condition = () => {
			return e.isSpawning;
		};
		// Starts the spawn clip at a random point within its length.
		spawnSnd.snd.time = Random.Range(0, spawnSnd.snd.clip.length);
	}

	void Update() {
		spawnSnd.Update();
	}

	public void PlayOneShotSound(int index) {
		// An out-of-range index plays nothing.
		if (index >= 0 && index < oneShotClips.Length) {
			PlayOneShotSound(oneShotClips[index], 1); ;
		}
	}

	public void PlayOneShotSound(AudioClip clip, float volume) {
		PlayOneShotSound(clip, volume, 1);
	}

	public void PlayOneShotSound(AudioClip clip, float volume, float pitch) {
		if (oneShotSource != null) {
			// Pitch applies to the whole source, so each call sets it, with 1 as the default.
			oneShotSource.pitch = pitch;
			oneShotSource.PlayOneShot(clip, volume);
		}
	}

	public void PlayBreakSound() {
		PlayOneShotSound(breakClips[Random.Range(0, breakClips.Length)], 1);
	}
}
