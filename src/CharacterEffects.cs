/*
 * Drives the character's visual effects each frame from CharacterSimple state: blur materials,
 * particles, the invincibility flash, the death angel, and the blade glow. Awake builds a
 * ConditionalEffect or ConditionalParticle per effect and binds a state lambda to each. It
 * detaches the world-space holders and clones shared materials so per-character changes stay
 * local. It hands those clones to OutfitWearer and BladeEquipper. Update steps every effect and
 * writes the resulting values into material properties, scales and transforms. Other components
 * call the public hit, step, angel and activate methods.
 */
using UnityEngine;

public class CharacterEffects : MonoBehaviour {

	Transform tr;
	private CharacterSimple characterControl;
	private CharacterAnimation characterAnim;
	private HairControl hairController;

	public Color damageColor = Color.red;
	public float maxDamageExpand = 0.5f;
	public int damagePulses = 3;
	public SkinnedMeshRenderer[] skinRends;
	public MeshRenderer[] meshRends;
	public GameObject damageMesh;
	public Material damageMat;
	public ParticleSystem damageParticles;
	ParticleSystem.MainModule damageParticleMain;
	ParticleSystem.MinMaxCurve damageParticleSize;

	public GameObject angel;
	GameObject spawnedAngel;
	public Material angelMat;
	public Color angelColor;
	float angelAlpha = 0;
	public float angelRimPower = 1;
	private float angelFlySpeed = 0;
	private float angelFlySpeedMax = 0.8f;
	private float angelFlyAccel = 0.5f;

	public GameObject shadow;

	public Material[] spinBlurMats;
	public Renderer[] spinBlurRenderers;
	public float spinBlurCutoff = 1;
	public float spinBlurRateStart = 1;
	public float spinBlurRateEnd = 1;
	public Transform spinHolder;
	public float spinCrouchScale = 1;
	ConditionalEffect spinEffect;
	ConditionalEffect spinGrappleEffect;
	ConditionalEffect crouchEffect;

	public ConditionalParticle spinParticles;
	ParticleSystem.MainModule spinParticleMain;
	ParticleSystem.MainModule spinParticleMain2;
	ParticleSystemRenderer spinParticleRend;
	ParticleSystemRenderer spinParticleRend2;
	public ConditionalParticle bladeParticles;
	public ConditionalParticle bladeParticlesAlt;
	ParticleSystemRenderer bladeParticleRend;
	ParticleSystemRenderer bladeParticleRendAlt;
	public ParticleSystem stepParticles;
	ParticleSystem.MainModule stepParticleMain;
	ParticleSystem.MinMaxCurve stepParticleSize;
	float stepParticleTime = 0;

	public Material dashMat;
	public float dashScrollRate = 1;
	float dashScrollOffsetX = 0;
	float dashScrollOffsetY = 0;
	ConditionalEffect dashEffect;
	public float dashBlurCutoff = 1;
	public float dashBlurRateStart = 1;
	public float dashBlurRateEnd = 1;
	public float dashScale = 1;
	public ConditionalParticle dashParticles;
	public Transform dashBlurHolder;

	public float diveBlurRateStart = 1;
	public float diveBlurRateEnd = 1;
	public Material diveMat;
	public ConditionalParticle headParticles;
	public ConditionalParticle headParticlesSpin;
	ParticleSystemRenderer headParticleSpinRend;
	public ParticleSystem bladeHitParticles;
	public ParticleSystem collectParticles;

	public Material bladeGlowMat;
	public Color bladeGlowColor;

	public Material spawnMat;
	public Material spawnMat2;
	public float spawnScrollRate = 1;
	float spawnScrollOffsetX = 0;
	float spawnScrollOffsetY = 0;
	public Transform spawnBlurHolder;
	public float spawnBlurCutoff = 1;
	public float spawnBlurRateStart = 1;
	public float spawnBlurRateEnd = 1;
	ConditionalEffect spawnEffect;

	Color blank = new Color(0, 0, 0, 0);

