/*
 * Provides a pooled pickup that, after being active for 0.1 seconds, starts flying to the player
 * once the player is within collectRadius. Initialize takes the player and the CollectibleManager
 * from a CollectiblePoolInfo. Collect starts a coroutine that moves the pickup along an arc to the
 * collector, speeding up as it goes. It then fires the player's collect event and reports
 * collectValue to the manager before returning the pickup to the pool. Reset brings a collected
 * pickup back at its start position or at a given position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Collectible : PoolObject
{
    private Transform tr;

    [NonSerialized]
    public Vector3 startPos = Vector3.zero;
    public float collectRadius = 1f;

    private bool collecting = false;
    private bool collected = false;
    private Vector3 collectStart = Vector3.zero;
    private float collectProgress = 0f;
    public float collectSpeed = 1f;
    private float collectSpeedFinal = 1f;
    public float collectAccel = 1f;
    public float collectArc = 1f;
    private float collectSpeedFactor = 1f;

    private CharacterSimple player;
    private Transform playerTr;

    public int collectValue = 1;

    private CollectiblePoolInfo cpi;
    private Transform collector;

    /// <summary>
    /// Time since the last Activate; Update waits until it exceeds 0.1 seconds before checking
    /// distance.
    /// </summary>
    private float activeTime = 0f;
    /// <summary>
    /// When set, completion goes through collectEventSpecial and CollectPartial instead of
    /// collectEvent and Collect.
    /// </summary>
    public bool partial = false;

    protected override void Awake()
    {
        base.Awake();
        tr = transform;
    }

    public override void Initialize(PoolInfo pi)
    {
        base.Initialize(pi);

        if (info is CollectiblePoolInfo)
        {
            cpi = (CollectiblePoolInfo)info;
            player = cpi.player;
            playerTr = cpi.player.transform;
        }
    }

    public override void Activate(Vector3 pos)
    {
        // State is reset only when the pickup is inactive, because base.Activate below sets active
        // to true.
        if (!active)
        {
            startPos = pos;
            transform.position = pos;
            go.SetActive(true);

            collecting = false;
            collected = false;
            collectProgress = 0f;
            activeTime = 0f;
        }

        base.Activate(pos);
    }

    public void Reset()
    {
        if (!active)
        {
            // This only revives pickups that were collected or never spawned; an active pickup is
            // left untouched.
            Activate(startPos);
        }
    }

    public void Reset(Vector3 pos)
    {
        if (!active)
        {
            Activate(pos);
        }
        // If the object is still being collected,
        // deactivate it, and then reactivate it with the given position
        else if (collecting)
        {
            StopAllCoroutines();
            // Clearing active makes Activate below reset the collection state and move the pickup
            // to pos.
            active = false;
            Activate(pos);
        }
    }

    public override void Deactivate()
    {
        if (active)
        {
            base.Deactivate();
            // Hiding the GameObject also stops Update and any running coroutine.
            go.SetActive(false);
        }
    }

    private void Update()
    {
        if (activeTime > 0.1f)
        {
            if (!collecting && !collected && playerTr != null)
            {
                // Distances are compared squared; for example, a radius of 1 collects at any
                // distance up to 1 unit.
                if ((tr.position - playerTr.position).sqrMagnitude <= collectRadius * collectRadius)
                {
                    Collect(playerTr);
                }
            }
        }

        activeTime += Time.deltaTime;
    }

    public void SetPlayer(CharacterSimple p)
    {
        player = p;
        playerTr = p.transform;
    }

    public void SetPlayer(Transform p)
    {
        playerTr = p;
    }

    public void Collect()
    {
        if (playerTr != null)
        {
            Collect(playerTr);
        }
    }

    public void Collect(Transform c)
    {
        // Collections started this way are also reported to the manager through TrackCollectible.
        Collect(c, true);
    }

    public void Collect(bool track)
    {
        if (playerTr != null)
        {
            Collect(playerTr, false);
        }
    }

    public void Collect(Transform c, bool track)
    {
        if (!collecting && !collected)
        {
            collecting = true;
            collectStart = tr.position;
            collector = c;
            // Far pickups advance more slowly in progress: a distance of 25 gives 50/25 = 2,
            // clamped to 1; a distance of 100 gives 0.5; a distance of 500 gives 0.1, clamped to
            // 0.2.
            collectSpeedFactor = Mathf.Clamp(50 / Vector3.Distance(collectStart, c.position), 0.2f, 1);
            StartCoroutine(CollectCycle());

            if (track)
            {
                cpi.manager.TrackCollectible(this);
            }
        }
    }

    private IEnumerator CollectCycle()
    {
        while(collecting)
        {
            // The speed grows with progress; with collectSpeed 1 and collectAccel 1, it starts at
            // 1 per second and reaches 2 per second near the end, then is scaled by the distance
            // factor.
            collectSpeedFinal = collectSpeed * (1 + collectProgress * collectAccel) * collectSpeedFactor;

            collectProgress = Mathf.Clamp01(collectProgress + collectSpeedFinal * Time.deltaTime);

            if (collector != null)
            {
                // The sine term lifts the pickup by up to collectArc at half progress and returns
                // to zero at the start and the end, giving an arc toward the collector's current
                // position.
                tr.position = Vector3.Lerp(collectStart, collector.position, collectProgress) + Vector3.up * Mathf.Sin(collectProgress * Mathf.PI) * collectArc;
            }

            if (collectProgress >= 1)
            {
                collecting = false;
                collected = true;
            }

            yield return null;
        }

        // Without a player, the value is still reported to the manager, but no player event fires.
        if (player != null)
        {
            if (partial)
            {
                player.collectEventSpecial.Invoke();
                cpi.manager.CollectPartial(collectValue);
            }
            else
            {
                player.collectEvent.Invoke();
                cpi.manager.Collect(collectValue);
            }
        }
        else if (partial)
        {
            cpi.manager.CollectPartial(collectValue);
        }
        else
        {
            cpi.manager.Collect(collectValue);
        }

        Deactivate();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, collectRadius);
    }
}
