/*
 * Spawns the level's treacle and partial collectibles from marker children through object pools,
 * counts what the player collects, and can roll back to a checkpoint. Combo rewards are queued,
 * and Update spawns one already-collected treacle at a time with a gap that shrinks as the queue
 * grows. TrackCollected and TrackCollectible record the state that ResetCollectibles restores.
 * ClearTrackState starts a new checkpoint.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

public class CollectibleManager : MonoBehaviour
{
    public ObjectPool treaclePool;
    public Transform treacleGroup;
    public ObjectPool partialCollectiblePool;
    public Transform partialCollectibleGroup;
    public float treacleHeight;

    private CharacterSimple player;

    private int collectCount = 0;
    private int trackedCollectCount = 0;
    private int partialCollectCount = 0;
    private int trackedPartialCollectCount = 0;

    public int partialCollectMax = 0;
    public UnityEvent allPartialCollectedEvent;
    
    /// <summary>
    /// trackedCollectibles and collectibleStartPositions are parallel lists: entry i of one belongs
    /// to entry i of the other, and ResetCollectibles relies on this.
    /// </summary>
    private List<Collectible> trackedCollectibles = new List<Collectible>();
    /// <summary>
    /// Treacle spawned already collected since the last reset; these are deactivated on reset.
    /// </summary>
    private List<Collectible> trackedCollectiblesTemp = new List<Collectible>();
    private List<Vector3> collectibleStartPositions = new List<Vector3>();
    private List<Vector3> comboCollectibles = new List<Vector3>();

    private void Awake()
    {
        // The player is the first CharacterSimple that is neither a rival racer nor a ghost. With
        // no such player, no pool is initialized or filled.
        player = FindObjectsOfType<CharacterSimple>().Where(cs => !cs.isRivalRacer && !cs.isGhost).FirstOrDefault();
        if (player != null)
        {
            if (treaclePool != null && treacleGroup != null)
            {
                CollectiblePoolInfo poolInfo = new CollectiblePoolInfo(player, this);
                treaclePool.Initialize(poolInfo);
                foreach (Transform child in treacleGroup)
                {
                    // Only active treacle markers spawn, raised by treacleHeight. Every partial
                    // marker spawns at its own position.
                    if (child.gameObject.activeSelf)
                    {
                        treaclePool.Spawn(child.position + Vector3.up * treacleHeight);
                    }
                }
            }

            if (partialCollectiblePool != null && partialCollectibleGroup != null)
            {
                CollectiblePoolInfo poolInfo = new CollectiblePoolInfo(player, this);
                partialCollectiblePool.Initialize(poolInfo);
                foreach (Transform child in partialCollectibleGroup)
                {
                    partialCollectiblePool.Spawn(child.position);
                }
            }
        }
    }

    public void SpawnTreacle(Vector3 pos)
    {
        treaclePool.Spawn(pos);
    }

    public void SpawnTreacleAndCollect(Vector3 pos)
    {
        var col = treaclePool.Spawn(pos).GetComponent<Collectible>();
        col.Collect(false);
        trackedCollectiblesTemp.Add(col);
    }

    /// <summary>
    /// Only queues count entries at pos; Update spawns them later, in order.
    /// </summary>
    public void SpawnTreacleAndCollect(Vector3 pos, int count)
    {
        for (int i = 0; i < count; i++)
        {
            comboCollectibles.Add(pos);
        }
    }

    private float comboCollectTime = 0f;
    public float comboCollectDelay = .1f;
    public int maxComboCollectAmount = 10;

    private void Update()
    {
        comboCollectTime = Mathf.Max(0f, comboCollectTime - Time.deltaTime);
        if (comboCollectibles.Count > 0 && comboCollectTime == 0f)
        {
            var col = treaclePool.Spawn(comboCollectibles[0]).GetComponent<Collectible>();
            col.Collect(false);
            trackedCollectiblesTemp.Add(col);
            // With comboCollectDelay .1 and 25 entries queued, the next spawn waits .1 × (1 − .5)
            // = .05 s. At 50 or more queued the product is 0, so it is held at .01 s.
            comboCollectTime = Mathf.Max(.01f, comboCollectDelay * (1f - Mathf.Clamp01(comboCollectibles.Count / 50f)));
            comboCollectibles.RemoveAt(0);
        }
    }

    public void SpawnTreacleAndCollectCombo(Vector3 pos)
    {
        // Lerp clamps comboValue to 0 to 1, so this queues between 1 and maxComboCollectAmount
        // entries. With a max of 10, a comboValue of 0 gives 1 and a comboValue of 1 gives 10.
        int cnt = Mathf.RoundToInt(Mathf.Lerp(1f, maxComboCollectAmount, player.comboValue));
        for (int i = 0; i < cnt; i++)
        {
            comboCollectibles.Add(pos);
        }
    }

    public void SpawnTreacleAndCollectCombo(Vector3 pos, int count)
    {
        // count is added on top of the combo amount, so count 3 with comboValue 1 and a max of 10
        // queues 13.
        int cnt = count + Mathf.RoundToInt(Mathf.Lerp(1f, maxComboCollectAmount, player.comboValue));
        for (int i = 0; i < cnt; i++)
        {
            comboCollectibles.Add(pos);
        }
    }

    public int GetCollectCount()
    {
        return collectCount;
    }

    public int GetPartialCollectCount()
    {
        return partialCollectCount;
    }

    public void Collect(int count)
    {
        collectCount += count;
    }

    public void CollectPartial(int count)
    {
        partialCollectCount += count;
        // A max of 0 or less turns the event off. Otherwise it fires on every call that leaves the
        // count at or above the max, not only the first.
        if (partialCollectMax > 0)
        {
            if (partialCollectCount >= partialCollectMax)
            {
                allPartialCollectedEvent.Invoke();
            }
        }
    }

    public void TrackCollected()
    {
        trackedCollectCount = collectCount;
        trackedPartialCollectCount = partialCollectCount;
    }

    /// <summary>
    /// Counts go back to the checkpoint values, collected-on-spawn treacle is removed, and tracked
    /// collectibles are reactivated at their start positions. Then every list, the combo queue
    /// included, is emptied, so tracking must be rebuilt after each reset.
    /// </summary>
    public void ResetCollectibles()
    {
        collectCount = trackedCollectCount;
        partialCollectCount = trackedPartialCollectCount;

        for (int i = 0; i < trackedCollectiblesTemp.Count; i++)
        {
            if (trackedCollectiblesTemp[i] != null)
            {
                trackedCollectiblesTemp[i].Deactivate();
            }
        }

        for (int i = 0; i < trackedCollectibles.Count; i++)
        {
            trackedCollectibles[i].gameObject.SetActive(true);
            trackedCollectibles[i].Reset(collectibleStartPositions[i]);
        }

        comboCollectibles.Clear();
        trackedCollectibles.Clear();
        trackedCollectiblesTemp.Clear();
        collectibleStartPositions.Clear();
    }

    public void TrackCollectible(Collectible c)
    {
        trackedCollectibles.Add(c);
        collectibleStartPositions.Add(c.startPos);
    }

    /// <summary>
    /// Makes the current counts the new checkpoint and forgets tracked collectibles, so a later
    /// reset does not restore them. trackedCollectiblesTemp is kept.
    /// </summary>
    public void ClearTrackState()
    {
        TrackCollected();
        trackedCollectibles.Clear();
        collectibleStartPositions.Clear();
    }
}
