using UnityEngine;

// A vector property of a material and how fast it scrolls
[System.Serializable]
public class ScrollingVector
{
	public string name;
	public Vector4 rate;
}
