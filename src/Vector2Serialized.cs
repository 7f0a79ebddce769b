using UnityEngine;

// Vector2 as plain fields, for saving ghosts
[System.Serializable]
public struct Vector2Serialized
{
	public float x, y;

	public Vector2Serialized(float x, float y)
	{
		this.x = x;
		this.y = y;
	}

	public static implicit operator Vector2Serialized(Vector2 v)
	{
		return new Vector2Serialized(v.x, v.y);
	}
}
