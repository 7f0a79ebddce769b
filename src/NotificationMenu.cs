using UnityEngine;
using UnityEngine.UI;

// Simple display menu, caches string input and
// displays it to screen
public class NotificationMenu : Menu
{
	public Text message;

	// Menu has only been activated
	// Get the string, show notification
	public override void Activate()
	{
		base.Activate();

		if (menuManager != null)
		{
			// This reads the shared activation data, so it must be set before the push.
			message.text = menuManager.GetMenuActivationData().stringData;
		}
	}
}
