/*
 * Breaking a crate that is not yet broken first asks the CollectibleManager found in Awake to
 * spawn treacleCount treacle, then runs the base break.
 */
using UnityEngine;

public class BreakableCrate : BreakableObject
{
	public int treacleCount = 1;
	private CollectibleManager collector;

	protected override void Awake()
	{
		base.Awake();
		collector = FindObjectOfType<CollectibleManager>();
	}

	public override void Break(Vector3 breakDir)
	{
		if (!broken)
		{
			if (collector != null)
			{
				collector.SpawnTreacleAndCollectCombo(tr.position, treacleCount);
			}
		}
		base.Break(breakDir);
	}
}
