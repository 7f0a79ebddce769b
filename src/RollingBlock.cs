using UnityEngine;

/// <summary>
/// A rolling cube that moves when pushed
/// uses the input direction to roll in a given direction
/// </summary>
public class RollingBlock : MonoBehaviour
{
    /// <summary>
    /// The block only rolls on timed cycles through the rolls array; no input is read here.
    /// </summary>
    private Transform tr;
    /// <summary>
    /// size of the block in Unity scale
    /// </summary>
    public float size = 1f;
    /// <summary>
    /// point at which the block is pivoting across
    /// </summary>
    [System.Serializable]
    public struct Roll
    {
        /// <summary>
        /// Axis and normal are in the start-rotation frame, since every use multiplies them by
        /// startRot.
        /// </summary>
        public Vector3 axis;
        public Vector3 normal; // normal on which this roll occurs on

        /// <summary>
        /// get a zero roll
        /// </summary>
        public static Roll zero
        {
            get
            {
                return new Roll(Vector3.zero, Vector3.zero);
            }
        }

        /// <summary>
        /// Each roll tips the block 90 degrees about axis and moves it size along the axis turned
        /// -90 degrees about normal.
        /// </summary>
        public Roll(Vector3 a, Vector3 n)
        {
            axis = a;
            normal = n;
        }

        /// <summary>
        /// compare if two rolls are equal
        /// </summary>
        /// <param name="x">1st roll</param>
        /// <param name="y">2nd roll</param>
        /// <returns>whether two rolls are equal</returns>
        public bool Equals(Roll x, Roll y)
        {
            // Exact Vector3 equality, which Unity treats as approximate with a very small
            // tolerance.
            return x.axis == y.axis && x.normal == y.normal;
        }
        /// <summary>
        /// Calls the object overload, which is base (struct field) equality, not the two-argument
        /// Equals above.
        /// </summary>
        public static bool operator ==(Roll lhs, Roll rhs)
        {
            return lhs.Equals(rhs);
        }
        public static bool operator !=(Roll lhs, Roll rhs)
        {
            return !lhs.Equals(rhs);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

    }
    /// <summary>
    /// all the possible rolls allowed for movement, along with normals
    /// </summary>
    public Roll[] rolls = new Roll[0];
    /// <summary>
    /// the current index for the roll to be used
    /// </summary>
    private int rollIndex = 0;
    /// <summary>
    /// the roll point that the block is using
    /// </summary>
    private Roll curRoll = Roll.zero;
    /// <summary>
    /// the previously used roll point
    /// </summary>
    private Roll prevRoll = Roll.zero;
    /// <summary>
    /// how long each roll takes in seconds
    /// </summary>
    public float rollDuration = 1f;
    /// <summary>
    /// the timestamp while performing the roll
    /// </summary>
    private float rollTime = 0f;
    /// <summary>
    /// how long to wait in between rolls in seconds
    /// </summary>
    public float pauseDuration = 1f;
    /// <summary>
    /// whether the block is pausing
    /// </summary>
    private bool pausing = false;
    /// <summary>
    /// previous roll rotation
    /// </summary>
    private Quaternion prevRot = Quaternion.identity;
    /// <summary>
    /// roll over to this rotation
    /// </summary>
    private Quaternion nextRot = Quaternion.identity;

    // for audio determination purposes
    private Quaternion currentRotation = Quaternion.identity;
    private Quaternion previousRotation = Quaternion.identity;

    private Vector3 normalOffsetPrev = Vector3.zero;
    // start position and rotation
    private Vector3 startPos = Vector3.zero;
    private Quaternion startRot = Quaternion.identity;

    // for not-so-square rolls
    private Vector3 prevPos = Vector3.zero;
    private Vector3 nextPos = Vector3.zero;
    public bool smooth = true; // whether to smothly interpolate the roll function (quadratically)

    /// <summary>
    /// Appends the rolls in reverse order with negated axes, so a full pass returns the block to
    /// its starting pose.
    /// </summary>
    public bool addReverse = false; // add the reverse of the given rolls; note disables both rotate and reverse capabilities

    /// <summary>
    /// cache some values, initialize roll information if we can
    /// </summary>
    void Awake()
    {
        tr = transform;
        startPos = transform.position;
        startRot = tr.rotation;
        prevRot = startRot;
        nextRot = startRot;

        currentRotation = startRot;
        previousRotation = startRot;

        prevPos = transform.position;
        nextPos = transform.position;

        #region initialize first roll
        if (rolls.Length != 0)
        {
            if (addReverse)
            {
                Roll[] newRolls = new Roll[rolls.Length * 2];
                for (int i = 0; i < newRolls.Length; i++)
                {
                    if (i < rolls.Length)
                    {
                        newRolls[i] = rolls[i];
                    }
                    else
                    {
                        // The index mirrors from the end, e.g. 3 rolls: i=3 takes roll 2, i=5
                        // takes roll 0.
                        Roll mirrorRoll = rolls[rolls.Length * 2 - 1 - i];
                        newRolls[i] = new Roll(-mirrorRoll.axis, mirrorRoll.normal);
                    }
                }
                rolls = newRolls;
            }
            curRoll = rolls[0];
            prevRoll = curRoll;
            // rollTime past rollDuration, pausing true and index -1 make the first FixedUpdate
            // start roll 0 at once.
            rollTime = rollDuration; // set roll over time so the start occurs immediately
            rollIndex = -1;
            pausing = true;
        }
        #endregion
    }

