/*
 * Drives the character's sound from its movement state. Awake binds each ConditionalSound to a
 * condition read from CharacterSimple. Update calls each ConditionalSound's Update once per frame
 * and keeps the dash-start event and the skid volume current. The public Play methods are one-shot
 * entry points for other components. Almost every path stays silent while the character is a
 * ghost.
 */
using UnityEngine;

public class CharacterAudio : MonoBehaviour {

	private CharacterSimple characterControl;
	private CharacterAnimation characterAnim;

	public AudioClip[] oneShotClips;
	public AudioSource oneShotSource;
	public AudioClip[] stepClips;
	public AudioSource stepSource;
	public float stepPitchMin = 1.0f;
	public float stepPitchMax = 1.0f;
	public ConditionalSound spinSnd;
	public ConditionalSound dashSnd;
	public UnityEngine.Events.UnityEvent dashEvent;
	bool dashCondition = false;
	bool dashPrev = false;
	public ConditionalSound skidSnd;
	float skidVol = 0;
	public ConditionalSound grappleThrowSnd;
	public float skidDecayRate = 1;
	float skidTime = 0;

	public AudioSource grappleSnd;
	public float comboPitchMin = 1.0f;
	public float comboPitchMax = 1.0f;

	public AudioSource damageSnd;
	public AudioClip[] damageClips;


	void Awake() {
		characterControl = GetComponent<CharacterSimple>();
		characterAnim = GetComponent<CharacterAnimation>();

		// These lambdas are read later, each time the matching ConditionalSound's Update runs, so
		// they see live state rather than the state at Awake.
		spinSnd.condition = () => { return characterControl.spinning && !characterControl.isGhost; };
		dashSnd.condition = () => { return dashCondition; };
		// skidVol > 0 is part of the rule, so the skid stops once Update decays skidVol to zero,
		// even while still crouching or wall sliding.
		skidSnd.condition = () => { return skidVol > 0 && !characterControl.isGhost &&
				( (characterControl.crouching && characterControl.grounded) ||
					(characterControl.wallGrounded && !characterControl.grounded) ); };
		grappleThrowSnd.condition = () => { return characterControl.grappling && !characterControl.isGhost; };
		// The grapple source is detached from the character, so a position set at a hit point
		// stays in world space and does not move with the character.
		grappleSnd.transform.parent = null;
	}

	public void PlayOneShotSound(float volume) {
	}

	/// <summary>
	/// Out-of-range indices are ignored. The clip plays at full volume and normal pitch.
	/// </summary>
	public void PlayOneShotSound(int index) {
		if(index >= 0 && index < oneShotClips.Length) {
			PlayOneShotSound(oneShotClips[index], 1);
		}
	}

	public void PlayOneShotSound(AudioClip clip, float volume) {
		PlayOneShotSound(clip, volume, 1);
	}

	public void PlayOneShotSound(AudioClip clip, float volume, float pitch) {
		// The pitch is set on the shared source before each play, so it also applies to later
		// one-shots started through this source.
		if(oneShotSource != null && !characterControl.isGhost) {
			oneShotSource.pitch = pitch;
			oneShotSource.PlayOneShot(clip, volume);
		}
	}

	public void PlayStepSound() {
		if(!characterAnim.sliding && !characterControl.isGhost) {
			stepSource.pitch = Random.Range(stepPitchMin, stepPitchMax);
			// Step volume follows normalizedSpeed. The integer Random.Range excludes its upper
			// bound, so every clip in stepClips can be picked.
			stepSource.PlayOneShot(stepClips[Random.Range(0, stepClips.Length)], characterControl.normalizedSpeed);
		}
	}

	public void PlayGrappleSound(Vector3 pos, Vector3 dir) {
		if(!characterControl.isGhost) {
			grappleSnd.transform.position = pos;
			grappleSnd.pitch = 1;
			grappleSnd.PlayOneShot(grappleSnd.clip);
		}
	}

	public void PlayBladeHitSound(Vector3 pos, Vector3 dir) {
		if(!characterControl.isGhost) {
			grappleSnd.transform.position = pos;
			// Mathf.Lerp clamps comboValue to 0..1, so the pitch stays between comboPitchMin and
			// comboPitchMax.
			grappleSnd.pitch = Mathf.Lerp(comboPitchMin, comboPitchMax, characterControl.comboValue);
			grappleSnd.PlayOneShot(grappleSnd.clip);
		}
	}

	public void PlaySkidSound(float vol) {
		skidVol = vol;
		skidSnd.maxVolume = vol;
	}

	public void PlayDamageSound(int index) {
		if(index >= 0 && index < damageClips.Length && !characterControl.isGhost) {
			damageSnd.PlayOneShot(damageClips[index]);
		}
	}

	void Update () {
		// dashPrev holds last frame's value, so dashEvent fires only on the frame the condition
		// turns true. For example, false, true, true fires once.
		dashPrev = dashCondition;
		dashCondition = (characterControl.dashTime > 0 || characterControl.grappled || characterControl.trueDiving) && !characterControl.isGhost;
		if(dashCondition && !dashPrev && !characterControl.isGhost) {
			dashEvent.Invoke();
		}
		spinSnd.Update();
		dashSnd.Update();
		skidSnd.Update();
		grappleThrowSnd.Update();
		if(characterControl.wallGrounded && !characterControl.grounded) {
			// The wall-slide volume comes from vertical speed. A y velocity of -5 gives 0.5, and
			// -15 or faster clamps to 1.
			float wallSlideVolume = Mathf.Clamp01(Mathf.Abs(characterControl.rb.velocity.y * 0.1f));
			skidVol = wallSlideVolume;
			skidSnd.maxVolume = wallSlideVolume;
		} else {
			skidTime = Mathf.Max(0, skidTime - Time.deltaTime * skidDecayRate);
			if(skidTime == 0) {
				// With skidDecayRate 1, a skid volume of 0.5 fades to zero in 0.5 seconds.
				skidVol = Mathf.Max(0, skidVol - Time.deltaTime * skidDecayRate);
			}
		}
	}

	public void Activate() {
		// The grapple source is unparented, so it is toggled here and does not follow the
		// character's own activation.
		this.grappleSnd.gameObject.SetActive(true);
	}

	public void Deactivate() {
		this.grappleSnd.gameObject.SetActive(false);
	}
}
