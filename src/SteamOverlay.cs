using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Events are never fired here; listeners only subscribe.
/// </summary>
public class SteamOverlay : MonoBehaviour
{
	// events to send when the overlay is activated/deactivated
	public static UnityEvent OverlayActivateEvent = new UnityEvent();
	public static UnityEvent OverlayDeactivateEvent = new UnityEvent();
	
	/// <summary>
	/// Never set in this class, so it stays false.
	/// </summary>
	public static bool OverlayActive = false;
}
