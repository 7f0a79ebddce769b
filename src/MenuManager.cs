using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

// Keeps track of menu stack
public class MenuManager : MonoBehaviour
{
	private Stack<Menu> menuStack = new Stack<Menu>();
	private CanvasGroup cGroup;
	
	private float pauseTime = 0;
	
	public float minPauseTime = 0.1f;
	public bool canPause = true;

	private MenuData menuActivationData;
	private MenuData menuReturnData;
	
	public PauseMenu pauseMenu;
	private LevelStateManager levelManager;

	public NotificationMenu notificationMenu;
	private float notifyTime = 0;

	private bool menuJustPopped = false;

	public Menu mainMenu;
	public Menu levelSelectMenu;
	public string mainMenuSceneName;

	public static bool returnToLevelSelect = false;

	public LevelEndMenu levelEndMenu;

	public ConversationMenu conversationMenu;

	public ConfirmationMenu confirmationMenu;

	void Awake()
	{
		cGroup = GetComponent<CanvasGroup>();
		
		levelManager = FindObjectOfType<LevelStateManager>();

		// Sets children order on awake
		UpdateMenuChildOrder();
	}

	void Start()
	{
		// Starts the main menu
		if (SceneManager.GetActiveScene().name == mainMenuSceneName)
		{
			PushMenu(mainMenu);

			if (returnToLevelSelect) {
				StartCoroutine(MainMenuLevelSelectPush());
			}
		}
	}

	private IEnumerator MainMenuLevelSelectPush()
	{
		// Deactivate is ignored while a menu is still fading in, so this push waits one fade plus
		// 0.1 s. Rate 10 gives 0.2 s.
		yield return new WaitForSecondsRealtime((1f / levelSelectMenu.transitionRate) + 0.1f);
		PushMenu(levelSelectMenu);
	}

	public void PushEndLevelMenu()
	{
		PushMenu(levelEndMenu);
	}

	public void PushConversationMenu()
	{
		PushMenu(conversationMenu);
	}

	public void PushConfirmationMenu(string message, UnityEvent pos, UnityEvent neg)
	{
		SetMenuActivationData(new MenuData(message, pos, neg));
		PushMenu(confirmationMenu);
	}
	
	void Update()
	{
        // Try to open pause menu if applicable
		if (Input.GetButtonDown("Pause"))
		{
			// Pause opens only over an empty stack or a conversation while time runs.
			// menuJustPopped stops the press that just closed a menu from reopening the pause
			// menu.
			if ((menuStack.Count == 0 || menuStack.Peek() == conversationMenu) && Time.timeScale > 0.1f
				// Adds in a delay before input can pause again
				&& Time.timeSinceLevelLoad - pauseTime > minPauseTime
				&& pauseMenu != null && canPause && !menuJustPopped)
			{
				// CanPause stays false until the pause menu has fully faded out, so it cannot
				// reopen mid-fade.
				if (pauseMenu.CanPause() && !LoadTransition.transitioning && !SteamOverlay.OverlayActive)
				{
					PushMenu(pauseMenu);

					if (levelManager != null)
						levelManager.Pause();
					
					pauseTime = Time.timeSinceLevelLoad;
				}
			}
		}

		// Display an exception notification if an exception is been thrown 
		// and an interactable menu is not open
		if (notificationMenu != null)
		{
			// notifyTime is reset on every pop, so a new notification waits minPauseTime after any
			// menu closes.
			if (Time.timeSinceLevelLoad - notifyTime > minPauseTime
				&& !SteamOverlay.OverlayActive)
			{
				// Stack is empty or top of stack is not this notification menu
				bool notificationMenuInstance = (menuStack.Count == 0)
					|| (menuStack.Peek() != notificationMenu);

				if (ExceptionNotifier.notifications.Count > 0
					&& notificationMenuInstance)
				{
					SetMenuActivationData(new MenuData(ExceptionNotifier.GetLast()));

					// Allows multiple instances to piggy back on top
					PushMenu(notificationMenu);
				}
			}
		}

		// Causes lag issues
		// Not a good use of the loader
		// Just added for only honeycomb realm, still causes lag issues there anyway
		cGroup.interactable = !Loader.loading && !SteamOverlay.OverlayActive;
		
		menuJustPopped = false;
	}

