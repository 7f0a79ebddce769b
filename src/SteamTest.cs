/*
 * Declares an empty component with no fields or methods, so it does nothing.
 */
using UnityEngine;

public class SteamTest : MonoBehaviour 
{
}
