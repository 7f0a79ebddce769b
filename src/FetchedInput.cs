/*
 * Wraps one input reading; only values above Mathf.Epsilon count as pressed.
 */
using UnityEngine;

public struct FetchedInput
{
	public float floatValue;
	public bool boolValue;

	public FetchedInput(float val)
	{
		this.floatValue = val;
		this.boolValue = val > Mathf.Epsilon;
	}
}
