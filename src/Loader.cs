/*
 * Runs scene changes behind a transition effect and a fading loading icon. Awake resizes the
 * transition camera's texture and wires the transition's events. LoadLevelWithTransition then
 * stops time, stores the scene name and starts the outward transition. When that transition ends
 * it calls LoadLevel, which loads the scene in a coroutine.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;

public class Loader : MonoBehaviour 
{
	public LoadTransition loadTransition;
	public GameObject transitionCanvas;
	public RawImage transitionImage;
	public Image blackImage;
	public Image loadAnim;
	private string nextLevelName = "";
	public static bool loading = false;

	void Awake()
	{
		Camera cam = loadTransition.cam.GetComponent<Camera>();

		RenderTexture newTex = new RenderTexture(cam.targetTexture);
		// The texture is square, its side the screen height divided by 2 to the power of the
		// texture quality limit: 1080 with limit 1 gives 540 by 540.
		newTex.width = Mathf.RoundToInt(Screen.height / Mathf.Pow(2, QualitySettings.masterTextureLimit));
		newTex.height = newTex.width;
		cam.targetTexture.Release();
		cam.targetTexture = newTex;
		transitionImage.texture = newTex;

		loadAnim.color = new Color(1f, 1f, 1f, 0f);

		loadTransition.outEndEvent.AddListener(delegate () 
			{
				LoadLevel();
			});

		loadTransition.beganTransitionIn.AddListener(delegate ()
			{
				blackImage.enabled = false;
			});

		loadTransition.beganTransitionOut.AddListener(delegate ()
			{
				transitionCanvas.SetActive(true);
				// The static flag is true from the start of the outward transition until the
				// inward one ends.
				loading = true;
			});

		loadTransition.endedTransitionIn.AddListener(delegate ()
			{
				transitionCanvas.SetActive(false);
				loading = false;
			});

		loadTransition.endedTransitionOut.AddListener(delegate ()
			{
				blackImage.enabled = true;
			});
	}
	
	//for button press
	public void TransitionIn()
	{
		loadTransition.TransitionIn();
	}

	//for button press
	public void TransitionOut()
	{
		loadTransition.TransitionOut();
	}

	//for event activation
	public void LoadLevel()
	{
		LoadLevel(nextLevelName);
	}

	//for raw level transition
	public void LoadLevel(string name)
	{
		StartCoroutine(LoadCycle(name));
	}

	private IEnumerator LoadCycle(string levelName)
	{
		float loadAlpha = 0f;
		while (loadAlpha < 1f)
		{
			// Unscaled time keeps the fade moving while timeScale is 0; the icon fades in over
			// about 0.2 seconds and out below over about 0.5.
			loadAlpha += Time.unscaledDeltaTime * 5f;
			loadAnim.color = new Color(1f, 1f, 1f, loadAlpha);
			yield return null;
		}

		AsyncOperation loadOp = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Single);

		while (!loadOp.isDone)
		{
			yield return null;
		}

		if (!SteamOverlay.OverlayActive)
		{
			Time.timeScale = 1f;
		}

		LevelStateManager.paused = false;

		while (loadAlpha > 0f)
		{
			loadAlpha -= Time.unscaledDeltaTime * 2f;
			loadAnim.color = new Color(1f, 1f, 1f, loadAlpha);
			yield return null;
		}
	}

	public void LoadLevelWithTransition(string name)
	{
		Time.timeScale = 0f;
		nextLevelName = name;
		loadTransition.TransitionOut();
	}
}