	void Awake() {
		tr = transform;
		characterControl = GetComponent<CharacterSimple>();
		characterAnim = GetComponent<CharacterAnimation>();
		hairController = GetComponent<HairControl>();

		if(angel != null) {
			// The angel is instantiated once, hidden, and reused on each death by ActivateAngel.
			spawnedAngel = Instantiate(angel);
			spawnedAngel.SetActive(false);
		}

		spinEffect = new ConditionalEffect(1, spinBlurCutoff, spinBlurRateStart, spinBlurRateEnd);
		spinEffect.condition = () => { return characterControl.spinning; };
		// The spin particles share the spin blur's lambda, so both switch on and off together.
		spinParticles.condition = spinEffect.condition;
		spinParticleMain = spinParticles.particles.main;
		// The spin particles need a first child holding a ParticleSystem and a
		// ParticleSystemRenderer.
		spinParticleMain2 = spinParticles.particles.transform.GetChild(0).GetComponent<ParticleSystem>().main;
		spinParticleRend = spinParticles.particles.GetComponent<ParticleSystemRenderer>();
		spinParticleRend2 = spinParticles.particles.transform.GetChild(0).GetComponent<ParticleSystemRenderer>();

		spinGrappleEffect = new ConditionalEffect(0, 1, spinBlurRateStart, spinBlurRateEnd);
		spinGrappleEffect.condition = () => { return characterControl.spinning || characterControl.grappling; };
		// Without an alt system, the blade particles cover both spinning and grappling. With one,
		// they cover spinning only and the alt covers grappling.
		bladeParticles.condition = bladeParticlesAlt.particles == null ? spinGrappleEffect.condition : spinEffect.condition;
		bladeParticlesAlt.condition = () => { return characterControl.grappling; };
		// Detached so DoBladeHit and DoGrappleHit can place it at world-space hit points.
		bladeHitParticles.transform.parent = null;
		bladeParticleRend = bladeParticles.particles.GetComponent<ParticleSystemRenderer>();
		if(bladeParticlesAlt.particles != null) {
			bladeParticleRendAlt = bladeParticlesAlt.particles.GetComponent<ParticleSystemRenderer>();
		}

		crouchEffect = new ConditionalEffect(0, 1, 10, 10);
		crouchEffect.condition = () => { return characterControl.crouching; };

		dashEffect = new ConditionalEffect(1, dashBlurCutoff, dashBlurRateStart, dashBlurRateEnd);
		dashEffect.condition = () => { return characterControl.GetDashState(); };
		dashParticles.condition = dashEffect.condition;
		dashMat.SetFloat("_Cutoff", 1);

		headParticles.condition = () => { return !characterControl.canDash && !characterControl.dead && !characterControl.inTransition; };
		headParticlesSpin.condition = () => { return !characterControl.canSpin && !characterControl.dead && !characterControl.inTransition; };
		headParticleSpinRend = headParticlesSpin.particles.GetComponent<ParticleSystemRenderer>();

		// Detached from the character. Update copies the character's position into it while a dash
		// is active.
		dashBlurHolder.parent = null;

		spawnMat.SetFloat("_Cutoff", 1);
		spawnMat2.SetFloat("_Cutoff", 1);
		spawnEffect = new ConditionalEffect(1, spawnBlurCutoff, spawnBlurRateStart, spawnBlurRateEnd);
		spawnEffect.condition = () => { return characterControl.inTransition; };

		if(stepParticles != null) {
			stepParticleMain = stepParticles.main;
			stepParticleSize = stepParticleMain.startSize;
		}
		if(damageParticles != null) {
			damageParticleMain = damageParticles.main;
			damageParticleSize = damageParticleMain.startSize;
		}

		// The materials are cloned so that setting _Cutoff and texture offsets each frame changes
		// only this character, not the shared asset.
		dashMat = new Material(dashMat);
		dashBlurHolder.GetComponent<MeshRenderer>().sharedMaterial = dashMat;
		// spinBlurRenderers needs at least as many entries as spinBlurMats. Entries 0 to 2 go to
		// OutfitWearer and 3 and 4 to BladeEquipper, so those counts are needed when the
		// components exist.
		for(int i=0; i<spinBlurMats.Length; i++) {
			spinBlurMats[i] = new Material(spinBlurMats[i]);
			spinBlurRenderers[i].sharedMaterial = spinBlurMats[i];
		}

		OutfitWearer outfitter = GetComponent<OutfitWearer>();
		if(outfitter != null) {
			outfitter.spinHeadMat = spinBlurMats[0];
			outfitter.spinTorsoMat = spinBlurMats[1];
			outfitter.spinLegsMat = spinBlurMats[2];
		}

		BladeEquipper bladeController = GetComponent<BladeEquipper>();
		if(bladeController != null) {
			spinParticleRend.sharedMaterial = new Material(spinParticleRend.sharedMaterial);
			spinParticleRend2.sharedMaterial = new Material(spinParticleRend2.sharedMaterial);
			bladeParticleRend.sharedMaterial = new Material(bladeParticleRend.sharedMaterial);
			if(bladeParticleRendAlt != null) {
				// The alt blade system shares the main blade's clone, so the single
				// spinParticleMat3 handed to BladeEquipper recolors both.
				bladeParticleRendAlt.sharedMaterial = bladeParticleRend.sharedMaterial;
			}
			headParticleSpinRend.sharedMaterial = new Material(headParticleSpinRend.sharedMaterial);

			bladeController.spinBladeMat = spinBlurMats[3];
			bladeController.spinHairMat = spinBlurMats[4];
			bladeController.spinParticleMat = spinParticleRend.sharedMaterial;
			bladeController.spinParticleMat2 = spinParticleRend2.sharedMaterial;
			bladeController.spinParticleMat3 = bladeParticleRend.sharedMaterial;
			bladeController.spinParticleHeadMat = headParticleSpinRend.sharedMaterial;
		}
	}

