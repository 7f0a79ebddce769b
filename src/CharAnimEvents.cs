/*
 * Forwards Step, Land, IdleEnd and EmoteEnd calls to inspector-assigned UnityEvents, dropping Step
 * calls that arrive within minStepInterval seconds of the last accepted step.
 */
using UnityEngine;
using UnityEngine.Events;

public class CharAnimEvents: MonoBehaviour
{
	public UnityEvent StepEvent;
	public UnityEvent LandEvent;
	public UnityEvent idleAnimEndEvent;
	public UnityEvent emoteAnimEndEvent;

	public float minStepInterval = 0f;
	private float stepTime = 0f;

	public void Step()
	{
		// The comparison is strict: with an interval of 0.2, a step 0.15 s after the last one is
		// dropped and its time is not recorded.
		if(Time.timeSinceLevelLoad - stepTime > minStepInterval)
		{
			stepTime = Time.timeSinceLevelLoad;
			StepEvent.Invoke();	
		}
	}

	public void Land()
	{
		LandEvent.Invoke();
	}

	public void IdleEnd()
	{
		idleAnimEndEvent.Invoke();
	}

	public void EmoteEnd()
	{
		emoteAnimEndEvent.Invoke();
	}
}
