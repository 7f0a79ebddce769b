/*
 * Drives a detached visual holder and its Animator from the physics state of a CharacterSimple and
 * Rigidbody on the same object. Awake caches components, unparents the holder and records foot
 * angles. Each FixedUpdate then places the holder slightly ahead of the body, smooths its facing
 * and lean, and pushes blend values, bools and layer weights into the Animator. Public methods set
 * triggers or seed timers (spin, hunch, death) that FixedUpdate decays. While dying, FixedUpdate
 * only spins and sinks the holder, a coroutine flies it along an arc, and Reset clears that state.
 * LateUpdate adds a head turn after animation has posed the bones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Events;

public class CharacterAnimation : MonoBehaviour
{ 
    private Transform tr;
    private Rigidbody rb;
    private CharacterSimple characterControl;
    private Animator animControl;
    /// <summary>
    /// Visual root that Awake unparents, so it no longer follows this transform and is positioned
    /// and rotated by hand each physics step.
    /// </summary>
    public Transform characterHolder;
    /// <summary>
    /// First child of the holder, taken in Awake; the spin rotates it locally and its up axis gives
    /// holderChildBack.
    /// </summary>
    private Transform holderChild;
    public Transform head;
    public float headTurnAmount = 100f;
    public float maxHeadTurn = 30f;
    public SingleFloat SlideEvent;
    public Transform[] feet;
    /// <summary>
    /// Per foot, (90 - local yaw) in radians, captured once in Awake; a yaw of 60 degrees gives 30
    /// degrees, about 0.524 rad.
    /// </summary>
    private float[] footAngles; 
    public Transform[] footAnchors;
    public Transform[] handAnchors;
    public float shoeHeight;
    public float wallOffset;
    public Vector3 holderChildBack => holderChild != null ? -holderChild.up : -transform.forward;
    /// <summary>
    /// Holder rotation before this step's rotation change, used to measure how far the holder
    /// turned (rotSpeed).
    /// </summary>
    private Quaternion rotPrev = Quaternion.identity;
    private Vector3 targetForward = Vector3.forward;
    /// <summary>
    /// Smoothed yaw in radians from +Z toward +X, as Atan2(x, z); it can leave [-PI, PI] because of
    /// the wrap adjustments in FixedUpdate.
    /// </summary>
    private float forwardAngle = 0f;
    /// <summary>
    /// Smoothed y component of targetForward, used as the vertical part of the holder's forward
    /// before normalising.
    /// </summary>
    private float upAngle = 0f;
    public float smoothRotateRate = 1f;
    /// <summary>
    /// Up vector for the holder's LookRotation: the wall-facing up on walls, a sideways lean on the
    /// ground, eased back to world up in the air.
    /// </summary>
    private Vector3 tiltDir = Vector3.up;
    public float tiltAngle = 30f;
    public float tiltAmount = 0.1f;
    public float tiltSmoothness = 1f;
    /// <summary>
    /// Signed, smoothed per-step turn in degrees times tiltAmount; its target is zero while
    /// airborne. It drives the ground lean, the head turn and RunTurn.
    /// </summary>
    private float rotSpeed = 0f;
    public SingleFloat RunTurn;
    private float moveBlend = 0f;
    public float moveBlendRate = 1f;
    public float maxWalkAnimSpeed = 1f;
    private float slopeBlend = 0f;
    public float slopeBlendRate = 1f;
    private float crouchBlend = 0f;
    public float crouchBlendRate = 1f;
    private float slideBlend = 0f;
    public float slideBlendRate = 1f;
    public float slideSpeedMin = 10f;
    public float slideSpeedMax = 20f;
    public float fallBlendOffset = 0.5f;
    public float fallBlendFactor = 0.1f;
    private float hunchTime = 0f;
    public float hunchRate = 1f;
    public float hunchStart = Mathf.PI;
    private float hunchAmount = 1f;
    public float hunchSpeedLimit = 10f;
    public float wallRunSpeedFactor = 0.1f;
    public int spinRotations = 3;
    /// <summary>
    /// Spin angle still to go, from the full turn count times 2 PI down to 0.
    /// </summary>
    private float spinRadians = 0f;
    /// <summary>
    /// Seconds left in the spin, seeded by StartSpin and counted down in FixedUpdate.
    /// </summary>
    private float spinTime = 0f;
    public float spinDecayPower = 1f;
    public float spinEndLag = 0.1f;
    public float spinTilt = 0f;
    public bool sliding => slideBlend > 0.3f && characterControl.crouching; 
    /// <summary>
    /// 0 when spinRadians equals the full spin angle, 1 when it has reached 0.
    /// </summary>
    public float spinProgress => 1f - spinRadians / (trueSpinRotations * Mathf.PI * 2f);
    /// <summary>
    /// The character's props override the local spin settings whenever a CharacterSimple is
    /// present.
    /// </summary>
    public float trueSpinRotations => characterControl != null ? characterControl.props.spinRotations : spinRotations;
    public float trueSpinDecayPower => characterControl != null ? characterControl.props.spinDecayPower : spinDecayPower;
    private float grappleReach = 0f;
    public float idleBreatheAmount = 1f;
    public float breatheIncreaseRate = 1f;
    public float breatheDecreaseRate = 1f;
    private float breatheAmount = 0f;
    public float groundDotOffset = 0f;
    public float groundDotOffsetSlide = 0f;
    public float groundDotSlopeFactor = 1f;
    public float groundDotSlopePower = 1f; 
    /// <summary>
    /// Extra displacement supplied from outside through SetOffset and added to the holder position
    /// every step.
    /// </summary>
    private Vector3 mainOffset = Vector3.zero;
    /// <summary>
    /// Smoothed push that lifts the holder over the highest foot anchor on the ground or away from
    /// a wall.
    /// </summary>
    private Vector3 anchorOffset = Vector3.zero;
    public float anchorOffsetSmoothing = 1f;
    /// <summary>
    /// Accumulates drownVel while drowning and snaps back to zero as soon as drowning stops.
    /// </summary>
    private Vector3 drownOffset = Vector3.zero;
    public Transform thighR;
    public Transform thighL;
    public Transform calfR;
    public Transform calfL;
    public Vector3 footCastStartR;
    public Vector3 footCastStartL;
    public float footCastDist;
    private bool idling = false;
    private float idleBlend = 0f;
    public float minIdleTime = 1f;
    public float maxIdleTime = 2f;
    private float idleTime = 0f;
    /// <summary>
    /// -1 means no wait has been chosen, so the next idle starts as soon as idleTime is positive; a
    /// value is drawn when an idle stops or ends.
    /// </summary>
    private float chosenIdleInterval = -1f;
    /// <summary>
    /// Stays false until Awake installs the real test, so no idle can start before then.
    /// </summary>
    private Func<bool> idleCondition = () => false;
    public int idleClipCount = 0;
    public float activeStanceDuration = 1f;
    public float activeStanceChangeRate = 1f;
    private float activeStanceTime = 0f;
    private float activeIdleStanceAmount = 0f;
    private float emoteBlend = 0f;
    private bool emoting = false;
    private bool dying = false;
    /// <summary>
    /// Starts below zero so the coroutine blends in the death layer before the flight arc begins;
    /// at rate 0.5 and a 0.02 s fixed step that delay is 20 steps.
    /// </summary>
    private float dieProgress = -0.2f;
    private float dieAnimRate = 0.5f;
    private float dieSpinRate = 20f;
    private Vector3 dieStartPos = Vector3.zero;
    private float dieFlyHeight = 7f;
    private Vector3 dieFlyDir = Vector3.zero;
    private float dieBlend = 0f;

    private void Awake()
    { 
        tr = transform;
        rb = GetComponent<Rigidbody>();
        characterControl = GetComponent<CharacterSimple>();
        targetForward = tr.forward;
        // Yaw from +Z toward +X, matching how FixedUpdate measures targetForward.
        forwardAngle = Mathf.Atan2(targetForward.x, targetForward.z);

        if(characterHolder != null)
        {
            rotPrev = characterHolder.rotation;
            // Detaching means the holder no longer inherits this object's motion, which is why
            // FixedUpdate sets its position and rotation explicitly.
            characterHolder.parent = null;
            animControl = characterHolder.GetComponentInChildren<Animator>();
            // The holder must have at least one child here, or GetChild fails.
            holderChild = characterHolder.GetChild(0); 
        }

        // capture original rotations
        footAngles = new float[feet.Length];
        for (int a = 0; a < feet.Length; a++)
        {
            // E.g. a local yaw of 90 degrees stores 0, which makes FootRotation match its fallback
            // result.
            footAngles[a] = (90f - feet[a].localEulerAngles.y) * Mathf.Deg2Rad;
        }
        idleCondition = () => {
            // Idle requires near-zero input, speed under 1, being grounded and no crouch, spin,
            // grapple, transition or emote.
            return (characterControl.moveInputFinal.sqrMagnitude <= 0.001f && rb.velocity.sqrMagnitude <= 1f && !characterControl.crouching
            && !characterControl.spinning && !characterControl.grappling && characterControl.grounded && !characterControl.inTransition && !emoting);
        };
    }  

    private void FixedUpdate()
    {
        // Nothing is animated until both the holder and its Animator exist.
        if(characterHolder == null || animControl == null)
        {
            return;
        } 

        if(dying)
        {
            spinTime = 0f;
            // Spin about the camera's view axis once the delay has passed; after the arc finishes
            // the holder also sinks, its rate growing by one per second up to 2, i.e. 10 to 40
            // units per second.
            if (dying && dieProgress >= 0f)
            {
                characterHolder.Rotate(CameraSimple.camRot * Vector3.back, dieSpinRate * 10f * Time.fixedDeltaTime, Space.World);
                if (dieProgress >= 1f)
                {
                    characterHolder.Translate(Vector3.down * dieAnimRate * 20f * Time.fixedDeltaTime, Space.World);
                    dieAnimRate = Mathf.Min(dieAnimRate + Time.fixedDeltaTime, 2f);
                }
            }
            // Only the death layer weight is written while dying; all other parameters keep their
            // last values.
            animControl.SetLayerWeight(3, dieBlend);
            return;
        }


        float flatVelMag = characterControl.flatVel.magnitude;
        // Target is (speed / initialMaxSpeed)^5, so half speed gives about 0.03 and full speed
        // gives 1; it eases four times faster when there is no move input.
        slopeBlend = Mathf.Lerp(slopeBlend, Mathf.Pow(flatVelMag / characterControl.initialMaxSpeed, 5f), (characterControl.moveInputFinal.sqrMagnitude > 0.001f ? slopeBlendRate : slopeBlendRate * 4f) * Time.fixedDeltaTime);

        drownOffset = characterControl.drowning ? drownOffset + characterControl.drownVel * Time.fixedDeltaTime : Vector3.zero;
        // The holder sits one physics step ahead along the velocity, plus the external, anchor and
        // drown offsets.
        characterHolder.position = tr.position + (rb.velocity ) * Time.fixedDeltaTime + mainOffset + anchorOffset + drownOffset;

        // Captured before the rotation changes so rotSpeed can compare the new forward with the
        // old one.
        rotPrev = characterHolder.rotation;

        if(!characterControl.spinning)
        {
            if(characterControl.grappled)
            {
                targetForward = (characterControl.finalGrapplePoint - tr.position).normalized;
            }
            else if(characterControl.wallGrounded && !characterControl.grounded)
            {
                // Projecting onto the plane of the wall's horizontal normal keeps the facing along
                // the wall; if forward points straight into the wall the projection is zero and
                // the cross product supplies a direction.
                targetForward = Vector3.ProjectOnPlane(tr.forward, Vector3.ProjectOnPlane(characterControl.wallNormal, Vector3.up)).normalized;
                if(targetForward.sqrMagnitude == 0)
                {
                    targetForward = Vector3.Cross(characterControl.wallNormal, characterHolder.up).normalized;
                }
            }
            else if (characterControl.grounded)
            {
                // Pitches the facing by the slope: y becomes -cos of the angle between ground
                // normal and forward, which is 0 on flat ground; slopeBlend means this only shows
                // at speed.
                targetForward = Vector3.Slerp(tr.forward, new Vector3(tr.forward.x, -Mathf.Cos(Vector3.Angle(characterControl.groundNormal, tr.forward) * Mathf.Deg2Rad), tr.forward.z).normalized, slopeBlend);
            }
            else 
            {
                targetForward = tr.forward;
            }
        }
        else
        {
            // Keeps the horizontal part of the previous facing and tips it by flatVelMag *
            // spinTilt degrees about the axis across the velocity.
            targetForward = Quaternion.AngleAxis(flatVelMag * spinTilt, Vector3.Cross(rb.velocity, Vector3.down).normalized) * new Vector3(targetForward.x, 0f, targetForward.z).normalized;
        }
        

        if(characterControl.grounded)
        { 
            // Heights are compared as projections onto the ground normal, measured from the body's
            // projected position.
            Vector3 pos = Vector3.Project(tr.position, characterControl.groundNormal);
            float offsetYMax = 0f;
            for(int a = 0; a < footAnchors.Length; a++)
            {
                Vector3 anchorPos = Vector3.Project(footAnchors[a].position + Vector3.down * shoeHeight , characterControl.groundNormal);
                // How far this anchor, lowered by shoeHeight, lies from the body along the normal,
                // minus how far the ground point lies; the maximum starts at 0, so the lift is
                // never negative.
                float offsetY = Vector3.Distance(pos, anchorPos) - Vector3.Distance(pos, Vector3.Project(characterControl.groundPoint, characterControl.groundNormal));
                if (offsetY > offsetYMax)
                {
                    offsetYMax = offsetY;
                }
            }
            // Subtracts a slope term that is zero on flat ground (dot = 1) and grows on steeper
            // ground, blended toward the sliding offset by slideBlend.
            anchorOffset = Vector3.Lerp(anchorOffset, Vector3.up * (offsetYMax - (1f - Vector3.Dot(characterControl.groundNormal, Vector3.up)) * Mathf.Lerp(groundDotOffset, groundDotOffsetSlide, slideBlend)), anchorOffsetSmoothing * Time.fixedDeltaTime);
        }
        else if(characterControl.wallGrounded && !characterControl.grounded)
        {
            tiltDir = Vector3.Slerp(tiltDir, Vector3.ProjectOnPlane(Vector3.up, characterControl.wallNormal).normalized, tiltSmoothness * Time.fixedDeltaTime);
            // Scales the wall push: a vertical wall (y = 0) gives 1; a wall facing partly down
            // falls off fast, e.g. y = -0.2 gives 0.5 and y = -0.4 gives 0.
            float slopeRise = characterControl.wallNormal.y > 0 ? 
                Mathf.Pow(1f -  Mathf.Abs(characterControl.wallNormal.y), 1.3f) : 
                1f - Mathf.Abs(characterControl.wallNormal.y) * 2.5f;

            anchorOffset = Vector3.Lerp(anchorOffset, characterControl.wallNormal * (wallOffset + shoeHeight) * slopeRise, anchorOffsetSmoothing * Time.fixedDeltaTime);
        }
        else
        {
            anchorOffset = Vector3.Lerp(anchorOffset, Vector3.zero, anchorOffsetSmoothing * Time.fixedDeltaTime); 
        }

        // convert to radians
        float targetForwardAngle = Mathf.Atan2(targetForward.x, targetForward.z);
        // choose easier pathway if angle gap is larger than 180deg
        if(forwardAngle - targetForwardAngle > Mathf.PI)
        {
            forwardAngle -= Mathf.PI * 2;
        }
        else if(targetForwardAngle - forwardAngle > Mathf.PI)
        {
            forwardAngle += Mathf.PI * 2;
        }

        forwardAngle = Mathf.Lerp(forwardAngle, targetForwardAngle, smoothRotateRate * Time.fixedDeltaTime);
        upAngle = Mathf.Lerp(upAngle, targetForward.y, smoothRotateRate * Time.fixedDeltaTime);
        // Rebuilds the facing from the smoothed yaw and vertical part; normalising keeps it a unit
        // vector whatever upAngle is.
        Vector3 holderForward = new Vector3(Mathf.Sin(forwardAngle), upAngle, Mathf.Cos(forwardAngle)).normalized;

        characterHolder.rotation = Quaternion.LookRotation(holderForward, tiltDir);
        
        // Angle in degrees between the new and previous forward, signed by the y of their cross
        // product and scaled by tiltAmount; the target is zero off the ground.
        rotSpeed = Mathf.Lerp(rotSpeed, Vector3.Angle(characterHolder.forward, rotPrev * Vector3.forward) * -Mathf.Sign(Vector3.Cross(characterHolder.forward, rotPrev * Vector3.forward).y) * tiltAmount * (characterControl.grounded ? 1f : 0f), tiltSmoothness * Time.fixedDeltaTime);
        // Lean in radians grows with turn rate and normalized speed, so standing turns barely
        // lean.
        float vertDegree = tiltAngle * Mathf.Deg2Rad * rotSpeed * characterControl.normalizedSpeed;
        Quaternion facingAngle = Quaternion.LookRotation(characterHolder.forward, Vector3.up);
        // blended with grounded tilt
        if(characterControl.grounded)
        {
            // Rotates world up sideways within the facing frame, so the body leans into a turn.
            tiltDir = facingAngle * new Vector3(Mathf.Sin(vertDegree), Mathf.Cos(vertDegree), 0f);
        }
        else if(!characterControl.wallGrounded)
        {
            // On a wall tiltDir keeps the value set earlier in this step; otherwise it eases back
            // to world up.
            tiltDir = Vector3.Slerp(tiltDir, Vector3.up, tiltSmoothness * Time.fixedDeltaTime);
        }

        crouchBlend = Mathf.Lerp(crouchBlend, characterControl.crouching ? 1f : 0f, crouchBlendRate * Time.fixedDeltaTime);
        animControl.SetFloat("CrouchBlend", crouchBlend);
        animControl.SetBool("Grounded", characterControl.grounded);
        animControl.SetFloat("MoveInput", characterControl.moveInputFinal.magnitude);
        animControl.SetBool("Crouching", characterControl.crouching);
        moveBlend = Mathf.Lerp(moveBlend, characterControl.moveInputFinal.magnitude, moveBlendRate * Time.fixedDeltaTime);
        animControl.SetFloat("MoveBlend", moveBlend);

        // Receives the previous step's slideBlend, because the blend is updated just below.
        if(sliding || characterControl.dashTime > 0)
        {
            SlideEvent.Invoke(slideBlend);
        }

        if(characterControl.dashTime > 0)
        {
            slideBlend = Mathf.Lerp(slideBlend, 1f, slideBlendRate * Time.fixedDeltaTime);
        }
        else
        {
            // Target is ((speed - min) / (max - min))^10, clamped; with 10 and 20 a speed of 18
            // gives about 0.11, so it nears 1 only close to the maximum.
            slideBlend = Mathf.Lerp(slideBlend, Mathf.Pow(Mathf.Clamp01((flatVelMag - slideSpeedMin) / (slideSpeedMax - slideSpeedMin)), 10f), slideBlendRate * Time.fixedDeltaTime);
        }
        animControl.SetFloat("SlideBlend", slideBlend);

        // Floored at 1, so the walk never plays slower than normal speed while maxWalkAnimSpeed is
        // at least 1.
        animControl.SetFloat("WalkAnimSpeed", Mathf.Clamp(flatVelMag / characterControl.initialMaxSpeed, 1f, maxWalkAnimSpeed));
        animControl.SetFloat("CrouchWalkSpeed", characterControl.moveInputFinal.magnitude);
        // With the defaults a fall at 5 units/s gives 1 and a rise at 5 units/s gives 0.
        animControl.SetFloat("FallBlend", Mathf.Clamp01(fallBlendOffset - rb.velocity.y * fallBlendFactor));
        animControl.SetBool("WallGrounded", characterControl.wallGrounded && !characterControl.grounded);
        // 0.5 means no side preference; a wall normal along the holder's right pushes it up, e.g.
        // speed 10 and factor 0.1 give 0.5 + 1.1, clamped to 1.
        float wallRunBlend = 0.5f + Vector3.Dot(characterHolder.right, characterControl.wallNormal) * (0.1f + flatVelMag * wallRunSpeedFactor);

        animControl.SetFloat("WallRunBlend", Mathf.Clamp01(wallRunBlend));
        animControl.SetBool("Diving", characterControl.diving);
        animControl.SetBool("Dashing", characterControl.dashTime > 0);
        animControl.SetBool("Spinning", characterControl.spinning);
        if (holderChild != null && spinTime > 0f)
        { 
            spinTime = Mathf.Max(0f, spinTime - Time.fixedDeltaTime);
            // The remaining angle follows (time left / total)^power, so it runs from the full
            // angle down to 0; three rotations start at about 18.85 rad.
            spinRadians = Mathf.Lerp(0f, trueSpinRotations * Mathf.PI * 2f, Mathf.Pow(spinTime / (characterControl.props.spinDuration + spinEndLag), trueSpinDecayPower));
            // The child looks along local up, with its up vector rotated about the holder's Y by
            // the remaining angle.
            holderChild.localRotation = Quaternion.LookRotation(Vector3.up, new Vector3(Mathf.Sin(-spinRadians), 0f, Mathf.Cos(-spinRadians)));
        }
        // hunchTime decays from hunchStart (PI by default), so sin rises to its peak at PI/2 and
        // returns to 0; the layer weight swells and fades once per landing.
        hunchTime = Mathf.Max(0f, hunchTime - hunchRate * Time.fixedDeltaTime);
        animControl.SetLayerWeight(1, Mathf.Clamp01(Mathf.Sin(hunchTime) * hunchAmount));

        animControl.SetBool("Grappled", characterControl.grappled);
        if(characterControl.grappling) 
        {
            // Reaching rises at 50 per second (full within 0.02 s) and falls at 10 per second.
            grappleReach = Mathf.Clamp01(grappleReach + 50f * Time.fixedDeltaTime);
        }
        else
        {
            grappleReach = Mathf.Clamp01(grappleReach - 10f * Time.fixedDeltaTime);
        }
        animControl.SetLayerWeight(2, grappleReach);

        if(characterControl.moveInputFinal.sqrMagnitude > 0.001f || !characterControl.grounded || characterControl.spinning)
        {
            // Breathing targets idle plus input magnitude on the ground, or idle plus 1 when
            // airborne or spinning, and never targets less than its current value.
            float targetBreatheAmount =  Mathf.Max(breatheAmount, idleBreatheAmount + (characterControl.grounded && !characterControl.spinning ? characterControl.moveInputFinal.magnitude : 1f));
            // Grows at twice breatheIncreaseRate but never above the target or 1; any activity
            // also refills the active stance timer.
            breatheAmount = Mathf.Min(new[] { 1f, targetBreatheAmount, breatheAmount + breatheIncreaseRate * 2f * Time.fixedDeltaTime });
            activeStanceTime = activeStanceDuration;
        }
        else
        {
            if (activeStanceTime <= 0)
            {
                // Decays toward idleBreatheAmount only once the active stance timer has run out.
                breatheAmount = Mathf.Max(idleBreatheAmount, breatheAmount - breatheDecreaseRate * Time.fixedDeltaTime);
            }
            activeStanceTime -= Time.fixedDeltaTime;
        }

        animControl.SetFloat("BreatheBlend", breatheAmount);
        // The active stance weight ramps in while the timer is positive and out once it expires.
        activeIdleStanceAmount = activeStanceTime > 0 ? Mathf.Min(1f, activeIdleStanceAmount + activeStanceChangeRate * Time.fixedDeltaTime) : Mathf.Max(0f, activeIdleStanceAmount - activeStanceChangeRate * Time.fixedDeltaTime);
        animControl.SetFloat("ActiveBlend", activeIdleStanceAmount);

        if(idleCondition())
        {
            if(!idling)
            {
                // Time stops accumulating while an idle plays; breaking the condition resets it
                // and stops any idle.
                idleTime += Time.fixedDeltaTime;
            } 
        }
        else
        {
            idleTime = 0f;

            if(idling)
            {
                StopIdle();
            }
        } 

        if(!idling && idleTime > 0f && idleTime > chosenIdleInterval)
        {
            // Clip index in [0, idleClipCount); since chosenIdleInterval starts at -1, the first
            // idle begins after a single qualifying step.
            StartIdle(UnityEngine.Random.Range(0, idleClipCount));
        }

        // Both blends ramp at 10 per second, so a full fade takes 0.1 s.
        idleBlend = (idling ? Mathf.Min(idleBlend + Time.fixedDeltaTime * 10f, 1f) : Mathf.Max(idleBlend - Time.fixedDeltaTime * 10f, 0f));
        emoteBlend = (emoting ? Mathf.Min(emoteBlend + Time.fixedDeltaTime * 10f, 1f) : Mathf.Max(emoteBlend - Time.fixedDeltaTime * 10f, 0f));
        // Layer 3 is shared by death, idle and emote clips, so its weight is the largest of the
        // three.
        animControl.SetLayerWeight(3, Mathf.Max(dieBlend, idleBlend, emoteBlend));
    }

    private void LateUpdate()
    { 
        if(dying)
        {
            return;
        }

        // Applied after animation each frame: turn speed times headTurnAmount, clamped to
        // ±maxHeadTurn degrees, about the head's local left axis.
        head.localRotation *= Quaternion.AngleAxis(Mathf.Clamp(headTurnAmount * rotSpeed, -maxHeadTurn, maxHeadTurn), Vector3.left);
        RunTurn.Invoke(rotSpeed);
    }

    public Quaternion FootRotation(Quaternion rot, int index)
    {
        if(footAngles.Length > index)
        {
            // With a captured angle a, forward is rot applied to (0, cos 1.5a, sin 1.5a); for a =
            // 0 this equals the fallback below.
            return Quaternion.LookRotation(rot * new Vector3(0f, Mathf.Cos(footAngles[index] * 1.5f), Mathf.Sin(footAngles[index] * 1.5f)), rot * Vector3.left); // global rot of each thigh
        }
        return Quaternion.LookRotation(rot * Vector3.up, rot * Vector3.left); // global rot of each thigh
    }

    public void SetOffset(Vector3 offset)
    {
        mainOffset = offset;
    }

    public void TriggerJump()
    {
        animControl.SetTrigger("Jump");
    }

    public void TriggerLand(float landVel, bool diving)
    {
        // A new hunch only starts once the previous one has nearly decayed; diving forces full
        // strength, otherwise e.g. landVel -5 with limit 10 gives 0.5.
        if(hunchTime < 0.1f)
        {
            hunchTime = hunchStart;

            if(diving)
            {
                landVel = -hunchSpeedLimit;
            }

            hunchAmount = Mathf.Clamp01(-landVel / hunchSpeedLimit);
        }
    }

    public void StartDash()
    {
        // The dash trigger is skipped while crouching.
        if (!characterControl.crouching)
        {
            animControl.SetTrigger("DashStart");
        }
    }

    public void StartSpin()
    {
        // Spin length adds spinEndLag to the character's spin duration, matching the divisor used
        // in FixedUpdate.
        spinTime = characterControl.props.spinDuration + spinEndLag;
    }

    public void StartGrapple(Vector3 dir)
    {
        // Expressed in holder space, so the X and Z parts feed the two launch blend parameters.
        var trueDir = characterHolder.InverseTransformDirection(dir);
        animControl.SetFloat("GrappleLaunchDirX", trueDir.x);
        animControl.SetFloat("GrappleLaunchDirY", trueDir.z);
        animControl.SetTrigger("GrappleLaunch");
    }

    public void StartDying()
    {
        dieProgress = -0.2f;
        dieAnimRate = 0.5f;
        dieBlend = 0f;
        // Random sideways drift of up to 6 along the camera's right, plus 5 downward, spread over
        // the arc.
        dieFlyDir = CameraSimple.camRot * Vector3.right * UnityEngine.Random.Range(-6f, 6f) + Vector3.down * 5f;
        dying = true;
        dieStartPos = characterHolder.position;
        
        if(UnityEngine.Random.value > 0.5f)
        {
            // Flips the stored sign, which is kept across deaths because Reset does not restore
            // it.
            dieSpinRate *= -1f;
        }
        animControl.SetBool("Dead", true);
        StartCoroutine(DieAnim());
    }

    private IEnumerator DieAnim()
    {
        // Turns the holder to face the camera before the arc starts.
        characterHolder.rotation = Quaternion.LookRotation(CameraSimple.camRot * Vector3.back, CameraSimple.camRot * Vector3.up);
        if (holderChild != null)
        {
            holderChild.localRotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        }

        while (dieProgress < 1f)
        {
            dieBlend = Mathf.Min(dieBlend + Time.fixedDeltaTime * 10f, 1f); 
            if (dieProgress >= 0f)
            {
                // Moves along dieFlyDir while rising and falling as sin(PI * p); at p = 0.5 the
                // holder is dieFlyHeight above the start plus half the drift.
                characterHolder.position = dieStartPos + dieFlyDir * dieProgress + Vector3.up * dieFlyHeight * Mathf.Sin(dieProgress * Mathf.PI);
            }
            dieProgress += Time.fixedDeltaTime * dieAnimRate;
            // Advancing once per physics step keeps the arc in step with the sinking in
            // FixedUpdate.
            yield return new WaitForFixedUpdate();
        }
    }

    public void GetHurt()
    {
        animControl.SetTrigger("Hurt");
    }

    private void StartIdle(int index)
    {
        idling = true;
        // Clearing the wait makes StopIdle or IdleAnimationEnd draw a fresh one.
        chosenIdleInterval = -1f;
        animControl.SetInteger("IdleIndex", index);
        animControl.SetTrigger("StartIdle");
    }

    private void StopIdle()
    {
        idling = false;
        if(chosenIdleInterval < 0f)
        {
            // Drawn between minIdleTime and maxIdleTime; with 1 and 2 and a random value of 0.25
            // the wait is 1.25 s.
            chosenIdleInterval = minIdleTime + (maxIdleTime - minIdleTime) * UnityEngine.Random.value;
        }
        animControl.SetTrigger("StopIdle"); 
    }

    public void IdleAnimationEnd()
    {
        // Resets idleTime, so another idle needs a full new wait even if the idle condition still
        // holds.
        idling = false;
        idleTime = 0;
        if(chosenIdleInterval < 0f)
        {
            chosenIdleInterval = minIdleTime + (maxIdleTime - minIdleTime) * UnityEngine.Random.value;
        }
    }

    public void PlayEmote(string animName)
    {
        // While emoting is set, idleCondition fails, which stops any idle and blocks new ones.
        emoting = true;
        animControl.SetTrigger(animName);
    }

    public void EmoteAnimationEnd()
    {
        emoting = false;
        animControl.SetTrigger("EmoteEnd");
    }

    public void StartTalking()
    {
        animControl.SetTrigger("StartTalking");
        animControl.SetBool("Talking", true);
    }

    public void StopTalking()
    {
        animControl.SetTrigger("StopTalking");
        animControl.SetBool("Talking", false);
    }

    public void Reset()
    {
        // Stops the death coroutine so it cannot keep moving the holder after the reset.
        StopAllCoroutines();
        dying = false;
        animControl.SetBool("Dead", false);
        dieBlend = 0f;
        idleBlend = 0f;
        emoting = false;
        emoteBlend = 0f;
        characterHolder.rotation = Quaternion.identity;
        if(holderChild != null)
        {
            holderChild.localRotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        }
        spinTime = 0f;
    }

    private void FootIK()
    {
        // Holder-space cast origins need the holder, and the cast mask comes from the character's
        // props.
        if(characterControl == null || characterHolder == null)
        {
            return;
        }

        Debug.DrawRay(characterHolder.TransformPoint(footCastStartR), Vector3.down * footCastDist, Color.yellow);
        Debug.DrawRay(characterHolder.TransformPoint(footCastStartL), Vector3.down * footCastDist, Color.yellow);
        RaycastHit rightHit = new RaycastHit();
        RaycastHit leftHit = new RaycastHit();
        if(Physics.Raycast(characterHolder.TransformPoint(footCastStartR), Vector3.down, out rightHit, footCastDist, characterControl.props.groundCheckMask, QueryTriggerInteraction.Ignore))
        {
            // Bends more the closer the ground is: (1 - hit distance / footCastDist) * 50 degrees,
            // e.g. 25 degrees for a hit at half the cast length.
            thighR.Rotate(Vector3.back, (1f - rightHit.distance / footCastDist) * 50f, Space.Self);
            calfR.Rotate(Vector3.down, (1f - rightHit.distance / footCastDist) * 50f, Space.Self);
        }
        if(Physics.Raycast(characterHolder.TransformPoint(footCastStartL), Vector3.down, out leftHit, footCastDist, characterControl.props.groundCheckMask, QueryTriggerInteraction.Ignore))
        {

        }
    }

    private void OnDrawGizmos()
    {
        if(characterHolder != null)
        {
            DrawChildren(characterHolder);
        }
    }

    /// <summary>
    /// Recursively draws each transform in the holder hierarchy as a small sphere with its right,
    /// up and forward axes in red, green and blue.
    /// </summary>
    private void DrawChildren(Transform t)
    {
        Gizmos.color = new Color(1f, 1f, 0f, 0.5f);
        Gizmos.DrawWireSphere(t.position, 0.02f);
        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        Gizmos.DrawRay(t.position, t.right * 0.1f);
        Gizmos.color = new Color(0f, 1f, 0f, 0.5f);
        Gizmos.DrawRay(t.position, t.up * 0.1f);
        Gizmos.color = new Color(0f, 0f, 1f, 0.5f);
        Gizmos.DrawRay(t.position, t.forward * 0.1f);
        if(t.childCount > 0)
        {
            for(int a = 0; a < t.childCount; a++)
            {
                DrawChildren(t.GetChild(a));
            }
        }
    }
    

    public void Activate()
    {
        this.gameObject.SetActive(true);
        // After Awake the holder is a separate root object, so it must be toggled together with
        // this object.
        characterHolder.gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        this.gameObject.SetActive(false);
        characterHolder.gameObject.SetActive(false);
    }

}
