/*
 * Pause menu that resumes the level only after its fade-out and confirms restart or quit.
 * PushMenuRestart and PushMenuQuit set a flag and the confirmation message before pushing; when
 * this menu becomes active again, OnActivationEnd acts on the flag if the return data's boolData
 * is true, then clears both flags. PopMenu starts Resume, which waits for CanPause before
 * resuming.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class PauseMenu : Menu
{
	private LevelStateManager levelManager;
	private bool restarting = false;
	private bool quitting = false;
	
	protected override void Awake()
	{
		base.Awake();

		levelManager = FindObjectOfType<LevelStateManager>();
	}

	/// <summary>
	/// Repeats the base class check so Resume is only started when the base call will really pop
	/// this menu.
	/// </summary>
	public override void PopMenu()
	{
		if (menuManager != null && cGroup != null)
		{
			// Cancel the pausing event before popping
			if (cGroup.interactable
				&& (menuManager.GetActiveMenu() == this))
				StartCoroutine(Resume());
		}

		base.PopMenu();
	}
	
	/// <summary>
	/// Menu fades with unscaled time, so this wait finishes however the game clock is set.
	/// </summary>
	private IEnumerator Resume()
	{
		// Wait until the pause menu has faded out
		yield return new WaitUntil(() => CanPause());

		if (levelManager != null)
			levelManager.Resume(true);
	}
	
	public bool CanPause()
	{
		if (cGroup != null)
		{
			return cGroup.alpha < 0.01f;
		}
		// Without a canvas group there is no fade to wait for, so pausing and resuming are never
		// delayed.
		return true;
	}

	// If the user selects to Restart or Quit, the level manager methods are called after
	// the menu closing animation is finished
	protected override void OnActivationEnd()
	{
		base.OnActivationEnd();

		if (menuManager != null)
		{
			if (menuManager.GetMenuReturnData().boolData)
			{
				if (restarting)
					RestartLevel();
				else if (quitting)
					QuitLevel();
			}
		}
		
		// Both flags reset on every reactivation, so a cancelled confirmation cannot fire later.
		restarting = false;
		quitting = false;
	}

	public void PushMenuRestart(Menu menu)
	{
		if (menuManager != null)
		{
			if (menu is ConfirmationMenu)
			{
				restarting = true;
				menuManager.SetMenuActivationData(new MenuData("Are you sure you want to restart the level?"));
			}
		}

		PushMenu(menu);
	}

	public void PushMenuQuit(Menu menu)
	{
		if (menuManager != null)
		{
			if (menu is ConfirmationMenu)
			{
				quitting = true;
				menuManager.SetMenuActivationData(new MenuData("Are you sure you want to quit the level?"));
			}
		}

		PushMenu(menu);
	}

	private void RestartLevel()
	{
		if (levelManager != null)
		{
			levelManager.RestartLevelWithTransition();
		}
	}

	private void QuitLevel()
	{
		if (levelManager != null)
			levelManager.ExitLevelWithTransition();
	}
}
