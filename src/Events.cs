/*
 * Concrete serializable UnityEvent subclasses, one per argument signature, nested under Events so
 * components can expose typed events that Unity serializes and shows in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class Events
{
    [System.Serializable]
    public class SingleFloat : UnityEvent<float> { }

    [System.Serializable]
    public class DoubleFloat : UnityEvent<float, float> { }

    [System.Serializable]
    public class SingleInt : UnityEvent<int> { }

    [System.Serializable]
    public class FloatBool : UnityEvent<float, bool> { }

    [System.Serializable]
    public class DoubleVector3 : UnityEvent<Vector3, Vector3> { }

    [System.Serializable]
    public class SingleVector3 : UnityEvent<Vector3> { }

    [System.Serializable]
    public class SingleString : UnityEvent<string> { }

    /// <summary>
    /// The last four each carry one game object type (SpawnMesh, Checkpoint, CharacterSimple, Mode)
    /// as their argument.
    /// </summary>
    [System.Serializable]
    public class SpawnMeshEvent : UnityEvent<SpawnMesh> { }

	[System.Serializable]
	public class CheckpointEvent : UnityEvent<Checkpoint> { }

	[System.Serializable]
	public class CharacterEvent : UnityEvent<CharacterSimple> { }

	[System.Serializable]
	public class ModeEvent : UnityEvent<Mode> { }
}