	void Start() {
		// The spin particle size is scaled against a radius of 6. For example, spinRadius 3 halves
		// the constant start size and 12 doubles it.
		float scale = characterControl.props.spinRadius / 6;
		spinParticleMain.startSize = new ParticleSystem.MinMaxCurve(spinParticleMain.startSize.constant * scale);
		spinParticleMain2.startSize = new ParticleSystem.MinMaxCurve(spinParticleMain2.startSize.constant * scale);
	}

	/// <summary>
	/// Each call builds an array one slot longer with the material appended. Writing
	/// sharedMaterials back is what applies it, and repeated calls append again.
	/// </summary>
	void AddMaterialToRenderers(MeshRenderer[] mr, Material mat) {
		for(int i=0; i<mr.Length; i++) {
			Material[] mats = mr[i].sharedMaterials;
			Material[] matsNew = new Material[mats.Length + 1];
			for(int j=0; j<mats.Length; j++) {
				matsNew[j] = mats[j];
			}
			matsNew[matsNew.Length - 1] = mat;
			mr[i].sharedMaterials = matsNew;
		}
	}

	void AddMaterialToRenderers(SkinnedMeshRenderer[] mr, Material addMat) {
		for(int i=0; i<mr.Length; i++) {
			Material[] mats = mr[i].sharedMaterials;
			Material[] matsNew = new Material[mats.Length + 1];
			for(int j=0; j<mats.Length; j++) {
				matsNew[j] = mats[j];
			}
			matsNew[matsNew.Length - 1] = addMat;
			mr[i].sharedMaterials = matsNew;
		}
	}