	// Add a menu, then initialize and activate
	public void PushMenu(Menu menu)
	{
		// A menu can be on the stack only once. Pushing one already there does nothing.
		if (!menuStack.Contains(menu))
		{
			if (menuStack.Count > 0)
			{
				// The old top dims rather than hides, keeping its selection for when it returns.
				menuStack.Peek().Deactivate();
			}

			menu.Initialize(this);
			menu.Activate();

			menuStack.Push(menu);

			UpdateMenuChildOrder();

			SetCursorLock(false);
		}
	}

	// Deactivate and pop a menu, then activate next top one
	public void PopMenu()
	{
		// Popping an empty stack does nothing.
		if (menuStack.Count > 0)
		{
			menuJustPopped = true;
			
			// The popped menu fades out fully, and the new top fades back in and restores its last
			// selection.
			menuStack.Pop().Deactivate(true);

			if (menuStack.Count > 0)
			{
				menuStack.Peek().Activate();
			}
			else
			{
				SetCursorLock(true);
			}

			UpdateMenuChildOrder();

			// Added to stop spamming exceptions in succession
			notifyTime = Time.timeSinceLevelLoad;
		}
	}

	public Menu GetActiveMenu()
	{
		return menuStack.Count > 0 ? menuStack.Peek() : null;
	}

	public bool MenuIsVisible()
	{
		return menuStack.Count > 0 && menuStack.Peek().visible;
	}
	
	public void SetMenuActivationData(MenuData data)
	{
		menuActivationData = data;
	}

	public void SetMenuReturnData(MenuData data)
	{
		menuReturnData = data;
	}

	public MenuData GetMenuActivationData()
	{
		return menuActivationData;
	}

	public MenuData GetMenuReturnData()
	{
		return menuReturnData;
	}

	// Keeps Peek'd runtimeMenu at the front of the hierarchy
	void UpdateMenuChildOrder()
	{
		// Inactive menus are included. Stack enumeration runs top to bottom, so unstacked menus
		// end first and the stack top last, drawn in front. For example: Settings, Main, Pause,
		// with Pause on top.
		var children = GetComponentsInChildren<Menu>(true);
		var missingStack = new List<Menu>();

		for (int i = 0; i < children.Length; i++)
		{
			if (!menuStack.Contains(children[i]))
				missingStack.Add(children[i]);
		}

		// Sort the stacked menu at first sibling then all other remaining menus
		foreach (var c in menuStack)
			c.transform.SetAsFirstSibling();
		
		foreach (var c in missingStack)
			c.transform.SetAsFirstSibling();
	}

	public void SetCursorLock(bool locked)
	{
		Cursor.lockState = (locked) ? CursorLockMode.Locked : CursorLockMode.None;
		Cursor.visible = !locked;
	}
}

/// <summary>
/// Shared by all menus. Activation data is read by the next menu to activate, and return data by
/// the menu below after a pop. Both stay until overwritten, and being a struct, getters hand out
/// copies.
/// </summary>
public struct MenuData
{
	public string stringData;
	public bool boolData;
	public int intData;
	public UnityEvent positiveEvent;
	public UnityEvent negativeEvent;

	// Copy constructor
	public MenuData(MenuData copy)
	{
		stringData = copy.stringData;
		boolData = copy.boolData;
		intData = copy.intData;
		positiveEvent = copy.positiveEvent;
		negativeEvent = copy.negativeEvent;
	}

	public MenuData(string s)
	{
		stringData = s;
		boolData = false;
		intData = 0;
		positiveEvent = null;
		negativeEvent = null;
	}

	public MenuData(bool b)
	{
		stringData = "";
		boolData = b;
		intData = 0;
		positiveEvent = null;
		negativeEvent = null;
	}

	public MenuData(string s, bool b)
	{
		stringData = s;
		boolData = b;
		intData = 0;
		positiveEvent = null;
		negativeEvent = null;
	}

	public MenuData(int i)
	{
		stringData = "";
		boolData = false;
		intData = i;
		positiveEvent = null;
		negativeEvent = null;
	}

	public MenuData(string s, UnityEvent pos, UnityEvent neg)
	{
		stringData = s;
		boolData = false;
		intData = 0;
		positiveEvent = pos;
		negativeEvent = neg;
	}
}
