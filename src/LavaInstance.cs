/*
 * A pooled lava patch that grows and shrinks over lifeDuration and can hurt only while it is large
 * enough. It returns to the pool when its time runs out or when EnemyManager's deactivation event
 * fires.
 */
using UnityEngine;
using UnityEngine.Events;

public class LavaInstance : PoolObject, IDamageTrigger {
	Transform tr;
	Transform rend;
	Collider col;

	public float lifeDuration = 2;
	float lifeTime = 0;

	protected override void Awake() {
		tr = transform;
		rend = tr.GetChild(0);
		col = GetComponent<Collider>();

		base.Awake();
	}

	public override void Activate(Vector3 pos, Quaternion rot) {
		if (!active) {
			// show
			go.SetActive(true);
			// tranform
			tr.position = pos;
			tr.rotation = rot;
			rend.localScale = Vector3.zero;
			col.enabled = false;
			// set
			lifeTime = 0;
			// Subscribes while active; Deactivate unsubscribes, so reused instances don't pile up
			// listeners.
			EnemyManager.DeactivationEvent.AddListener(Deactivate);
		}
		base.Activate(pos);
	}

	public override void Deactivate() {
		if (active) {
			base.Deactivate();
			EnemyManager.DeactivationEvent.RemoveListener(Deactivate);
			// Undoes the parenting to the ground surface made when the patch was spawned.
			tr.SetParent(null);
			go.SetActive(false);
		}
	}

	void FixedUpdate() {
		if (active) {
			lifeTime += Time.fixedDeltaTime;
			// A uniform scale s gives a sqrMagnitude of 3s², so the collider is on for s above
			// about 0.71. With the sine curve in Update, that is the middle two thirds of the
			// patch's life: from about 0.33 s to 1.67 s when lifeDuration is 2.
			col.enabled = rend.localScale.sqrMagnitude > 1.5f;
			if (lifeTime >= lifeDuration) Deactivate();
		}
	}

	/// <summary>
	/// The scale is the square root of sin(π·t/d): 0 at start and end, 1 at half life, with the
	/// square root making it rise and fall steeply near the ends.
	/// </summary>
	void Update() {
		// scale
		rend.localScale = Vector3.one * Mathf.Clamp01(Mathf.Pow(Mathf.Sin(Mathf.PI * lifeTime / lifeDuration), .5f));
	}

	public Vector3 GetDamageKnockbackDir() {
		return Vector3.zero;
	}
}