	void Update() {
		spinEffect.Update();
		spinGrappleEffect.Update();
		crouchEffect.Update();
		dashEffect.Update();
		spawnEffect.Update();

		if(characterControl.invincible && characterControl.normalizedInvincibleTime > 0) {
			if(!damageMesh.activeSelf) {
				damageMesh.SetActive(true);
			}
			// Over each 1/damagePulses span of normalizedInvincibleTime, the alpha rises from 0 to
			// 1, then drops back. With 3 pulses, t = 0.5 gives sin(0.25π), about 0.71, and t = 1
			// gives 0.
			float pulseAlpha = Mathf.Sin(Mathf.Repeat(characterControl.normalizedInvincibleTime * Mathf.PI * 0.5f * damagePulses, Mathf.PI / 2));
			// The alpha of the damageColor field is overwritten every frame while the flash runs.
			damageColor = new Color(damageColor.r, damageColor.g, damageColor.b, pulseAlpha);
			damageMat.SetColor("_Color", damageColor);
			// Multiplying by normalizedInvincibleTime shrinks the expansion as invincibility runs
			// out.
			damageMat.SetFloat("_Expand", maxDamageExpand * pulseAlpha * characterControl.normalizedInvincibleTime);
			if(damageParticles != null) {
				if(!damageParticles.isEmitting) {
					damageParticles.Play();
				}
				damageParticleMain.startSize = new ParticleSystem.MinMaxCurve(damageParticleSize.constant * characterControl.normalizedInvincibleTime);
			}
		} else {
			if(damageMesh.activeSelf) {
				damageMesh.SetActive(false);
			}
			// The color is cleared every non-invincible frame, so the flash cannot linger after
			// invincibility ends.
			damageMat.SetColor("_Color", blank);
			if(damageParticles != null) {
				if(damageParticles.isEmitting) {
					damageParticles.Stop();
				}
			}
		}

		if(characterControl.dead) {
			if(spawnedAngel != null) {
				// The speed is raised after the move, so the first frame after ActivateAngel moves
				// nothing. Speed then grows 0.5 per second up to 0.8.
				spawnedAngel.transform.Translate(Vector3.up * angelFlySpeed * Time.deltaTime);
				angelFlySpeed = Mathf.Min(angelFlySpeed + angelFlyAccel * Time.deltaTime, angelFlySpeedMax);
				// The alpha reaches 1 one second after activation. At the same time the rim power
				// eases from 10 to angelRimPower.
				angelAlpha = Mathf.Clamp01(angelAlpha + Time.deltaTime);
				angelMat.SetColor("_Color", new Color(angelColor.r, angelColor.g, angelColor.b, angelAlpha));
				angelMat.SetFloat("_RimPower", Mathf.Lerp(10, angelRimPower, angelAlpha));
			}
		}

		if(spinBlurMats.Length > 0) {
			for(int i=0; i<spinBlurMats.Length; i++) {
				spinBlurMats[i].SetFloat("_Cutoff", spinEffect.value);
			}
		}

		if(spinHolder != null) {
			// Only the local z axis shrinks with crouching. With spinCrouchScale 0.5 and a full
			// crouch value, z becomes 0.5.
			spinHolder.localScale = Vector3.one
					- Vector3.forward * (1 - spinCrouchScale) * crouchEffect.value;
		}

		spinParticles.Update();
		bladeParticles.Update();
		bladeParticlesAlt.Update();

		if(stepParticles != null) {
			if(characterControl.grounded || characterControl.wallGrounded) {
				// Step() sets the timer to 1. Grounded, it drains at 10 per second, so a step
				// emits for about 0.1 seconds. Leaving the ground clears it at once.
				stepParticleTime = Mathf.Max(0, stepParticleTime - Time.deltaTime * 10);
			} else {
				stepParticleTime = 0;
			}
			if(stepParticleTime > 0) {
				if(!stepParticles.isEmitting) {
					stepParticles.Play();
				}
			} else if(stepParticles.isEmitting) {
				stepParticles.Stop();
			}
			// Both ends of the start-size range scale with normalizedSpeed, so faster steps throw
			// larger dust.
			stepParticleMain.startSize = new ParticleSystem.MinMaxCurve(stepParticleSize.constantMin * characterControl.normalizedSpeed, stepParticleSize.constantMax * characterControl.normalizedSpeed);
		}

		// Offsets wrap into 0..1. Y advances at 0.8 of the X rate and is negated, so the texture
		// drifts diagonally.
		dashScrollOffsetX = Mathf.Repeat(dashScrollOffsetX + dashScrollRate * Time.deltaTime, 1);
		dashScrollOffsetY = Mathf.Repeat(dashScrollOffsetY + dashScrollRate * 0.8f * Time.deltaTime, 1);
		// The scroll is updated only while the effect is visible; the cutoff follows it up to 1.
		if(dashMat != null && dashEffect.value < 1) {
			dashMat.SetTextureOffset("_MainTex", new Vector2(dashScrollOffsetX, -dashScrollOffsetY));
		}
		// The cutoff is written every frame, so the material hides once the effect value returns
		// to 1.
		if(dashMat != null) dashMat.SetFloat("_Cutoff", dashEffect.value);

		dashParticles.Update();

		spawnScrollOffsetX = Mathf.Repeat(spawnScrollOffsetX + spawnScrollRate * Time.deltaTime, 1);
		spawnScrollOffsetY = Mathf.Repeat(spawnScrollOffsetY + spawnScrollRate * 0.8f * Time.deltaTime, 1);
		// Both spawn materials receive the same offset and cutoff, so they stay in step.
		if(spawnMat != null && spawnMat2 != null && spawnEffect.value < 1) {
			spawnMat.SetTextureOffset("_MainTex", new Vector2(spawnScrollOffsetX, -spawnScrollOffsetY));
			spawnMat2.SetTextureOffset("_MainTex", new Vector2(spawnScrollOffsetX, -spawnScrollOffsetY));
		}
		if(spawnMat != null && spawnMat2 != null) {
			spawnMat.SetFloat("_Cutoff", spawnEffect.value);
			spawnMat2.SetFloat("_Cutoff", spawnEffect.value);
		}

		if(dashBlurHolder != null && dashEffect.ConditionTrue()) {
			// Below a speed of 0.1 (squared magnitude 0.01), the character's facing stands in for
			// the travel direction.
			Vector3 firstForward = characterControl.rb.velocity.sqrMagnitude > 0.01f ? characterControl.rb.velocity.normalized : tr.forward;
			// Up is used as the second axis when moving horizontally or when the first axis is the
			// facing; otherwise forward, so LookRotation is never given parallel axes.
			Vector3 secondForward = characterControl.flatVel.sqrMagnitude > 0.01f || characterControl.rb.velocity.sqrMagnitude <= 0.01f ? Vector3.up : tr.forward;
			Quaternion frw = Quaternion.LookRotation(firstForward, secondForward);
			// The target rotation points the holder's local up along the travel direction. The
			// Lerp with 20 × deltaTime smooths the turn, and its factor clamps at 1 on long
			// frames.
			dashBlurHolder.rotation = Quaternion.Lerp(dashBlurHolder.rotation, Quaternion.LookRotation(frw * Vector3.up, frw * Vector3.forward), 20 * Time.deltaTime);
			// x and z wobble by ±0.1 at 20 rad/s, a quarter cycle apart. The length along y
			// shrinks to zero as normalizedValue reaches 1.
			dashBlurHolder.localScale = new Vector3(1 + Mathf.Sin(Time.time * 20) * 0.1f, dashScale * (1 - dashEffect.normalizedValue), 1 + Mathf.Cos(Time.time * 20) * 0.1f);
			dashBlurHolder.position = tr.position;
		}

		if(spawnBlurHolder != null && spawnEffect.ConditionTrue()) {
			// x and y wobble half a cycle apart and z a quarter cycle, all at 15 rad/s.
			spawnBlurHolder.localScale = new Vector3(1 + Mathf.Sin(Time.time * 15) * 0.1f,
					1 + Mathf.Sin(Time.time * 15 + Mathf.PI) * 0.1f,
					1 + Mathf.Cos(Time.time * 15) * 0.1f);
		}

		headParticles.Update();
		headParticlesSpin.Update();

		if(characterControl.comboValue > 0) {
			// Glow alpha is comboValue × 10 × (1 − normalizedComboTime). For example, combo 0.05
			// at half time gives 0.25.
			bladeGlowMat.SetColor("_Color", new Color(bladeGlowColor.r, bladeGlowColor.g, bladeGlowColor.b,
				characterControl.comboValue * 10 * (1 - characterControl.normalizedComboTime)));
			// The expansion starts at 0.05 and shrinks to 0 as the combo time runs out.
			bladeGlowMat.SetFloat("_Expand", (1 - characterControl.normalizedComboTime) * 0.05f);
		} else {
			bladeGlowMat.SetColor("_Color", blank);
		}
	}

