using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

// Super class for menus to derive from
public class Menu : MonoBehaviour
{
    // Defaults to null
	// Menu is only set when set by a MenuManager
	[System.NonSerialized]
	public MenuManager menuManager;

    protected CanvasGroup cGroup;
	
	[System.NonSerialized]
	public bool activating = false;

	protected bool deactivating = false;
	
	private bool hidden = false;

	public bool active
	{
		// Won't be interactable, if cGroup doesn't exist
		get { return cGroup != null && cGroup.interactable; }
	}

	public bool visible
	{
		get { return (active || activating) || deactivating; }
	}

	private bool shouldBeInteractable = false;

	public float transitionRate = 10f;

    public GameObject firstSelected;

    protected GameObject lastSelected;

	protected bool dropdownOpen = false;
	
    // Since child classes may override Awake, Start, and Update,
    // not good to call to base with those because it can cause silly errors
    // Slightly different than the default Unity calls, assuming CanvasGroup will
    // always be on a parent obect, not child
    protected virtual void Awake()
    {
        cGroup = GetComponentInChildren<CanvasGroup>();

        if (cGroup != null)
        {
            cGroup.alpha = 0;
            cGroup.interactable = false;
			
			shouldBeInteractable = false;

            cGroup.blocksRaycasts = false;
        }
    }

	// Initializing occurs when object is pushed onto stack and is previous menu and overlaps
	public virtual void Initialize(MenuManager mm)
	{
		menuManager = mm;
	}

	// Activating occurs when pushed or popped to top of stack
	public virtual void Activate()
	{
		// A second Activate while fading in is ignored. A fade-out still running ends at once, so
		// OnDeactivationEnd always follows its deactivation. Alpha resumes from its current value.
		if (!activating)
		{
			if (deactivating)
			{
				deactivating = false;

				OnDeactivationEnd();
			}

			activating = true;

			hidden = false;
		}
	}

	public virtual void Deactivate(bool hide)
	{
		// Calls made while fading in or already fading out are ignored.
		if (!activating && !deactivating)
		{
			deactivating = true;
			hidden = hide;

            // Only a covered menu remembers its selection. A popped (hidden) menu forgets it, so
            // reopening starts at firstSelected.
            lastSelected = hidden ? null : EventSystem.current.currentSelectedGameObject;
		}
	}
	
	public void Deactivate()
	{
		Deactivate(false);
	}

	protected virtual void Update()
	{
        // Exit out if no canvas group
        if (cGroup == null)
            return;

		if (activating)
		{
            if (cGroup.alpha < 1)
            {
                // Unscaled time keeps fades running while paused. At rate 10 a full fade in takes
                // about 0.1 s.
                cGroup.alpha += transitionRate * Time.unscaledDeltaTime;
            }
            else
            {
				cGroup.interactable = !SteamOverlay.OverlayActive;
				
				// This remembers that the menu should be interactable, so the idle branch restores
				// it once the overlay closes.
				shouldBeInteractable = true;

                cGroup.blocksRaycasts = true;
                activating = false;

                OnActivationEnd();
            }
		}
		else if (deactivating)
		{
			cGroup.interactable = false;
			
			shouldBeInteractable = false;

            cGroup.blocksRaycasts = false;

            // A covered menu stays dimmed at 0.2 alpha behind the new top menu, while a popped one
            // fades to 0.
            if (cGroup.alpha > (hidden ? 0 : 0.2f))
            {
                cGroup.alpha -= transitionRate * Time.unscaledDeltaTime;
            }
			else
			{
				deactivating = false;
				
				OnDeactivationEnd();
			}
		}
		else
		{
			cGroup.interactable = shouldBeInteractable && !SteamOverlay.OverlayActive;

			if ((Input.GetButtonDown("Cancel") || (Input.GetButtonDown("Pause") && this is PauseMenu))
                // Don't cancel when typing
                && !dropdownOpen && !(this is Input2DMenu) && !(this is NotificationMenu) && !(this is MainMenu)
                && !(this is ConversationMenu)
                && !Loader.loading)
			{
				if (cGroup != null && cGroup.interactable)
					PopMenu();
			}
		}
	}

	// Most menus should probably reselect last game object,
	// or first selected game object if no last selected, on
	// activation, although both are optional
    protected virtual void OnActivationEnd()
	{
		// Set focus on first Game Object within menu
		EventSystem.current.SetSelectedGameObject(lastSelected != null ? lastSelected : firstSelected);
	}

	protected virtual void OnDeactivationEnd()
	{

	}

	// PushMenu and PopMenu are meant to be called on the actively
	// selected menu, defined by the top menu on the MenuManager's
	// stack, being pushed on or popped off
	public virtual void PushMenu(Menu menu)
	{
		if (menuManager != null && cGroup != null)
		{
			// Only the top menu, once fully faded in, may push or pop. Buttons on covered or
			// fading menus do nothing.
			if (cGroup.interactable
				&& (menuManager.GetActiveMenu() == this))
				menuManager.PushMenu(menu);
		}
	}

	public virtual void PopMenu()
	{
		if (menuManager != null && cGroup != null)
		{
			if (cGroup.interactable
				&& (menuManager.GetActiveMenu() == this))
				menuManager.PopMenu();
		}
	}
}
