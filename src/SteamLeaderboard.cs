/*
 * Declares an empty component, so adding it to an object has no effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class SteamLeaderboard : MonoBehaviour
{
}
