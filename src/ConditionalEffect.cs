using UnityEngine;

// Allows values to be set under a condition, in much the same way as Lerp
// But only 2 float values
public class ConditionalEffect
{
	public float normalizedValue
	{
		// Not inverted gives 0 at falseValue and 1 at trueValue. Inverted gives 1 at falseValue,
		// e.g. f=4, t=2, value 4 gives 1. Equal ends divide by zero.
		get {
			// Positive slope
			if (!inverted)
				return (value - falseValue) / (trueValue - falseValue);
			// Negative slope
			else
				return (value - trueValue) / (falseValue - trueValue);
		}
	}

	public System.Func<bool> condition = () => false;
	public float value = 0f;
	public float falseValue = 0f;
	public float trueValue = 1f;
	public float falseRate = 1f;
	public float trueRate = 1f;

	private bool inverted = false;

	// Default constructor, value by default initialized to zero
	public ConditionalEffect() {}

	public ConditionalEffect(float f, float t)
	{
		falseValue = f;
		trueValue = t;

		value = f;

		// Inverted when falseValue is larger, so the clamp bounds swap in Update.
		inverted = f > t;
	}

	public ConditionalEffect(float f, float t, float r)
	{
		falseValue = f;
		trueValue = t;

		trueRate = r;
		falseRate = r;

		value = f;

		inverted = f > t;
	}
	
	public ConditionalEffect(float f, float t, float r1, float r2)
	{
		falseValue = f;
		trueValue = t;

		trueRate = r1;
		falseRate = r2;

		value = f;

		inverted = f > t;
	}

	public bool ConditionTrue()
	{
		return condition();
	}

	public void Update()
	{
		// Rates are units per second of scaled time, and value always stays between the two ends.
		if (!inverted)
		{
			// Straight Slope
			value = (condition()) ? Mathf.Clamp(value + trueRate * Time.deltaTime, falseValue, trueValue)
				: Mathf.Clamp(value - falseRate * Time.deltaTime, falseValue, trueValue);
		}
		else
		{
			// Inverted Slope
			value = (condition()) ? Mathf.Clamp(value - trueRate * Time.deltaTime, trueValue, falseValue)
				: Mathf.Clamp(value + falseRate * Time.deltaTime, trueValue, falseValue);
		}
	}
}
