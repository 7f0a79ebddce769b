/*
 * Main menu that confirms before quitting the game: PushMenuQuit flags the quit and gives the
 * confirmation menu its message, and when this menu is active again OnActivationEnd quits through
 * the level manager if the return data's boolData is true.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

public class MainMenu : Menu
{
	private LevelStateManager levelManager;
	private bool quitting = false;

	protected override void Awake()
	{
		base.Awake();

		levelManager = FindObjectOfType<LevelStateManager>();
	}

	protected override void OnActivationEnd()
	{
		base.OnActivationEnd();

		if (menuManager != null)
		{
			if (menuManager.GetMenuReturnData().boolData)
			{
				if (quitting)
					QuitGame();
			}
		}
		
		// Cleared on every reactivation, so returning from any other submenu cannot trigger a
		// quit.
		quitting = false;
	}

	public void PushMenuQuit(Menu menu)
	{
		if (menuManager != null)
		{
			if (menu is ConfirmationMenu)
			{
				quitting = true;
				menuManager.SetMenuActivationData(new MenuData("Are you sure you want to quit the game?"));
			}
		}

		PushMenu(menu);
	}

	void QuitGame()
	{
		if (levelManager != null)
			levelManager.ExitGame();
	}
}
