/*
 * Exposes a static Initialized flag whose getter returns false on every call.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	public static bool Initialized
	{
		get
		{
			return false;
		}
	}
}
