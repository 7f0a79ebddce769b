/*
 * Holds a Vector3 as three plain floats that convert both ways with Vector3 and subtract component
 * by component.
 */
using UnityEngine;

// Vector3 as plain fields, for saving ghosts
[System.Serializable]
public struct Vector3Serialized
{
	public float x, y, z;

	public Vector3Serialized(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static implicit operator Vector3(Vector3Serialized v)
	{
		return new Vector3(v.x, v.y, v.z);
	}

	public static implicit operator Vector3Serialized(Vector3 v)
	{
		return new Vector3Serialized(v.x, v.y, v.z);
	}

	public static Vector3Serialized operator -(Vector3Serialized a, Vector3Serialized b)
	{
		return new Vector3Serialized(a.x - b.x, a.y - b.y, a.z - b.z);
	}
}
