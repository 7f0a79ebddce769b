using System.Collections.Generic;
using UnityEngine;
// Use this class for anything that doesn't make sense to
// belong somewhere else, or just to reduce code redundancy
public static class F
{
	/// <summary>
	/// Float Random.Range includes both ends, so the result lies in [-1, 1].
	/// </summary>
	public static float randomSignedNormalized { get { return Random.Range(-1f, 1f); } }

	public static float QuadraticSmooth(float t)
	{
		// Ease in-out: 0.25 gives 0.125, 0.5 gives 0.5, 0.75 gives 0.875.
		return t < 0.5 ? 2 * Mathf.Pow(t, 2) : 1 - 2 * Mathf.Pow(1 - t, 2);	
	}

	// Max absolute value from a list of floats
	public static float MaxAbs(params float[] nums)
	{
		// Returns the signed value: (3, -5, 4) gives -5, and ties keep the earlier. An empty array
		// throws IndexOutOfRangeException.
		float largest = nums[0];

		for (int i = 0; i < nums.Length; i++)
		{
			if (Mathf.Abs(nums[i]) > Mathf.Abs(largest))
				largest = nums[i];
		}

		return largest;
	}

	// Max magnitude (sqrMagnitude) from list of Vector2s
	public static Vector2 MaxVector2(params Vector2[] vectors)
	{
		// As with MaxAbs, empty input throws and ties keep the earlier.
		Vector2 largest = vectors[0];

		for (int i = 0; i < vectors.Length; i++)
		{
			if (vectors[i].sqrMagnitude > largest.sqrMagnitude)
				largest = vectors[i];
		}

		return largest;
	}

	// Searches up the transform's family and returns the topmost instance of the desired component
	public static T GetTopmostParentComponent<T>(this Transform tr)
	{
		// Initialize to whatever it could possibly be
		T ret = tr.GetComponent<T>();

		// Keep trying to get parents
		while (tr.parent != null)
		{
			// Update to the next parent's component, if it exists
			if (tr.parent.GetComponent<T>() != null)
				ret = tr.parent.GetComponent<T>();

			// Go to next parent
			tr = tr.parent;
		}

		return ret;
	}

	// Returns the first instance a component in the heirarchy, not necessarily the topmost, so much more efficient
	public static T GetFirstParentComponent<T>(this Transform tr)
	{
		// Initialize to whatever it could possibly be
		T ret = tr.GetComponent<T>();

		// Keep trying to get parents
		while (tr.parent != null)
		{
			// The object's own component counts only if it has no parent. Otherwise the search
			// starts at the parent and yields null if no ancestor has one.
			ret = tr.parent.GetComponent<T>();

			// Return if there's not null
			if (ret != null)
				return ret;

			// Go to next parent
			tr = tr.parent;
		}

		return ret;
	}

	// Formats a time to a string
	public static string TimeFormat(float time)
	{
		// 125.5 gives 02:05.50. Minutes are not capped at 59, so 3600 gives 60:00.00.
		return Mathf.Floor(time / 60).ToString("00") + ":" + Mathf.Floor(time % 60).ToString("00")
					+ "." + Mathf.Floor((time * 100) % 100).ToString("00");
	}

	// Shuffles whatever is put in the array, mostly used for character customization
	public static void Shuffle<T>(this T[] array)
	{
		for (int n = array.Length - 1; n > 0; --n)
		{
			// Fisher–Yates in place. Integer Random.Range excludes its max, so k lies in [0, n].
			int k = Random.Range(0, n + 1);
			T temp = array[k];
			array[k] = array[n];
			array[n] = temp;
		}
	}

	// Shuffle overload that works for lists
	public static void Shuffle<T>(this List<T> array)
	{
		for (int n = array.Count - 1; n > 0; --n)
		{
			int k = Random.Range(0, n + 1);
			T temp = array[k];
			array[k] = array[n];
			array[n] = temp;
		}
	}

	// Does not modify whatever is put in
	// Method for Vector3, may seem silly, but helps with readability
	public static Vector3 FlatNormalize(this Vector3 vec)
	{
		// A vertical vector flattens to zero, which normalizes to zero.
		return new Vector3(vec.x, 0, vec.z).normalized;
	}

	public static Vector3 Flatten(this Vector3 vec) {
		return new Vector3(vec.x, 0, vec.z);
	}

	// Methods for calling layer changer on an object, if something happens to have attached
	public static void TryChangeRendererLayers(this GameObject target, int layer)
	{
		RendererLayerChanger rlc = target.GetComponent<RendererLayerChanger>();
		if (rlc != null)
			rlc.ChangeLayers(layer);
	}

	public static void TryResetRendererLayers(this GameObject target)
	{
		RendererLayerChanger rlc = target.GetComponent<RendererLayerChanger>();
		if (rlc != null)
			rlc.ResetLayers();
	}

	public static string IntToOrdinal(int n) {
		// 11, 12 and 13 (also 111, 112) take th, and 21 gives 21st. Negatives get th.
		if (n % 100 >= 11 && n % 100 <= 13)
			return n + "th";

		switch (n % 10) {
			case 1:
				return n + "st";
			case 2:
				return n + "nd";
			case 3:
				return n + "rd";
			default:
				return n + "th";
		}
	}
}
