/*
 * Fades a blurred, dimmed, desaturated snapshot of the scene in and out as a pause backdrop. Start
 * builds a disabled post-process volume of four effects. Activate freezes the main camera's view
 * into a screen-sized render texture shown on a RawImage. Update then moves progress toward 1 or 0
 * and copies it into the volume weight. ActivationEnd and DeactivationEnd finish each phase and
 * fire their one-shot events, and DeactivationEnd returns the camera to the screen and frees the
 * texture.
 */
using UnityEngine;
using System;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Events;

public class BlurPause : MonoBehaviour 
{
	private PostProcessVolume volume;
	private DepthOfField depthOfField;
	private Bloom bloom;
	private Vignette vignette;
	private ColorGrading colorGrading;
	public RenderTexture pauseTexture;
	public RawImage pauseImage;
	public Camera mainCam;
	private Camera tempCam;
	public float bloomIntensity= 2f;
	public float vignetteIntensity = 0.2f;
	public float dimAmount = 1f;
	public float desaturateAmount = 1f;
	public BlackFadeTransition fadeTransition;
	public float transitionRate = 1f;
	/// <summary>
	/// Fraction of the effect shown, kept in 0..1 by Mathf.Clamp01 and copied to the volume weight
	/// each frame while the volume is enabled.
	/// </summary>
	[NonSerialized]
	public float progress = 0f;
	/// <summary>
	/// At most one of these is true, because Activate and Deactivate each finish the opposite phase
	/// before setting their own flag.
	/// </summary>
	private bool activating = false;
	private bool deactivating = false;
	public UnityEvent ActivationEndEvent;
	public UnityEvent DeactivationEndEvent;

	//only depth of field supports kernel size only

	void Start()
	{
		depthOfField = ScriptableObject.CreateInstance<DepthOfField>();
		depthOfField.enabled.Override(true);
		depthOfField.focusDistance.Override(0.1f);
		depthOfField.aperture.Override(3f);
		depthOfField.focalLength.Override(100f);
		depthOfField.kernelSize.Override(KernelSize.VeryLarge);	//largest possible blur setting
		
		bloom = ScriptableObject.CreateInstance<Bloom>();
		bloom.enabled.Override(true);
		bloom.intensity.Override(bloomIntensity);
		bloom.threshold.Override(0.4f);	//helps colorfulness without glowing everything. 0.6 too small 0.8 too large

		vignette = ScriptableObject.CreateInstance<Vignette>();
		vignette.enabled.Override (true);
		vignette.intensity.Override(vignetteIntensity);
		vignette.smoothness.Override(1f);

		colorGrading = ScriptableObject.CreateInstance<ColorGrading>();
		colorGrading.enabled.Override(true);
		colorGrading.postExposure.Override(-dimAmount);
		colorGrading.saturation.Override(-desaturateAmount);

		// The volume starts at weight 0 and disabled, so the effects stay invisible until Activate
		// turns it on.
		volume = PostProcessManager.instance.QuickVolume(LayerInfo.PostProcessingExcludeConversationsLayer, 1f, depthOfField, bloom, vignette, colorGrading);
		volume.weight = 0;
		volume.enabled = false;
	}

	void Update()
	{
		if (activating)
		{
			if (fadeTransition == null || !fadeTransition.transitioning)
			{
				// With transitionRate 1 the blur reaches full strength in one second; at 2 it
				// takes half a second.
				progress = Mathf.Clamp01(progress + (transitionRate * Time.deltaTime));
			}

			if (progress >= 1f)
			{
				ActivationEnd();
			}
		}
		else if (deactivating)
		{
			progress = Mathf.Clamp01(progress - (transitionRate * Time.deltaTime));

			if (progress <=0f)
			{
				DeactivationEnd();
			}
		}

		if (volume.enabled)
		{
			volume.weight = progress;
		}
	}

	void OnDestroy()
	{
		RuntimeUtilities.DestroyVolume(volume, true, true);
	}

	public void Activate()
	{
		if (deactivating)
		{
			DeactivationEnd();
		}

		activating = true;
		volume.enabled = true;
		pauseImage.enabled = true;
		tempCam = new GameObject("Temp Cam").AddComponent<Camera>();
		tempCam.clearFlags = CameraClearFlags.Skybox;
		tempCam.depth = -10f;
		tempCam.fieldOfView = mainCam.fieldOfView;
		tempCam.transform.position = mainCam.transform.position;
		tempCam.transform.rotation = mainCam.transform.rotation;

		RenderTexture oldTex = pauseTexture;
		// The new texture copies the old one's settings but is sized to the current screen. It
		// replaces the field, so DeactivationEnd releases the right one.
		pauseTexture = new RenderTexture(pauseTexture);
		pauseTexture.width = Screen.width;
		pauseTexture.height = Screen.height;
		mainCam.targetTexture = pauseTexture;
		// Clears the UI layer's bit so the snapshot holds no UI; ActivationEnd sets the bit back.
		mainCam.cullingMask &= ~(1 << LayerInfo.uiLayer);
		pauseImage.texture = pauseTexture;
		oldTex.Release();
	}

	public void Deactivate()
	{
		if (activating)
		{
			ActivationEnd();
		}

		deactivating = true;
		mainCam.enabled = true;
	}

	private void ActivationEnd()
	{
		activating = false;
		// Disabling the main camera leaves its target texture holding the last rendered frame,
		// which the pause image keeps showing.
		mainCam.enabled = false;
		mainCam.cullingMask |= 1 << LayerInfo.uiLayer;

		ActivationEndEvent.Invoke();
		ActivationEndEvent.RemoveAllListeners();
	}

	private void DeactivationEnd()
	{
		deactivating = false;
		volume.enabled = false;
		pauseImage.enabled = false;
		mainCam.targetTexture = null;
		pauseTexture.Release();

		if (tempCam != null)
		{
			Destroy(tempCam.gameObject);
		}

		DeactivationEndEvent.Invoke();
		DeactivationEndEvent.RemoveAllListeners();
	}
}
