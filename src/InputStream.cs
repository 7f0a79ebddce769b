/*
 * Records a run as per-physics-step samples (position, rotation, velocity, move, jump, crouch,
 * dash state) plus time-stamped press events. It converts the run to and from the SerializedGhost
 * form used for saving. Serialize copies the lists into arrays, and when compressionAmount is
 * above 0, CompressGhost thins the sampled arrays and run-length encodes the bools. Deserialize
 * runs DecompressGhost first and then refills the lists. InputStreamer plays a stream back on a
 * character: one coroutine applies a sample per physics step, another raises one-frame press flags
 * at their recorded times, and the input getters read the current sample.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[CreateAssetMenu]
public class InputStream : ScriptableObject
{
	public float timeDuration;
	/// <summary>
	/// Each list holds one entry per physics step, indexed by InputStreamer's currentFrame.
	/// Rotations are forward directions, fed to Quaternion.LookRotation on playback.
	/// </summary>
	public List<Vector3> positions = new List<Vector3>();
	public List<Vector3> rotations = new List<Vector3>();
	public List<Vector3> velocities = new List<Vector3>();
	public List<Vector3> moveInputs = new List<Vector3>();
	public List<bool> jumpInputs = new List<bool>();
	public List<bool> crouchInputs = new List<bool>();
	/// <summary>
	/// Presses are played back by their time in seconds, not by frame index; dir is read only for
	/// Grapple.
	/// </summary>
	public List<InputPressEvent> pressEvents = new List<InputPressEvent>();
	public List<bool> dashStates = new List<bool>();
	/// <summary>
	/// 0 stores every sample. A value n keeps one sample in every n+1 when serialized.
	/// </summary>
	public int compressionAmount;
	public bool isRival;

	public enum PressedInput
	{
		Jump,
		Dash,
		Grapple,
		Spin,
		Crouch
	}
	[Serializable]
	public struct InputPressEvent
	{
		public PressedInput type;
		public float time;
		public Vector3 dir;

		public InputPressEvent(PressedInput pt, float t)
		{
			this.type = pt;
			this.time = t;
			this.dir = Vector3.zero;
		}

		public InputPressEvent(PressedInput pt, float t, Vector3 v)
		{
			this.type = pt;
			this.time = t;
			this.dir = v;
		}
	}

	/// <summary>
	/// Empties every list but leaves timeDuration, compressionAmount and isRival untouched.
	/// </summary>
	public void Clear()
	{
		this.positions.Clear();
		this.rotations.Clear();
		this.velocities.Clear();
		this.moveInputs.Clear();
		this.jumpInputs.Clear();
		this.crouchInputs.Clear();
		this.pressEvents.Clear();
		this.dashStates.Clear();
	}

	/// <summary>
	/// Vector3 lists become Vector3Serialized arrays through element-by-element assignment, and the
	/// bool and press lists are copied with ToArray, before optional compression.
	/// </summary>
	public SerializedGhost Serialize()
	{
		SerializedGhost s = new SerializedGhost();
		s.time = this.timeDuration;
		// Stays 0 unless CompressGhost actually compresses, which is how DecompressGhost decides
		// whether to expand.
		s.compression = 0;
		s.isRival = this.isRival;
		s.positions = new Vector3Serialized[this.positions.Count];
		for (int i = 0; i < positions.Count; i++)
		{
			s.positions[i] = positions[i];
		}
		s.rotations = new Vector3Serialized[this.rotations.Count];
		for (int i = 0; i < rotations.Count; i++)
		{
			s.rotations[i] = rotations[i];
		}
		s.velocities = new Vector3Serialized[this.velocities.Count];
		for (int i = 0; i < velocities.Count; i++)
		{
			s.velocities[i] = velocities[i];
		}
		s.moveInputs = new Vector3Serialized[this.moveInputs.Count];
		for (int i = 0; i < moveInputs.Count; i++)
		{
			s.moveInputs[i] = moveInputs[i];
		}
		s.jumpInputs = jumpInputs.ToArray();
		s.crouchInputs = crouchInputs.ToArray();
		s.pressEvents = pressEvents.ToArray();
		s.dashStates = dashStates.ToArray();
		CompressGhost(ref s, this.compressionAmount);
		return s;
	}

	/// <summary>
	/// Null input leaves the stream unchanged. Decompression writes into the passed SerializedGhost
	/// itself, so the caller's object comes back in its expanded form.
	/// </summary>
	public void Deserialize(SerializedGhost sg)
	{
		if (sg == null)
			return;
		DecompressGhost(ref sg);
		this.Clear();
		this.timeDuration = sg.time;
		// Keeping the stored rate means a later Serialize recompresses at the same rate.
		this.compressionAmount = sg.compression;
		this.isRival = sg.isRival;
		for (int i = 0; i < sg.positions.Length; i++)
		{
			this.positions.Add(sg.positions[i]);
		}
		for (int i = 0; i < sg.rotations.Length; i++)
		{
			this.rotations.Add(sg.rotations[i]);
		}
		for (int i = 0; i < sg.velocities.Length; i++)
		{
			this.velocities.Add(sg.velocities[i]);
		}
		for (int i = 0; i < sg.moveInputs.Length; i++)
		{
			this.moveInputs.Add(sg.moveInputs[i]);
		}
		// These four lists are replaced by new lists instead of being filled in place like the
		// vector lists above.
		this.jumpInputs = sg.jumpInputs.ToList();
		this.crouchInputs = sg.crouchInputs.ToList();
		this.pressEvents = sg.pressEvents.ToList();
		this.dashStates = sg.dashStates.ToList();
	}

	/// <summary>
	/// Keeps one in every compression+1 positions, angles and move inputs; for example, compression
	/// 2 steps by 3, so 10 positions keep indexes 0, 3, 6 and 9. Velocities are dropped and rebuilt
	/// from positions on load. Rotations shrink to one angle and move inputs to x and z. The three
	/// bool arrays are run-length encoded. pressEvents are kept unchanged.
	/// </summary>
	public void CompressGhost(ref SerializedGhost sg, int compression)
	{
		if (sg == null)
			return;
		if (compression > 0)
		{
			sg.compression = compression;
			compression = compression + 1;
			sg.positions = CompressVector3Array(sg.positions, compression);
			sg.angles = new float[sg.rotations.Length];
			for (int i = 0; i < sg.rotations.Length; i++)
			{
				// Only the heading in the x-z plane is stored, as Atan2(z, x). Any y part is lost,
				// and DecompressGhost rebuilds the unit vector (cos, 0, sin).
				sg.angles[i] = Mathf.Atan2(sg.rotations[i].z, sg.rotations[i].x);
			}
			sg.rotations = new Vector3Serialized[0];
			sg.angles = CompressFloatArray(sg.angles, compression);
			sg.velocities = new Vector3Serialized[0];
			sg.moveInputs = CompressVector3Array(sg.moveInputs, compression);
			sg.moveInputs2D = new Vector2Serialized[sg.moveInputs.Length];
			for (int i = 0; i < sg.moveInputs.Length; i++)
			{
				// Only x and z survive; DecompressGhost restores y as 0.
				sg.moveInputs2D[i] = new Vector2(sg.moveInputs[i].x, sg.moveInputs[i].z);
			}
			sg.moveInputs = new Vector3Serialized[0];
			sg.jumpInputCompressed = CompressBoolArray(sg.jumpInputs);
			sg.crouchInputCompressed = CompressBoolArray(sg.crouchInputs);
			sg.dashStatesCompressed = CompressBoolArray(sg.dashStates);
			sg.jumpInputs = new bool[0];
			sg.crouchInputs = new bool[0];
			sg.dashStates = new bool[0];
		}
	}

	/// <summary>
	/// Does nothing when sg.compression is 0. Otherwise each kept sample expands into compression+1
	/// entries lerped toward the next one, rotations are rebuilt from angles, velocities come from
	/// position differences, and the bool runs are expanded. Counts can grow past the original: 10
	/// positions at compression 2 keep 4, which expand to 12, the last three equal to the final
	/// sample.
	/// </summary>
	public void DecompressGhost(ref SerializedGhost sg)
	{
		if (sg == null)
			return;
		if (sg.compression > 0)
		{
			int decompression = sg.compression + 1;
			sg.positions = DecompressVector3Array(sg.positions, decompression);
			sg.angles = DecompressFloatArray(sg.angles, decompression);
			sg.rotations = new Vector3Serialized[sg.angles.Length];
			for (int i = 0; i < sg.angles.Length; i++)
			{
				sg.rotations[i] = new Vector3Serialized(Mathf.Cos(sg.angles[i]), 0f, Mathf.Sin(sg.angles[i]));
			}
			// Velocity 0 is zero, each later one comes from the gap to the next position, and the
			// last one copies its neighbour.
			sg.velocities = new Vector3Serialized[sg.positions.Length];
			if (sg.velocities.Length > 0)
			{
				sg.velocities[0] = Vector3.zero;
				if (sg.velocities.Length > 1)
				{
					for (int i = 1; i < sg.positions.Length - 1; i++)
					{
						// The change in position per physics step, divided by the step to give per second.
						sg.velocities[i] = (Vector3)(sg.positions[i + 1] - sg.positions[i]) / Time.fixedDeltaTime;
					}
					// The final position has no next one, so it repeats the previous velocity.
					// With exactly two positions the loop runs zero times and this copies the zero
					// from index 0.
					sg.velocities[sg.velocities.Length - 1] = sg.velocities[sg.velocities.Length - 2];
				}
			}
			// Move inputs are lifted back to 3D with y = 0 before the same lerp expansion used for
			// positions.
			sg.moveInputs = new Vector3Serialized[sg.moveInputs2D.Length];
			for (int i = 0; i < sg.moveInputs2D.Length; i++)
			{
				sg.moveInputs[i] = new Vector3(sg.moveInputs2D[i].x, 0f, sg.moveInputs2D[i].y);
			}
			sg.moveInputs = DecompressVector3Array(sg.moveInputs, decompression);
			sg.jumpInputs = DecompressBoolArray(sg.jumpInputCompressed);
			sg.crouchInputs = DecompressBoolArray(sg.crouchInputCompressed);
			sg.dashStates = DecompressBoolArray(sg.dashStatesCompressed);
			// The run-length arrays are emptied so the ghost carries only its expanded form
			// afterwards.
			sg.jumpInputCompressed = new BoolIntPair[0];
			sg.crouchInputCompressed = new BoolIntPair[0];
			sg.dashStatesCompressed = new BoolIntPair[0];
		}
	}

	/// <summary>
	/// Keeps indexes 0, compression, 2×compression and so on; the callers pass compression+1, so
	/// the step is at least 2. Null gives an empty array.
	/// </summary>
	private Vector3Serialized[] CompressVector3Array(Vector3Serialized[] decompressedVector3s, int compression)
	{
		if (decompressedVector3s == null)
			return new Vector3Serialized[0];
		List<Vector3Serialized> list = new List<Vector3Serialized>();
		for (int i = 0; i < decompressedVector3s.Length; i += compression)
		{
			list.Add(decompressedVector3s[i]);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Each sample is emitted once, then followed by compressionMax−1 points lerped toward the next
	/// sample at count/compressionMax. The last sample lerps toward itself, so it repeats. Example:
	/// [A, B] with compressionMax 3 gives A, A+(B−A)/3, A+2(B−A)/3, B, B, B.
	/// </summary>
	private Vector3Serialized[] DecompressVector3Array(Vector3Serialized[] compressedVector3s, int compressionMax)
	{
		if (compressedVector3s == null)
			return new Vector3Serialized[0];
		int count = 0;
		List<Vector3Serialized> list = new List<Vector3Serialized>();
		for (int i = 0; i < compressedVector3s.Length; i++)
		{
			while (count < compressionMax)
			{
				if (count == 0)
				{
					list.Add(compressedVector3s[i]);
				}
				else
				{
					float lerpVal = (float)count / compressionMax;
					list.Add(Vector3.Lerp(compressedVector3s[i], compressedVector3s[Mathf.Min(i + 1, compressedVector3s.Length - 1)], lerpVal));
				}
				count++;
			}
			count = 0;
		}
		return list.ToArray();
	}

	/// <summary>
	/// Produces (value, run length) pairs, with boolValCounts holding the index where the current
	/// run began. Example: [T, T, F, F, F] gives (T, 2) then (F, 3). Null or empty input gives no
	/// pairs.
	/// </summary>
	private BoolIntPair[] CompressBoolArray(bool[] decompressedBools)
	{
		if (decompressedBools == null)
			return new BoolIntPair[0];
		List<BoolIntPair> list = new List<BoolIntPair>();
		if (decompressedBools.Length > 0)
		{
			bool boolValSaved = decompressedBools[0];
			int boolValCounts = 0;
			for (int i = 0; i < decompressedBools.Length; i++)
			{
				if (decompressedBools[i] != boolValSaved)
				{
					list.Add(new BoolIntPair(boolValSaved, i - boolValCounts));
					boolValSaved = decompressedBools[i];
					boolValCounts = i;
				}
			}
			// The final run is never closed inside the loop, so it is added here.
			list.Add(new BoolIntPair(boolValSaved, decompressedBools.Length - boolValCounts));
		}

		return list.ToArray();
	}

	/// <summary>
	/// Writes each pair's value intVal times in order; a count of zero or less adds nothing.
	/// </summary>
	private bool[] DecompressBoolArray(BoolIntPair[] compressedBools)
	{
		if (compressedBools == null)
			return new bool[0];
		List<bool> list = new List<bool>();
		if (compressedBools.Length > 0)
		{
			for (int i = 0; i < compressedBools.Length; i++)
			{
				for (int j = 0; j < compressedBools[i].intVal; j++)
				{
					list.Add(compressedBools[i].boolVal);
				}
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Same sampling as CompressVector3Array, used for the heading angles.
	/// </summary>
	private float[] CompressFloatArray(float[] decompressedFloats, int compression)
	{
		if (decompressedFloats == null)
			return new float[0];
		List<float> list = new List<float>();
		for (int i = 0; i < decompressedFloats.Length; i += compression)
		{
			list.Add(decompressedFloats[i]);
		}
		return list.ToArray();
	}

	/// <summary>
	/// Same expansion as DecompressVector3Array, lerping the angles as plain numbers with
	/// Mathf.Lerp.
	/// </summary>
	private float[] DecompressFloatArray(float[] compressedFloats, int compressionMax)
	{
		if (compressedFloats == null)
			return new float[0];
		int count = 0;
		List<float> list = new List<float>();
		for (int i = 0; i < compressedFloats.Length; i++)
		{
			while (count < compressionMax)
			{
				if (count == 0)
				{
					list.Add(compressedFloats[i]);
				}
				else
				{
					float lerpVal = (float)count / compressionMax;
					list.Add(Mathf.Lerp(compressedFloats[i], compressedFloats[Mathf.Min(i + 1, compressedFloats.Length - 1)], lerpVal));
				}
				count++;
			}
			count = 0;
		}
		return list.ToArray();
	}
}

/// <summary>
/// Plain data form of a stream for saving. When compression is above 0, angles, moveInputs2D and
/// the Compressed pair arrays hold the data, and rotations, velocities, moveInputs and the bool
/// arrays are empty; at 0 the reverse set is used.
/// </summary>
[Serializable]
public class SerializedGhost
{
	public float time;
	public int compression;
	public bool isRival;
	public Vector3Serialized[] positions;
	public Vector3Serialized[] rotations;
	public float[] angles;
	public Vector3Serialized[] velocities;
	public Vector3Serialized[] moveInputs;
	public Vector2Serialized[] moveInputs2D;
	public bool[] jumpInputs;
	public bool[] crouchInputs;
	public BoolIntPair[] jumpInputCompressed;
	public BoolIntPair[] crouchInputCompressed;
	public InputStream.InputPressEvent[] pressEvents;
	public bool[] dashStates;
	public BoolIntPair[] dashStatesCompressed;
}

/// <summary>
/// One run of a run-length-encoded bool array: the value and how many consecutive frames hold it.
/// </summary>
[Serializable]
public struct BoolIntPair
{
	public bool boolVal;
	public int intVal;
	public BoolIntPair(bool bv, int iv)
	{
		this.boolVal = bv;
		this.intVal = iv;
	}
}

/// <summary>
/// Replays a stream as a character's input. Reading past the end of any list the getters use stops
/// playback and deactivates the character.
/// </summary>
public class InputStreamer : CharacterInput
{
	private bool playing = false;
	private int currentFrame = 0;
	/// <summary>
	/// The shortest of the position, rotation and velocity lists, so FixedStep never indexes past
	/// any of them.
	/// </summary>
	private int minFrames = 0;
	private int currentPressedEvent = 0;
	/// <summary>
	/// Time of the previous press event, so each wait covers only the gap since it.
	/// </summary>
	private float lastPressedTime = 0f;
	private bool jumpPressed = false;
	private bool dashPressed = false;
	private bool grapplePressed = false;
	private Vector3 grappleDir = Vector3.zero;
	private bool spinPressed = false;
	private bool crouchPressed = false;

	protected override void Awake()
	{
		rb = GetComponent<Rigidbody>();
		LoadStream();
	}

	private void Start()
	{

	}

	public void LoadStream()
	{
	}

	/// <summary>
	/// playing is set before the null and length checks so that StopPlaying, which returns early
	/// when not playing, still deactivates the character. currentFrame is not reset here, so a
	/// second call resumes from where the last one stopped.
	/// </summary>
	public void PlayStream()
	{
		playing = true;
		if (stream == null)
		{
			StopPlaying();
			return;
		}
		minFrames = Mathf.Min(stream.positions.Count, stream.rotations.Count, stream.velocities.Count);
		if (currentFrame >= minFrames)
		{
			StopPlaying();
			return;
		}
		StartCoroutine(FixedStep());
		StartCoroutine(PressedStep());
	}

	/// <summary>
	/// Frame 0 is applied at once and the counter advances after each fixed update, so entry i
	/// lands on the i-th physics step after start.
	/// </summary>
	private IEnumerator FixedStep()
	{
		while (playing)
		{
			if (currentFrame < minFrames)
			{
				rb.position = stream.positions[currentFrame];
				rb.rotation = Quaternion.LookRotation(stream.rotations[currentFrame], Vector3.up);
				rb.velocity = stream.velocities[currentFrame];
			}
			else
			{
				// StopAllCoroutines inside StopPlaying also ends this loop and PressedStep.
				StopPlaying();
			}
			yield return new WaitForFixedUpdate();
			currentFrame++;
		}
	}

	/// <summary>
	/// Waits for the event's time minus the previous event's time minus one frame's deltaTime. For
	/// example, events at 1.0 s and 1.5 s with 0.02 s frames wait 0.98 s and then 0.48 s.
	/// </summary>
	private IEnumerator PressedStep()
	{
		while (currentPressedEvent < stream.pressEvents.Count)
		{
			InputStream.InputPressEvent nextEvent = stream.pressEvents[currentPressedEvent];
			yield return new WaitForSeconds(nextEvent.time - lastPressedTime - Time.deltaTime);
			lastPressedTime = nextEvent.time;
			switch (nextEvent.type)
			{
				case InputStream.PressedInput.Jump:
					jumpPressed = true;
					break;
				case InputStream.PressedInput.Dash:
					dashPressed = true;
					break;
				case InputStream.PressedInput.Grapple:
					grapplePressed = true;
					grappleDir = nextEvent.dir;
					break;
				case InputStream.PressedInput.Spin:
					spinPressed = true;
					break;
				case InputStream.PressedInput.Crouch:
					crouchPressed = true;
					break;
			}
			// Flags stay up for exactly one frame, so each ButtonDown getter reports a single
			// press.
			yield return null;
			jumpPressed = false;
			dashPressed = false;
			grapplePressed = false;
			grappleDir = Vector3.zero;
			spinPressed = false;
			crouchPressed = false;
			currentPressedEvent++;
		}
	}

	/// <summary>
	/// The held-input getters return the current frame's entry. Past the end of their list, or when
	/// not playing, they return a neutral value and stop playback.
	/// </summary>
	public override Vector3 GetMoveInput()
	{
		if (stream == null)
			return Vector3.zero;
		if (currentFrame < stream.moveInputs.Count && playing)
			return stream.moveInputs[currentFrame];
		StopPlaying();
		return Vector3.zero;
	}
	public override bool GetJumpButton()
	{
		if (stream == null)
			return false;
		if (currentFrame < stream.jumpInputs.Count && playing)
			return stream.jumpInputs[currentFrame];
		StopPlaying();
		return false;
	}
	public override bool GetJumpButtonDown()
	{
		return jumpPressed;
	}
	public override bool GetDashButtonDown()
	{
		return dashPressed;
	}
	public override bool GetDashState()
	{
		if (stream == null)
			return false;
		if (currentFrame < stream.dashStates.Count && playing)
			return stream.dashStates[currentFrame];
		StopPlaying();
		return false;
	}
	public override bool GetGrappleButtonDown()
	{
		return grapplePressed;
	}
	public override Vector3 GetGrappleDir()
	{
		return grappleDir;
	}
	public override bool GetSpinButtonDown()
	{
		return spinPressed;
	}
	public override bool GetCrouchButton()
	{
		if (stream == null)
			return false;
		if (currentFrame < stream.crouchInputs.Count && playing)
			return stream.crouchInputs[currentFrame];
		StopPlaying();
		return false;
	}
	public override bool GetCrouchButtonDown()
	{
		return crouchPressed;
	}

	/// <summary>
	/// Does nothing once stopped. It expects a CharacterSimple on the same object.
	/// </summary>
	public void StopPlaying()
	{
		if (!playing)
			return;
		playing = false;
		StopAllCoroutines();
		GetComponent<CharacterSimple>().Deactivate();
	}
}
