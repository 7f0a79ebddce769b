/*
 * Initializes a chain of loose segments against the hierarchy root, then steps each one on every
 * physics update, in array order.
 */
using UnityEngine;

public class LoostSegmentControl : MonoBehaviour {

	private Transform tr;
	public LooseSegment[] segments;

	void Awake()
	{
		tr = transform;

		for(int i=0; i< segments.Length; i++)
		{
			segments[i].Initialize((i==0), (i / (segments.Length-1f)), tr.root);
		}
	}

	void FixedUpdate()
	{
		for (int i = 0; i < segments.Length; i++)
		{
			segments[i].UpdateMotion();
		}
	}

}
