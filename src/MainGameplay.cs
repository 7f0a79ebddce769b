using UnityEngine;
using System.Collections;
using UnityEngine.UI;

//this script activates/deactivates gameplay related scripts. 
//doing this lets me have distinct modes that interact differently
//just for cutscenes and stuff

public class MainGameplay : Mode
{
	private PlayerManager pm;
	public CameraSimple mainCam;
	private MenuManager mm;
	private Interactable[] interactables;

	public Text timeText;

	void Awake()
	{
		pm = GetComponent<PlayerManager>();
		mm = FindObjectOfType<MenuManager>();
		interactables = FindObjectsOfType<Interactable>();
	}

	void Start()
	{		
		Activate();
	}

	//setup when activating mode
	public override void Activate(Object activationData = null)
	{
		base.Activate();
		
		if (pm.GetPlayer() != null)
		{
			pm.GetPlayer().DisableWalkTo();
			pm.GetPlayer().onlyInstantRespawn = false;
			pm.SetInstantRespawnEnabled(true);
			pm.SetRespawnOverridden(false);
		}

		if (mainCam != null)
		{
			CameraController cc = mainCam.GetComponent<CameraController>();

			//keeps the camera still if it was like that before transitioning to here
			if (cc.curMover != mainCam)
			{
				mainCam.InstantReset(true);
			}

			cc.TransitionTo(mainCam);
			mainCam.SetInputEnabled(true);
		}

		StartCoroutine(ActivationDelay());

		if (timeText != null)
		{
			timeText.enabled = true;
		}
	}

	private IEnumerator ActivationDelay()
	{
		// Interactables switch back on after half a second, unless Deactivate stops this first
		// and switches them off at once.
		yield return new WaitForSeconds(0.5f);

		foreach (Interactable interactable in interactables)
		{
			interactable.enabled = true;
		}
	}

	//clean up when deactivating mode
	public override void Deactivate()
	{
		base.Deactivate();
		// A pending ActivationDelay would switch the interactables back on; Activate starts it again.
		StopAllCoroutines();

		foreach (Interactable interactable in interactables)
		{
			interactable.enabled = false;
			interactable.interactCanvas.SetActive(false);
		}

		if (timeText != null)
		{
			timeText.enabled = false;
		}
	}

	void Update()
	{
		if (mm != null)
		{
			if (pm != null)
			{
				if (pm.GetPlayer() != null)
				{
					// While a menu is shown, player movement and camera input are locked every
					// frame.
					pm.GetPlayer().SetMoveLockSecondary(mm.MenuIsVisible());
				}
			}

			if (mainCam != null)
			{
				mainCam.SetInputEnabled(!mm.MenuIsVisible());

			}
		}
	}
}
