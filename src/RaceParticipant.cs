using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RaceParticipant : MonoBehaviour
{
	private Transform tr;

	[System.NonSerialized]
	public CharacterSimple cs;

	[System.NonSerialized]
	public int checkPointIndex;

	[System.NonSerialized]
	public Transform nextPoint;
	[System.NonSerialized]
	public bool finished;

	private void Awake()
    {
		tr = transform;
		cs = GetComponent<CharacterSimple>();
	}

	public void StartRace(RaceCheckpoint startPoint)
	{
		checkPointIndex = 0;
		nextPoint = startPoint.transform;
		finished = false;
	}

	public float SqrDistToNextPoint()
	{
		// A missing next point counts as distance 0, ranking that racer as closest among those on
		// the same checkpoint.
		return nextPoint != null ? (tr.position - nextPoint.position).sqrMagnitude : 0;
	}

	public class RaceParticipantComparer : IComparer<RaceParticipant>
	{
		/// <summary>
		/// Sorts leaders first: finished racers, then higher checkpoint index, then closer to the
		/// next point. Null and equal distances give 0.
		/// </summary>
		int IComparer<RaceParticipant>.Compare(RaceParticipant x, RaceParticipant y)
		{
			if (x == null || y == null)
				return 0;

			// finished racers get priority
			if(x.finished && !y.finished)
			{
				return -1;
			}
			else if(!x.finished && y.finished)
			{
				return 1;
			}

			// the normal stuff after this
			if (x.checkPointIndex != y.checkPointIndex)
			{
				return (x.checkPointIndex > y.checkPointIndex) ? -1 : 1;
			}
			else
			{
				return x.SqrDistToNextPoint().CompareTo(y.SqrDistToNextPoint());
			}
		}
	}
}
