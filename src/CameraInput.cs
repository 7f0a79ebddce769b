/*
 * Gives the camera controller its move, reset and zoom input, reading named actions from the
 * persistent InputManager found in Awake. When that manager or an action is missing, each getter
 * falls back to the matching InputSimple call. Stick and mouse movement honour the shared invert
 * and sensitivity settings.
 */
using UnityEngine;

public class CameraInput : MonoBehaviour 
{
	private InputManager im;
	private InputAction2D moveAction;
	private InputAction2D moveMouseAction;
	private InputAction2D targetMoveAction;
	private InputAction resetAction;
	private InputAction zoomInAction;
	private InputAction zoomOutAction;
	private InputAction zoomScrollWheelAction;

	void Awake()
	{
		//assigns aspects of the InputManager that are relevant to the player
		im = PersistentManager.GetPersistentComponent<InputManager>();
		ConnectActions();
	}

	//get the InputAction objects we need for player movement (external)
	private void ConnectActions()
	{
		if (im == null)
		{
			// Leaving every action null makes all getters use their InputSimple fallbacks.
			return;
		}

		moveAction = im.GetInputAction2D("Camera Move");
		moveMouseAction = im.mouseMoveInput;
		targetMoveAction = im.GetInputAction2D("Move");
		resetAction = im.GetInputActionClamped("Camera Reset");
		zoomInAction = im.GetInputActionClamped("Camera Zoom In");
		zoomOutAction = im.GetInputActionClamped("Camera Zoom Out");
		zoomScrollWheelAction = im.mouseScrollWheelInput;
	}

	public bool GetResetButtonDown()
	{
		if (LevelStateManager.paused)
		{
			return false;
		}

		if (resetAction == null)
		{
			return InputSimple.GetCamResetButtonDown();
		}

		return resetAction.GetInputDown();
	}

	public Vector2 GetMoveInput()
	{
		if (moveAction == null)
		{
			return InputSimple.GetCameraInput();
		}

		// The stick sensitivity setting, scaled by 0.1, goes in as the second argument, while the
		// mouse version below passes its setting, scaled by 0.001, as the first.
		Vector2 rawMove = moveAction.GetInput(0f, InputManager.cameraStickSensitivity * 0.1f);

		if (InputManager.invertCameraX)
		{
			// Inversion negates one axis: (0.5, 0.2) becomes (-0.5, 0.2).
			rawMove.Set(-rawMove.x, rawMove.y);
		}

		if (InputManager.invertCameraY)
		{
			rawMove.Set(rawMove.x, -rawMove.y);
		}
		
		return rawMove;
	}

	public Vector2 GetMoveInputMouse()
	{
		if (moveMouseAction == null)
		{
			return InputSimple.GetCameraInput();
		}

		Vector2 rawMove = moveMouseAction.GetInput(InputManager.cameraMouseSensitivity * 0.001f, 0f);

		if (InputManager.invertCameraX)
		{
			rawMove.Set(-rawMove.x, rawMove.y);
		}

		if (InputManager.invertCameraY)
		{
			rawMove.Set(rawMove.x, -rawMove.y);
		}
		
		return rawMove;
	}

	public Vector2 GetTargetMoveInput()
	{
		if (targetMoveAction == null)
		{
			return InputSimple.GetMoveInput();
		}

		return targetMoveAction.GetInput();
	}

	public float GetZoomInputMouse()
	{
		if (zoomScrollWheelAction != null)
		{
			// With scroll-wheel zoom turned off the wheel gives 0, but the InputSimple fallback
			// does not check that setting.
			return InputManager.cameraZoomScrollWheel ? zoomScrollWheelAction.GetInput().floatValue : 0f;
		}
		
		return InputSimple.GetCameraZoomInputMouse();
	}

	public float GetZoomInputGamepad()
	{
		float zoomIn = zoomInAction != null ? zoomInAction.GetInput().floatValue : InputSimple.GetCameraZoomInInputGamepad();
		float zoomOut = zoomOutAction != null ? zoomOutAction.GetInput().floatValue : InputSimple.GetCameraZoomOutInputGamepad();

		// Positive means zoom in: in 1 and out 0.25 give 0.75; both held give 0.
		return zoomIn - zoomOut;
	}
}
