/*
 * Reads one gamepad input through the InputManager's axis names. It returns 0 or false when the
 * input is None or no manager is set.
 */
using System;
using UnityEngine;

[Serializable]
public class GamepadInputType : InputType
{
	public InputManager.GamepadInput input;

	public override void Reset()
	{
		this.input = InputManager.GamepadInput.None;
	}

	public override float GetInput()
	{
		if (this.input == InputManager.GamepadInput.None)
		{
			return 0f;
		}
		else if (this.manager != null)
		{
			return Input.GetAxis(this.manager.GetGamepadAxis(this.input));
		}

		return 0f;
	}

	public override bool GetInputDown()
	{
		if (this.input == InputManager.GamepadInput.None)
		{
			return false;
		}
		else if (this.manager != null)
		{
			// Trigger presses come from the manager's own rightTriggerButton and leftTriggerButton
			// edge trackers rather than from Input.GetButtonDown.
			if (this.input == InputManager.GamepadInput.RightTrigger)
			{
				return manager.rightTriggerButton.ButtonDown();
			}
			else if (this.input == InputManager.GamepadInput.LeftTrigger)
			{
				return manager.leftTriggerButton.ButtonDown();
			}

			return Input.GetButtonDown(this.manager.GetGamepadAxis(this.input));
		}

		return false;
	}
}
