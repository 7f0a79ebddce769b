using UnityEngine;

// A texture property of a material and how fast its offset scrolls
[System.Serializable]
public class ScrollingTexture
{
	public string name;
	public Vector2 rate;
}
