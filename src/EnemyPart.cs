/*
 * A visible piece of an enemy that assembles during spawning, shifts as it takes damage and can
 * break off as a loose physics body. Awake builds a hidden copy with the same mesh, material and
 * collider. Initialize scatters the piece, Lerp brings it into place, Damage displaces it, Break
 * releases the copy with a velocity from the impact, and Reset restores everything. While a broken
 * copy is visible, the part keeps its Enemy from deactivating.
 */
using UnityEngine;

public class EnemyPart : MonoBehaviour {
	GameObject go;
	Transform tr;
	Collider col;

	Enemy enemy;

	Vector3 basePos = Vector3.zero;
	Quaternion baseRot = Quaternion.identity;
	public float startRadius = 1;

	public float damageDisplacement = 1;
	public float damageRotationAmount = 1;
	float damage = 0;
	Vector3 damageDisplaceDir = Vector3.zero;
	Quaternion damageRot = Quaternion.identity;

	public float mass = 1;

	bool broken = false;
	GameObject brokenBody;
	Transform brokenTr;
	public float breakUpwardSpeed = 1;
	public float breakVelMin = 0;
	public float breakVelMax = 1;
	public float breakAngVel = 1;
	public float breakVelSpread = 1;
	float startTime = 0;
	public float lifeTime = 5;

	void Awake() {
		go = gameObject;
		tr = transform;

		enemy = tr.root.GetComponent<Enemy>();

		basePos = tr.localPosition;
		baseRot = tr.localRotation;

		// broken body
		brokenBody = new GameObject(tr.name + " broken");
		brokenBody.layer = LayerInfo.loosePartLayer;
		brokenTr = brokenBody.transform;
		brokenTr.parent = tr;
		brokenTr.localPosition = Vector3.zero;
		brokenTr.localRotation = Quaternion.identity;
		brokenTr.localScale = Vector3.one;
		MeshFilter mf = brokenBody.AddComponent<MeshFilter>();
		mf.sharedMesh = GetComponent<MeshFilter>().sharedMesh;
		MeshRenderer mr = brokenBody.AddComponent<MeshRenderer>();
		mr.sharedMaterial = GetComponent<MeshRenderer>().sharedMaterial;
		col = GetComponent<Collider>();
		// The part's own mesh or sphere collider moves to the copy and is destroyed on the part,
		// so col refers to the copy. A MeshCollider must be convex to sit on a non-kinematic
		// Rigidbody.
		if (col is MeshCollider) {
			MeshCollider mc = brokenBody.AddComponent<MeshCollider>(); 
			mc.sharedMesh = GetComponent<MeshCollider>().sharedMesh;
			mc.convex = true;
			mc.sharedMaterial = GetComponent<MeshCollider>().sharedMaterial;
			col = mc;
			Destroy(GetComponent<MeshCollider>());
		} else if (col is SphereCollider) {
			SphereCollider sc = brokenBody.AddComponent<SphereCollider>();
			sc.radius = GetComponent<SphereCollider>().radius;
			sc.sharedMaterial = GetComponent<SphereCollider>().sharedMaterial;
			col = sc;
			Destroy(GetComponent<SphereCollider>());
		}
		brokenBody.AddComponent<Rigidbody>();
		brokenBody.SetActive(false);
	}

	public void Initialize(Enemy e) {
		enemy = e;
		float theta = Random.Range(0f, 2 * Mathf.PI);
		// A random point on a circle of radius startRadius, lowered by the enemy's spawnDepth;
		// radius 1 and depth 1 can give (0.71, -1, 0.71).
		startPos = new Vector3(Mathf.Sin(theta), 0, Mathf.Cos(theta)) * startRadius + Vector3.down * e.spawnDepth;
		tr.localPosition = startPos;
		startRot = Random.rotationUniform;
		tr.localRotation = startRot;
		damageDisplaceDir = Random.rotationUniform * Vector3.forward * damageDisplacement;
		// The damage target: a random offset of length damageDisplacement and a tilt of
		// damageRotationAmount degrees about a random axis.
		damageRot = baseRot * Quaternion.AngleAxis(damageRotationAmount, Random.rotationUniform * Vector3.forward);
	}

	Vector3 startPos;
	Quaternion startRot;

	public void Lerp(float t) {
		// A t of 0 is the scattered start pose and a t of 1 is the assembled base pose.
		tr.localPosition = Vector3.Lerp(startPos, basePos, t);
		tr.localRotation = Quaternion.Lerp(startRot, baseRot, t);
	}

	public void Damage(float amount) {
		// Damage accumulates and is clamped to 1, so two hits of 0.6 reach full displacement.
		damage = Mathf.Clamp01(damage + amount);
		UpdateDisplacement();
	}

	void UpdateDisplacement() {
		if (!broken) {
			tr.localPosition = Vector3.Lerp(basePos, basePos + damageDisplaceDir, damage);
			tr.localRotation = Quaternion.Lerp(baseRot, damageRot, damage);
		}
	}

	public void Break(Impact i) {
		if (!broken) {
			broken = true;
			GetComponent<MeshRenderer>().enabled = false;
			if (brokenBody != null) {
				brokenBody.SetActive(true);
				// Detached so the copy moves in world space, apart from the enemy.
				brokenTr.parent = null;
				brokenTr.localScale = Vector3.one;
				col.enabled = true;
				Rigidbody rb = brokenBody.GetComponent<Rigidbody>();
				rb.mass = mass;
				// The knockback plus a random upward part, scaled by a random factor between
				// breakVelMin and breakVelMax, plus random spread scaled by breakVelSpread.
				rb.velocity = (i.knockbackDir * i.knockbackForce + Vector3.up * breakUpwardSpeed * Random.value) * Random.Range(breakVelMin, breakVelMax) + new Vector3(F.randomSignedNormalized, F.randomSignedNormalized, F.randomSignedNormalized) * breakVelSpread;
				rb.angularVelocity = new Vector3(F.randomSignedNormalized, F.randomSignedNormalized, F.randomSignedNormalized) * breakAngVel;
				rb.angularDrag = .05f;
			}
			startTime = Time.timeSinceLevelLoad;
		}
	}

	/// <summary>
	/// Re-parents and hides the copy so the part can be reused when the enemy comes back from the
	/// pool.
	/// </summary>
	public void Reset() {
		broken = false;
		damage = 0;
		tr.localPosition = basePos;
		tr.localRotation = baseRot;
		GetComponent<MeshRenderer>().enabled = true;
		if (brokenBody != null) {
			brokenBody.GetComponent<Rigidbody>().velocity = Vector3.zero;
			brokenBody.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			brokenTr.parent = tr;
			brokenTr.localPosition = Vector3.zero;
			brokenTr.localRotation = Quaternion.identity;
			brokenTr.localScale = Vector3.one;
			brokenBody.SetActive(false);
		}
	}

	void Update() {
		if (broken) {
			// With lifeTime 5 the copy stops colliding after 5 s and is hidden after 5.5 s.
			if (Time.timeSinceLevelLoad - startTime > lifeTime) {
				if (col.enabled) col.enabled = false;
				if (Time.timeSinceLevelLoad - startTime > lifeTime * 1.1f) {
					brokenBody.SetActive(false);
				}
			}
			// Keeps resetting the enemy's death timer until the copy is hidden.
			if (brokenBody.activeInHierarchy) enemy.DelayDeactivation();
		}
	}
}
