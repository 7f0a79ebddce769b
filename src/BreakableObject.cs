/*
 * Makes a prop that breaks when a player spin or dash trigger touches it: its meshes, LOD group
 * and collider are switched off, and a sound and a particle burst play. Awake caches components,
 * gives the prop a random 90-degree facing and subscribes DisableReset to the player manager's
 * CheckpointEvent. Break subscribes Reset to the level state manager's ResetEvent, so a level
 * reset restores the prop. Reset and DisableReset both remove that listener, so after a
 * CheckpointEvent fires, later resets leave an already broken prop broken.
 */
using UnityEngine;

public class BreakableObject : MonoBehaviour, IPlayerHittable
{
    protected Transform tr;
    protected GameObject go;
    protected AudioSource snd;
    protected Transform particleChild;
    protected ParticleSystem breakParticles;
    protected LevelStateManager lsm;
    protected PlayerManager pm;
    protected Renderer[] rends;
    protected LODGroup lodGroup;
    protected Collider col;

    /// <summary>
    /// Set by Break and cleared by Reset; while it is true, trigger hits are ignored and Break does
    /// nothing.
    /// </summary>
    protected bool broken = false;

    protected virtual void Awake()
    {
        tr = transform;
        go = gameObject;

        // Only MeshRenderers under this object are collected, and Break and Reset toggle exactly
        // these.
        rends = GetComponentsInChildren<MeshRenderer>();
        lodGroup = GetComponent<LODGroup>();

        col = GetComponent<Collider>();
        snd = GetComponent<AudioSource>();

        // The first child must carry the break ParticleSystem, because it is rotated to face the
        // break direction.
        particleChild = tr.GetChild(0);
        breakParticles = particleChild.GetComponent<ParticleSystem>();

        lsm = FindObjectOfType<LevelStateManager>();
        pm = FindObjectOfType<PlayerManager>();

        if (pm != null)
        {
            pm.CheckpointEvent.AddListener(DisableReset);
        }

        // Round(Random.Range(0, 4)) gives a whole number from 0 to 4, so the prop turns about
        // world up by a multiple of 90 degrees; for example, 2.6 rounds to 3, which gives 270
        // degrees.
        tr.Rotate(Vector3.up * 90 * Mathf.Round(Random.Range(0f, 4f)), Space.World);
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (broken)
            return;

        // This stays zero when the other collider has no Rigidbody, and a dash break then receives
        // a zero direction.
        Vector3 otherVel = Vector3.zero;
        if (other.attachedRigidbody != null)
        {
            otherVel = other.attachedRigidbody.velocity;
        }

        if (other.CompareTag(LayerInfo.playerSpinTag))
        {
            OnPlayerSpinCollision(other, otherVel, 0f);

            // The impact is sent to the CharacterSimple on the root of the hitting collider's
            // hierarchy, after the break has run.
            CharacterSimple cs = other.transform.root.GetComponent<CharacterSimple>();
            if (cs != null)
            {
                SendPlayerImpact(cs);
            }
        }
        else if (other.CompareTag(LayerInfo.playerDashTag))
        {
            OnPlayerDashCollision(other, otherVel, 0f);

            CharacterSimple cs = other.transform.root.GetComponent<CharacterSimple>();
            if (cs != null)
            {
                SendPlayerImpact(cs);
            }
        }
    }

    public virtual void OnPlayerSpinCollision(Collider playerCol, Vector3 playerVel, float damage)
    {
        // A spin hit bursts outward along the line from the player to the prop.
        Break((tr.position - playerCol.transform.position).normalized);
    }

    public virtual void OnPlayerDashCollision(Collider playerCol, Vector3 playerVel, float damage)
    {
        // A dash hit bursts along the player's velocity instead.
        Break(playerVel);
    }

    public virtual void SendPlayerImpact(CharacterSimple player)
    {
        player.ReceiveSentImpact(tr.position, tr);
    }

    public virtual void Break(Vector3 breakDir)
    {
        if (!broken)
        {
            broken = true;

            lodGroup.enabled = false;
            for (int i = 0; i < rends.Length; i++)
            {
                rends[i].enabled = false;
            }
            col.enabled = false;
            snd.Play();

            particleChild.rotation = Quaternion.LookRotation(breakDir, Vector3.up);
            breakParticles.Play();

            if (lsm != null)
            {
                // Listening starts only once the prop is broken, so props that are still whole are
                // never in the reset event.
                lsm.ResetEvent.AddListener(Reset);
            }
        }
    }

    public virtual void Reset()
    {
        broken = false;

        lodGroup.enabled = true;
        for (int i = 0; i < rends.Length; i++)
        {
            rends[i].enabled = true;
        }
        col.enabled = true;
        breakParticles.Clear();

        // Unsubscribing here stops the same prop being reset again until it breaks once more.
        DisableReset();
    }

    public virtual void DisableReset()
    {
        if (lsm != null)
        {
            lsm.ResetEvent.RemoveListener(Reset);
        }
    }
}
