/*
 * Moves and rotates its object through a list of stored poses on each physics step. One timer
 * alternates between a pause phase and a move phase. The object holds at the current pose while
 * paused and interpolates from the previous pose to the next one while moving. AddPoint records
 * the current transform as a new pose, and SetStartPos/ResetToStart store and restore a separate
 * pose.
 */
using UnityEngine;
using System.Collections.Generic;

public class LinearLerper : MonoBehaviour {
	Transform tr;
	public List<Position> positions = new List<Position> ();
	Position curPos;
	Position prevPos;
	int positionIndex = 0;

	public float moveDuration = 1f;
  public float pauseDuration = 1f;
  float cycleTime = 0f;
  [HideInInspector]
  public Position startPos;
  bool startPaused = true;
  bool paused = false;

  public bool addReverse = false;

  void Awake () {
		tr = transform;

    // Since startPaused is true, the first phase is a pause at positions[0]. prevPos equals curPos
    // there, so the object holds still.
    paused = startPaused;

		if (positions.Count > 0) {
			curPos = positions [0];
			prevPos = curPos;

      // Appends the inner poses in reverse so the wrap back to index 0 retraces the path. For
      // example, A,B,C,D becomes A,B,C,D,C,B, with no endpoint repeated.
      if (addReverse && positions.Count > 2) {
        for (int p = positions.Count - 2; p > 0; p--) {
          positions.Add(positions[p]);
        } 
      }
		}
	}

  void FixedUpdate () {
    if (positions.Count == 0) {
      return;
    }

    cycleTime += Time.fixedDeltaTime;

    // The timer is compared against whichever duration applies to the current phase. A move phase
    // starts by advancing the index, wrapping to 0 after the last pose.
    if (cycleTime > ((paused) ? pauseDuration : moveDuration)) {
      paused = !paused;
      cycleTime = 0f;

      if (!paused) {
        positionIndex = (positionIndex < (positions.Count - 1)) ? (positionIndex + 1) : 0;
        prevPos = curPos;
        curPos = positions[positionIndex];
      }
    }

    // During a pause i is 1, holding exactly at curPos. During a move i runs from 0 toward 1 over
    // moveDuration.
    float i = (paused) ? 1f : (cycleTime / moveDuration);

    tr.position = Vector3.Lerp(prevPos.position, curPos.position, i);
    tr.rotation = Quaternion.Lerp(prevPos.rotation, curPos.rotation, i);
  }

  public void SetStartPos () {
    startPos.position = transform.position;
    startPos.rotation = transform.rotation;
  }

  public void ResetToStart () {
    (transform).position = startPos.position;
    (transform).rotation = startPos.rotation;
  }

  public void AddPoint () {
    positions.Add(new Position(transform.position, transform.rotation));
  }

	[System.Serializable]
	public struct Position {
		public Vector3 position;
		public Quaternion rotation;

		public Position (Vector3 pos, Quaternion rot) {
			position = pos;
			rotation = rot;
		}
	}
}
