/*
 * One trigger in a chain of race checkpoints linked through nextPoint. A RaceParticipant advances
 * its checkpoint count only when it enters the checkpoint right after its last one, and a
 * checkpoint with no nextPoint finishes the race. The player counts only at an activated
 * checkpoint; passing it shows the next one or reports the finish to the RaceManager. A rival
 * reaching the last checkpoint is reported, then sent to walk near the end checkpoint and emote.
 * index and rm are set at run time.
 */
using UnityEngine;

public class RaceCheckpoint : MonoBehaviour
{
    bool activated = false;
    Renderer rend;

    public RaceCheckpoint nextPoint;
    [System.NonSerialized]
    public int index = 0;
    [System.NonSerialized]
    public RaceManager rm;

    void Awake()
    {
        rend = GetComponent<MeshRenderer>();
        // Every checkpoint starts hidden and inactive, so the first one must be activated from
        // outside.
        Deactivate();
    }

    void OnTriggerEnter(Collider other)
    {
        CharacterSimple cs = F.GetTopmostParentComponent<CharacterSimple>(other.transform);
        RaceParticipant part = F.GetTopmostParentComponent<RaceParticipant>(other.transform);
        // A participant whose checkPointIndex is 2 advances to 3 only at the checkpoint with index
        // 3. Re-entering a checkpoint or skipping ahead changes nothing.
        if (part != null && part.checkPointIndex == index - 1)
        {
            part.checkPointIndex++;
            if (nextPoint == null)
            {
                part.finished = true;
                part.nextPoint = null;
            }
            else
            {
                part.nextPoint = nextPoint.transform;
            }
        }
        if (cs != null && !cs.isGhost)
        {
            if (rm != null)
            {
                if (cs.isRivalRacer && nextPoint == null)
                {
                    rm.RivalFinished(cs);
                    // A random 1 to 2 units to either side is added to the end walk offset, so
                    // finishing rivals spread out instead of stacking on one spot.
                    float dirOffset = Random.Range(1f, 2f) * Mathf.Sign(Random.value - .5f);
                    cs.SetWalkTo(rm.endCheckpoint.position + (rm.endCheckpoint.rotation * (rm.endWalkOffset + new Vector3(0f, 1f, dirOffset))), rm.endCheckpoint.TransformDirection(0f, -1f, dirOffset * -.3f));
                    // The emote is chosen when the walk point is reached, from RaceManager's
                    // CharacterWon.
                    cs.walkPointReachedEvent.AddListener(() => { cs.GetComponent<CharacterAnimation>().PlayEmote(rm.CharacterWon(cs) ? "EmoteVictory" : "EmoteLoss"); });
                }
                else if (activated && !cs.isRivalRacer)
                {
                    if (nextPoint != null)
                    {
                        nextPoint.Activate();
                    }
                    else
                    {
                        rm.PlayerFinished();
                    }

                    Deactivate();
                }
            }
        }
    }

    public void Activate()
    {
        activated = true;
        rend.enabled = true;
    }

    public void Deactivate()
    {
        activated = false;
        rend.enabled = false;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        if (nextPoint != null)
        {
            Gizmos.DrawLine(transform.position, nextPoint.transform.position);
        }
    }
}
