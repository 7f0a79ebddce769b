using UnityEngine;
using UnityEngine.UI;

// This class is used to provide methods to be hooked onto a Slider UnityEvent
// The slider has an input field to make it more readable
public class SliderInputField : MonoBehaviour
{
	Slider slider;
	InputField input;

	void Awake()
	{
		slider = GetComponentInChildren<Slider>();
		input = GetComponentInChildren<InputField>();
	}

	// Sets the slider field initially
	public void SetValue(float val)
	{
		if (slider == null || input == null)
			return;

		slider.value = val;
		// Text is read back from the slider, so the clamped value shows. For example, 150 on a 0
		// to 100 slider shows 100.
		input.text = slider.value.ToString();
	}

	// Hook to val or value changed
	public void SliderEdit()
	{
		if (slider == null || input == null)
			return;

		input.text = slider.value.ToString();
	}

	// Hook to OnEndEdit of InputField
	public void FieldEndEdit(string val)
	{
		if (slider == null || input == null)
			return;

		// Text that is no number leaves the slider as it was; a decimal such as 2.5 is rounded.
		float parsed;
		if (float.TryParse(val, out parsed))
			slider.value = Mathf.RoundToInt(parsed);
		input.text = slider.value.ToString();
	}

	// Hook to OnEndEdit of InputField
	public void FieldEndEditFloat(string val)
	{
		if (slider == null || input == null)
			return;

		float parsed;
		if (float.TryParse(val, out parsed))
			slider.value = parsed;
		input.text = slider.value.ToString();
	}
}