	/// <summary>
	/// Hides the shadow and resets the angel's speed and alpha so Update restarts its rise. It then
	/// places the angel at the character, turned by the camera rotation's back vector.
	/// </summary>
	public void ActivateAngel() {
		if(shadow != null) {
			shadow.SetActive(false);
		}
		if(spawnedAngel != null) {
			angelAlpha = 0;
			angelFlySpeed = 0;
			spawnedAngel.SetActive(true);
			spawnedAngel.transform.position = tr.position;
			spawnedAngel.transform.rotation = Quaternion.LookRotation(CameraSimple.camRot * Vector3.back, Vector3.up);
			Animator angelAnimator = spawnedAngel.GetComponentInChildren<Animator>();
			angelAnimator.SetBool("Dead", true);
			// Layers 0 to 2 are silenced and layer 3 set to full weight. The angel's Animator must
			// have at least four layers.
			angelAnimator.SetLayerWeight(0, 0);
			angelAnimator.SetLayerWeight(1, 0);
			angelAnimator.SetLayerWeight(2, 0);
			angelAnimator.SetLayerWeight(3, 1);

			OutfitWearer outfitter = GetComponent<OutfitWearer>();
			OutfitWearer angelOutfitter = spawnedAngel.GetComponent<OutfitWearer>();
			if(outfitter != null && angelOutfitter != null) {
				// The angel copies the character's current outfit and blade, but only when both
				// objects carry the component.
				angelOutfitter.ApplyOutfit(outfitter.currentOutfit);
			}
			BladeEquipper bladeController = GetComponent<BladeEquipper>();
			BladeEquipper angelBladeController = spawnedAngel.GetComponent<BladeEquipper>();
			if(bladeController != null && angelBladeController != null) {
				angelBladeController.EquipBlade(bladeController.blade);
			}
		}
	}

