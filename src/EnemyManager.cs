/*
 * Spawns enemy waves into SpawnMesh areas from object pools attached to this GameObject, one pool
 * per enemy type. Meshes without a trigger are checked in Update by distance to the player and
 * spawn a whole wave at once on entry. Triggered meshes call Spawn, which starts a coroutine that
 * places enemies one at a time. Spawned enemies are tracked so SetEnemyState and the Deactivate
 * methods can switch them off, and the static DeactivationEvent lets others react once to an
 * immediate clear.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class EnemyManager : MonoBehaviour
{
    CharacterSimple player;
    public GameObject[] enemyPrefabs;
    private ObjectPool[] enemyPools;
    /// <summary>
    /// poolTypes[i] is the enemy type of enemyPools[i]'s prefab, filled in Awake.
    /// </summary>
    private Enemy.EnemyType[] poolTypes;
    private List<Enemy> enemies = new List<Enemy>();
    private List<Enemy.EnemyType> currentSpawnTypes = new List<Enemy.EnemyType>();
    private SpawnMesh[] meshes;

    /// <summary>
    /// Static, so it outlives any one manager; its listeners run once and are then removed.
    /// </summary>
    public static UnityEvent DeactivationEvent = new UnityEvent();

    public Events.SpawnMeshEvent SpawnEvent;

    public static bool triggersEnabled = true;

    private bool enemiesOn;

    private void Awake()
    {
        // Reset here because the static value persists from any earlier manager.
        triggersEnabled = true;
        enemyPools = GetComponents<ObjectPool>();
        poolTypes = new Enemy.EnemyType[enemyPools.Length];
        meshes = FindObjectsOfType<SpawnMesh>();

        player = FindObjectsOfType<CharacterSimple>().Where(cs => !cs.isRivalRacer && !cs.isGhost).FirstOrDefault();
        var lm = FindObjectOfType<LevelManager>();
        var cm = FindObjectOfType<CollectibleManager>();
        // Pools are initialized only when a player is found, and all pools share one
        // EnemyPoolInfo.
        if (player != null && enemyPools != null)
        {
            EnemyPoolInfo poolInfo = new EnemyPoolInfo(player, lm, cm);
            for (int i = 0; i < enemyPools.Length; i++)
            {
                enemyPools[i].Initialize(poolInfo);
                poolTypes[i] = Enemy.ComponentToType(enemyPools[i].prefab.GetComponent<Enemy>());
            }
        }

        if (meshes != null)
        {
            for (int i = 0; i < meshes.Length; i++)
            {
                // Spawn points are computed once, before Update or Spawn reads them.
                meshes[i].CalculatePoints();
            }
        }
        // enemiesOn starts false, so this counts as a change, but to on, so nothing is
        // deactivated.
        SetEnemyState(true);
    }

    void Start()
    {
        // Clears listeners left on the static event.
        DeactivationEvent.RemoveAllListeners();
    }

    void Update()
    {
        if (enemiesOn && player != null && meshes != null && enemyPools != null)
        {
            if (meshes.Length > 0 && enemyPools.Length > 0)
            {
                for (int i = 0; i < meshes.Length; i++)
                {
                    SpawnMesh mesh = meshes[i];
                    if (!mesh.useTrigger)
                    {
                        // containsPlayer first holds last frame's result. A wave spawns only on
                        // the frame the player crosses into playerDetectRadius, not while they
                        // stay inside.
                        mesh.didContainPlayer = mesh.containsPlayer;
                        if ((player.rb.position - mesh.center).sqrMagnitude < mesh.playerDetectRadius * mesh.playerDetectRadius)
                        {
                            mesh.containsPlayer = true;
                            if (mesh.containsPlayer && !mesh.didContainPlayer)
                            {
                                bool isWave = false;
                                // A negative maxWaves means no wave limit, as in Spawn.
                                if (mesh.EnemiesDefeated() && (mesh.waveCount < mesh.maxWaves || mesh.maxWaves < 0))
                                {
                                    currentSpawnTypes.Clear();
                                    mesh.spawnedEnemies.Clear();
                                    for (int j = 0; j < poolTypes.Length; j++)
                                    {
                                        if (mesh.enemies.Contains(poolTypes[j]))
                                        {
                                            currentSpawnTypes.Add(poolTypes[j]);
                                        }
                                    }
                                    // Spawn points are drawn at random without reuse, so a wave
                                    // has at most as many enemies as points. With maxActiveEnemies
                                    // 4, six points give 4 enemies and two points give 2.
                                    List<Vector3> validSpawns = mesh.spawnPoints.ToList();
                                    for (int j = 0; j < mesh.maxActiveEnemies; j++)
                                    {
                                        if (validSpawns.Count > 0)
                                        {
                                            int chosenSpawn = Random.Range(0, validSpawns.Count);
                                            // The pool is found by casting the chosen type to an
                                            // int. This relies on the pool at that index holding
                                            // that type, that is, on pool order matching the enum
                                            // order.
                                            var newEnemy = enemyPools[(int)currentSpawnTypes[Random.Range(0, currentSpawnTypes.Count)]].Spawn(validSpawns[chosenSpawn], mesh).GetComponent<Enemy>();
                                            // Tracked as SpawnRoutine tracks its enemies, so they are
                                            // switched off with the others.
                                            if (!enemies.Contains(newEnemy))
                                            {
                                                enemies.Add(newEnemy);
                                            }
                                            validSpawns.RemoveAt(chosenSpawn);
                                            if (!isWave)
                                            {
                                                // waveCount rises once per wave, as in Spawn.
                                                mesh.waveCount++;
                                                SpawnEvent.Invoke(mesh);
                                            }
                                            isWave = true;
                                        } else {
                                            // Ends the loop once the spawn points run out.
                                            j = mesh.maxActiveEnemies;
                                        }
                                    }
                                }
                            }
                        } else {
                            mesh.containsPlayer = false;
                        }
                    }
                }
            }
        }
    }

    public void SetEnemyState(bool isOn)
    {
        triggersEnabled = isOn;
        // Only a change from on to off despawns; setting off again only clears triggersEnabled.
        bool changed = enemiesOn != isOn;
        enemiesOn = isOn;
        if (changed && !enemiesOn)
        {
            DeactivateEnemies();
        }
    }

    public void DeactivateEnemies()
    {
        triggersEnabled = false;
        for (int i = 0; i < enemies.Count; i++)
        {
            // Enemies are told to begin despawning rather than deactivated outright, and they stay
            // in the list.
            enemies[i].DespawnStart();
        }
    }

    public void DeactivateAllEnemiesNow()
    {
        triggersEnabled = false;
        DeactivateAllEnemiesNowNoTriggerDisable();
    }

    /// <summary>
    /// Deactivates every tracked enemy at once, then fires and clears the static event, leaving
    /// triggersEnabled as it was.
    /// </summary>
    public void DeactivateAllEnemiesNowNoTriggerDisable()
    {
        for (int i = 0; i < enemies.Count; i++)
        {
            enemies[i].Deactivate();
        }
        DeactivationEvent.Invoke();
        DeactivationEvent.RemoveAllListeners();
    }

    public void Spawn(SpawnMesh sm)
    {
        // Uses the same wave rule as Update: the mesh must be cleared and, unless maxWaves is
        // negative, below its wave limit.
        if (sm.EnemiesDefeated() && (sm.waveCount < sm.maxWaves || sm.maxWaves < 0))
        {
            currentSpawnTypes.Clear();
            sm.spawnedEnemies.Clear();
            for (int j = 0; j < poolTypes.Length; j++)
            {
                if (sm.enemies.Contains(poolTypes[j]))
                {
                    currentSpawnTypes.Add(poolTypes[j]);
                }
            }
            sm.waveCount++;
            StartCoroutine(SpawnRoutine(sm));
        }
    }

    IEnumerator SpawnRoutine(SpawnMesh sm)
    {
        List<Vector3> validSpawns = sm.spawnPoints.ToList();
        // A copy, so a later Spawn refilling currentSpawnTypes leaves this wave's types alone.
        List<Enemy.EnemyType> spawnTypes = currentSpawnTypes.ToList();
        for (int j = 0; j < sm.maxActiveEnemies; j++)
        {
            if (validSpawns.Count > 0)
            {
                int chosenSpawn = Random.Range(0, validSpawns.Count);
                var newEnemy = enemyPools[(int)spawnTypes[Random.Range(0, spawnTypes.Count)]].Spawn(validSpawns[chosenSpawn], sm).GetComponent<Enemy>();
                if (!enemies.Contains(newEnemy))
                {
                    enemies.Add(newEnemy);
                }
                validSpawns.RemoveAt(chosenSpawn);
                // Unlike Update, SpawnEvent fires for each enemy placed.
                SpawnEvent.Invoke(sm);
            } else {
                j = sm.maxActiveEnemies;
            }
            // A random wait of .1 to .5 s follows each placement, including the last.
            yield return new WaitForSeconds(Random.Range(.1f, .5f));
        }
    }
}

/// <summary>
/// Bundle of scene references handed to every enemy pool through Initialize.
/// </summary>
public class EnemyPoolInfo : PoolInfo
{
    public CharacterSimple player;
    public LevelManager levelProps;
    public CollectibleManager collector;

    public EnemyPoolInfo(CharacterSimple cs, LevelManager lm, CollectibleManager cm)
    {
        player = cs;
        levelProps = lm;
        collector = cm;
    }
}
