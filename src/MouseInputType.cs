/*
 * Reads one mouse input through the InputManager's mouse axis names: GetInput gives the axis value
 * and GetInputDown the button-down edge. Both give 0 or false when the input is None or no manager
 * is set.
 */
using System;
using UnityEngine;

[Serializable]
public class MouseInputType : InputType
{
	public InputManager.MouseInput input;

	public override void Reset()
	{
		this.input = InputManager.MouseInput.None;
	}

	public override float GetInput()
	{
		if (this.input == InputManager.MouseInput.None)
		{
			return 0f;
		}
		else if (this.manager != null)
		{
			return Input.GetAxis(this.manager.GetMouseAxis(this.input));
		}
		return 0f;
	}

	public override bool GetInputDown()
	{
		if (this.input == InputManager.MouseInput.None)
		{
			return false;
		}
		else if (this.manager != null)
		{
			return Input.GetButtonDown(this.manager.GetMouseAxis(this.input));
		}
		return false;
	}
}