    /// <summary>
    /// Movement code, performed at fixed speed
    /// </summary>
    void FixedUpdate()
    {
        // In this class pausing true means a roll is in progress and false means waiting; the name
        // is reversed.
        rollTime += Time.fixedDeltaTime;
        #region rotate
        if (pausing)
        {
            // perform movement
            if (rollTime > rollDuration && rolls.Length != 0)
            {
                // completed a roll, keep rolling only if there is no pause
                pausing = pauseDuration <= 0f;
                rollTime = 0f;

                // start next roll movement
                rollIndex = rollIndex < rolls.Length - 1 ? rollIndex + 1 : 0;
                prevRoll = curRoll;
                curRoll = rolls[rollIndex];
                prevRot = nextRot;
                // The axis is brought into the block's current local frame, so the 90 degree turn
                // stays about the fixed world-aligned axis.
                nextRot = nextRot * Quaternion.AngleAxis(90f, Quaternion.Inverse(nextRot) * startRot * curRoll.axis);

                prevPos = nextPos; // place the object pivot point back
                // Positions are chained from the last target, not the live transform, so lifts
                // from the arc correction never build up.
                nextPos = nextPos + startRot * Quaternion.AngleAxis(-90f, curRoll.normal) * curRoll.axis * size;
            }

            // After a roll with a zero pause, prog can briefly exceed 1 for a step before the next
            // roll begins.
            float prog = rollTime / rollDuration;
            if (smooth)
            {
                prog = F.QuadraticSmooth(prog);
            }
            
            // Lerp clamps prog to 0..1, so any overshoot holds the end pose.
            tr.rotation = Quaternion.Lerp(prevRot, nextRot, prog);
            tr.position = Vector3.Lerp(prevPos, nextPos, prog);

            // adjust position (to account for square roll)
            tr.position -= startRot * curRoll.normal * (size * 0.5f - Mathf.Sqrt(2f * size * size) * 0.5f * Mathf.Sin(Mathf.PI * (0.5f - 0.5f * Mathf.Abs(0.5f - prog))));
        }
        else
        {
            // wait until pause is over
            if (rollTime > pauseDuration)
            {
                // pause over, start rolling
                pausing = true;
                rollTime = 0f;
            }
        }
        #endregion

        // cache rotation data
        previousRotation = currentRotation;
        // Kept every step, including pauses, so GetRollSpeed drops to zero while the block is
        // waiting.
        currentRotation = tr.rotation;
    }

    /// <summary>
    /// rotate the rolls so that the next index is the starting point, and 
    /// the starting point is at the end
    /// </summary>
    public void RotateRolls()
    {
        // Only changes the order of later rolls; the roll under way and rollIndex stay as they
        // are.
        if (rolls.Length > 1)
        {
            Roll storeRoll = rolls[0];
            for (int i = 0; i < rolls.Length - 1; i++)
            {
                rolls[i] = rolls[i + 1];
            }
            rolls[rolls.Length - 1] = storeRoll;
        }
    }

    /// <summary>
    /// reverse the roll list; useful in cases where the behavior is better expressed in a circle
    /// (like a marry-go-round)
    /// </summary>
    public void ReverseRolls()
    {
        // Integer halving leaves the middle entry of an odd-length array in place.
        for (int i = 0; i < rolls.Length / 2; i++)
        {
            Roll store = rolls[i];
            rolls[i] = rolls[rolls.Length - 1 - i];
            rolls[rolls.Length - 1 - i] = store;
        }
    }

    /// <summary>
    /// return the adjusted delta speed of the difference between this 
    /// rotation and the next one (used for audio)
    /// </summary>
    /// <returns>the change in the rotation</returns>
    public float GetRollSpeed()
    {
        // Degrees turned in the last physics step, e.g. 90 degrees over 50 steps is about 1.8.
        return Quaternion.Angle(currentRotation, previousRotation);
    }

    /// <summary>
    /// draw debugging information in the editor view
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Vector3 prev = Application.isPlaying ? startPos : transform.position;
        Vector3 cur = prev;
        Quaternion rot = Application.isPlaying ? startRot : transform.rotation;
        if (rolls != null)
        {
            for (int i = 0; i < rolls.Length; i++)
            {
                prev = cur;
                // Same step formula as FixedUpdate, so the gizmo traces the planned centre path
                // without the arc lift.
                cur += rot * Quaternion.AngleAxis(-90f, rolls[i].normal) * rolls[i].axis * size;
                Gizmos.DrawLine(prev, cur);
            }
        }
    }
}
