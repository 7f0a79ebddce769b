/*
 * Holds the player's input settings as a plain serializable object: bindings as serialized clamped
 * and 2D actions, plus dead zone, grapple, camera sensitivity, zoom and invert options. The
 * parameterless constructor gives empty binding arrays and the field defaults. The other
 * constructor converts live actions by calling Serialize on each one.
 */
using UnityEngine;
using System;

[Serializable]
public class InputSettings
{
	public InputActionClampedSerialized[] inputsClamped;
	public InputAction2DSerialized[] inputs2D;
	public float inputDeadZone = 0.1f;
	public bool camForwardGrapple = false;
	public bool camAutoRotateEnabled = false;
	public float cameraMouseSensitivity = 15f;
	public float cameraStickSensitivity = 20f;
	public float cameraZoomSpeedMouse = 25f;
	public float cameraZoomSpeedGamepad = 20f;
	public bool cameraZoomScrollWheel = true;
	public bool invertCameraX = false;
	public bool invertCameraY = false;

	public InputSettings()
	{
		// These are empty arrays, not null, so a default-built instance has zero bindings rather
		// than missing ones.
		this.inputsClamped = new InputActionClampedSerialized[0];
		this.inputs2D = new InputAction2DSerialized[0];
	}

	/// <summary>
	/// Index i of each serialized array matches index i of the action array passed in. Every other
	/// setting is copied as given.
	/// </summary>
	public InputSettings(InputActionClamped[] inputs, InputAction2D[] inputs2, float dead, bool grapple, bool autoRotate, float mouseSens, float stickSens, float mouseZoom, float stickZoom, bool scrollZoom, bool invertX, bool invertY)
	{
		this.inputsClamped = new InputActionClampedSerialized[inputs.Length];
		for (int i = 0; i < this.inputsClamped.Length; i++)
		{
			this.inputsClamped[i] = inputs[i].Serialize();
		}

		this.inputs2D = new InputAction2DSerialized[inputs2.Length];
		for (int i = 0; i < this.inputs2D.Length; i++)
		{
			this.inputs2D[i] = inputs2[i].Serialize();
		}

		this.inputDeadZone = dead;
		this.camForwardGrapple = grapple;
		this.camAutoRotateEnabled = autoRotate;
		this.cameraMouseSensitivity = mouseSens;
		this.cameraStickSensitivity = stickSens;
		this.cameraZoomSpeedMouse = mouseZoom;
		this.cameraZoomSpeedGamepad = stickZoom;
		this.cameraZoomScrollWheel = scrollZoom;
		this.invertCameraX = invertX;
		this.invertCameraY = invertY;
	}
}
