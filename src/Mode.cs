using UnityEngine;

//used for top level modes that are easier to control with scripts like this than other ways.
//like cutscenes. not exactly used for the end product but helps implement other things

public class Mode : MonoBehaviour
{
	/// <summary>
	/// Subclasses should call the base methods so that active stays in step with the mode.
	/// </summary>
	[System.NonSerialized]
	public bool active = false;
	[System.NonSerialized]
	public Object activationData;

	public virtual void Activate(Object activationData = null)
	{
		active = true;
	}

	public virtual void Deactivate()
	{
		active = false;
	}
}
