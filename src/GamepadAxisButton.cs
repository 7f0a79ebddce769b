/*
 * Treats a gamepad axis as a button. Update must run once per frame before ButtonDown, which is
 * true only on the first update above the dead zone.
 */
using System;
using UnityEngine;

[Serializable]
public class GamepadAxisButton
{
	private InputManager manager;
	public InputManager.GamepadInput axis;
	private bool on = false;
	private bool onPrev = false;

	public void Initialize(InputManager im)
	{
		this.manager = im;
	}

	public void Update()
	{
		this.onPrev = this.on;

		if (manager != null)
		{
			this.on = Input.GetAxis(manager.GetGamepadAxis(axis)) > InputManager.inputDeadZone;
		}
		else
		{
			this.on = false;
		}
	}

	public bool ButtonDown()
	{
		return on && !onPrev;
	}
}