	public void DeactivateAngel() {
		if(shadow != null) {
			shadow.SetActive(true);
		}
		if(spawnedAngel != null) {
			spawnedAngel.SetActive(false);
		}
	}

	public void Step() {
		// Restarts the dust timer that Update drains.
		stepParticleTime = 1;
	}

	public void DoBladeHit(Vector3 pos, Vector3 dir) {
		if(bladeHitParticles != null) {
			bladeHitParticles.transform.position = pos;
			bladeHitParticles.transform.rotation = Quaternion.LookRotation(dir);
			bladeHitParticles.Play(true);
		}
	}

	public void BladeHitFromImpact(Vector3 from, Vector3 to) {
		Vector3 diff = from - to;
		// The effect is placed at the character's position plus half of (from − to), facing from
		// to toward from. For example, from (2,0,0), to the origin and the character at the origin
		// give position (1,0,0) facing +x.
		DoBladeHit(tr.position + diff * 0.5f, diff.normalized);
	}

	public void DoGrappleHit(Vector3 pos, Vector3 normal) {
		if(bladeHitParticles != null) {
			bladeHitParticles.transform.position = pos;
			// The same effect as DoBladeHit, but turned along the surface normal.
			bladeHitParticles.transform.rotation = Quaternion.LookRotation(normal);
			bladeHitParticles.Play(true);
		}
	}

	public void Activate() {
		// Both objects are detached in Awake, so they must be toggled here rather than through the
		// character's own activation.
		bladeHitParticles.gameObject.SetActive(true);
		dashBlurHolder.gameObject.SetActive(true);
	}

	public void Deactivate() {
		bladeHitParticles.gameObject.SetActive(false);
		dashBlurHolder.gameObject.SetActive(false);
	}
}
