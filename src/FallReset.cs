/*
 * Returns an object that falls below fallLimit, checked each physics step. A CharacterSimple that
 * isn't a rival or invincible dies. Rivals and invincible characters respawn at their LevelNPC
 * spawn point. Other objects snap back to the pose recorded in Awake, with their Rigidbody motion
 * cleared.
 */
using UnityEngine;

public class FallReset : MonoBehaviour
{
    private Transform tr;
    public float fallLimit;

    private Vector3 startPos = Vector3.zero;
    private Quaternion startRot = Quaternion.identity;

    private void Awake()
    {
        tr = transform;
        startPos = tr.position;
        startRot = tr.rotation;

        LevelManager lm = FindObjectOfType<LevelManager>();
        if (lm != null)
        {
            // A LevelManager in the scene overrides the inspector value.
            fallLimit = lm.fallLimit;
        }
    }

    private void FixedUpdate()
    {
        if (tr.position.y < fallLimit)
        {
            CharacterSimple cs = GetComponent<CharacterSimple>();

            if (cs != null)
            {
                if (!cs.isRivalRacer && !cs.invincible)
                {
                    cs.Die();
                    // Lifts the body one unit above the limit so the next step doesn't fire again:
                    // limit -50 at y -52 adds 3, giving -49.
                    tr.position += Vector3.up * (fallLimit - tr.position.y + 1f);
                }
                else
                {
                    // Without a LevelNPC, nothing happens here, and the check repeats every step
                    // while the character stays below the limit.
                    LevelNPC lnpc = GetComponent<LevelNPC>();
                    if(lnpc != null){
                        cs.Respawn(lnpc.spawnPosition, lnpc.spawnRotation, true);
                    }
                }
            }
            else
            {
                tr.position = startPos;
                tr.rotation = startRot;
                Rigidbody rb = GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }
    }
}
