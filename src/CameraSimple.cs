/*
 * Third-person orbit camera that computes a pose around a target in FixedUpdate and publishes it
 * through the inherited position and rotation fields for a CameraController to apply. Mouse look
 * is sampled per frame in Update, while stick and zoom input are read per physics step. All of it
 * is ignored while the target is dead, input is disabled or a transition is running. Yaw
 * (flatLook) and pitch (upLook) form lookDir. Casts from the target shorten the distance when
 * geometry lies between target and camera. A reset eases the angles and distance back to their
 * defaults, and a respawn snaps them after the next physics step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraSimple : CameraMover
{
    private CameraInput input;
    /// <summary>
    /// Copy of rotation refreshed every Update, readable without a reference to this camera.
    /// </summary>
    public static Quaternion camRot = Quaternion.identity;
    private bool targetDead = false;
    /// <summary>
    /// inputEnabled is the AND of the primary and secondary flags, and both setters keep it in
    /// sync.
    /// </summary>
    private bool inputEnabled = true;
    private bool inputEnabledPrimary = true;
    private bool inputEnabledSecondary = true;

    private new Camera camera;

    public Transform target;
    private CharacterSimple targetControl;

    private Vector2 lookInputMouse = Vector2.zero;
    public float mouseSensitivity = 1;
    public float stickSensitivity = 1;
    public float zoomSpeedMouse = 1;
    public float zoomSpeedGamepad = 1;
    public float lookDist = 10;
    /// <summary>
    /// The default distance that resets and SetDefaultDistance return lookDist to.
    /// </summary>
    private float startLookDist = 0;
    public float minLookDist = 1;
    public float minLookDistInput = 1;
    public float maxLookDist = 10;
    /// <summary>
    /// The smoothed distance actually used to place the camera after collision limits.
    /// </summary>
    private float finalLookDist = 0;
    public float distSmoothRate = 1;
    public float lookSpeed = 1;
    /// <summary>
    /// Scales stick turning, ramping from 0 toward 1 while the stick is held; mouse input sets it
    /// to 1 at once.
    /// </summary>
    private float lookRate = 0;
    public float lookRateIncrease = 1;
    public float lookRateDecrease = 1;

    /// <summary>
    /// Seconds left during which auto-rotation is held off after manual look input.
    /// </summary>
    private float autoLookDisableTime = 0;

    /// <summary>
    /// Yaw in radians, with 0 facing +Z; input turning wraps it into [0, 2π). upLook is the pitch
    /// in radians.
    /// </summary>
    private float flatLook = 0;
    /// <summary>
    /// Auto-rotation yaw speed in radians per second, eased toward its target each step.
    /// </summary>
    private float flatLookAdd = 0;
    private float upLook = 0;
    public float upLookStart = 0;
    public float maxUpLook = Mathf.PI * 0.49f;
    public float maxDownLook = Mathf.PI * 0.49f;
    private Vector3 lookDir = Vector3.forward;

    /// <summary>
    /// Trails the target to smooth only the camera's height; the horizontal position follows the
    /// target exactly.
    /// </summary>
    private Vector3 smoothFollowPoint = Vector3.zero;
    public float smoothFollowRate = 1;
    private Vector3 posPoint = Vector3.zero;

    private bool colliding = false;
    public float colRadius = 1;
    public float colRadiusSoft = 1;
    public LayerMask colMask;
    public int circleCasts = 8;
    public int castCircles = 2;
    private RaycastHit colHitSphere = new RaycastHit();
    private Vector3 colPoint = Vector3.zero;
    private Vector3 colNormal = Vector3.zero;

    public float groundHeightOffset = 0;
    public float groundCheckDistance = 1;
    public float heightOffsetSmoothRate = 1;

    /// <summary>
    /// A value from 0 to 1 means an eased reset is running, and -1 means none. Starting at 1 makes
    /// the first FixedUpdate apply resetAngle, upLookStart and startLookDist directly.
    /// </summary>
    private float resetProgress = 1;
    public float resetRate = 1;
    private float resetAngle = 0;
    private float flatLookResetStart = 0;
    private float upLookResetStart = 0;
    private float lookDistResetStart = 0;

    public float heightOffset = 0;
    public float closeHeightOffset = 0;
    public float closeHeightOffsetDist = 1;

    private Vector2 avgLookInputStick = Vector2.zero;

    /// <summary>
    /// Preallocated buffers for the non-allocating casts; CollisionCheck clears them each call so
    /// earlier hits are not read again.
    /// </summary>
    private RaycastHit[] castHits = new RaycastHit[4];
    private RaycastHit[] castHitsReverse = new RaycastHit[4];
    private RaycastHit emptyCast = new RaycastHit();
    private Collider[] overlappingCols = new Collider[4];

    private void Awake()
    {
        input = GetComponent<CameraInput>();
        // atan2(x, z) of the forward vector gives the yaw: 0 for +Z and π/2 for +X.
        flatLook = Mathf.Atan2(((rotation * Vector3.forward).x), ((rotation * Vector3.forward).z));
        upLook = upLookStart;
        startLookDist = lookDist;
        finalLookDist = lookDist;
        GetComponent<AudioListener>().velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
        camera = GetComponent<Camera>();

        if (target != null)
        {
            targetControl = target.GetComponent<CharacterSimple>();
            if (targetControl != null)
            {
                // On respawn, yaw and pitch snap to the respawn facing right away. InstantReset
                // repeats this after the next physics step and also snaps the follow point and
                // distance.
                targetControl.respawnEvent.AddListener(ResetRotation);
                targetControl.respawnEvent.AddListener(InstantReset);
            }
            smoothFollowPoint = target.position;
            InstantReset();
        }
    }

    private void Start()
    {
        // The listeners keep FOV and default distance in step with CameraManager's settings, and
        // the current values are applied immediately.
        CameraManager.UpdateCameraFOV.AddListener(SetFOV);
        CameraManager.UpdateCameraDistance.AddListener(SetDefaultDistance);
        SetFOV(CameraManager.cameraFov);
        SetDefaultDistance(CameraManager.cameraDistance);
    }

    private void FixedUpdate()
    {
        if (target == null) return;

        if (targetControl != null)
        {
            targetDead = targetControl.dead;
        }

        float zoomInputMouse = (targetDead || !inputEnabled || transitioning) ? 0 : input.GetZoomInputMouse();
        float zoomInputGamepad = (targetDead || !inputEnabled || transitioning) ? 0 : input.GetZoomInputGamepad();

        float zoomSpd = 0;
        // Whichever zoom device gives the larger magnitude wins; mouse zoom is scaled a further 20
        // times.
        if (Mathf.Abs(zoomInputGamepad) > Mathf.Abs(zoomInputMouse))
        {
            zoomSpd = zoomInputGamepad * InputManager.cameraZoomSpeedGamepad;
        }
        else
        {
            zoomSpd = zoomInputMouse * InputManager.cameraZoomSpeedMouse * 20;
        }

        // Positive zoom shortens lookDist. Manual zoom is bounded below by minLookDistInput, which
        // is separate from the collision floor minLookDist.
        lookDist = Mathf.Clamp(lookDist - zoomSpd * Time.fixedDeltaTime, minLookDistInput, maxLookDist);

        Vector2 lookVector = Vector2.zero;
        // Stick input is divided by timeScale, floored at 0.01, so turning speed stays the same in
        // slow motion.
        Vector2 inputSum = (targetDead || !inputEnabled || transitioning) ? Vector2.zero : input.GetMoveInput() / Mathf.Max(0.01f, Time.timeScale);
        // Mouse look wins when it is larger and applies at full rate. Stick look ramps lookRate up
        // while held and decays it when released.
        if (lookInputMouse.sqrMagnitude > inputSum.sqrMagnitude)
        {
            lookVector = lookInputMouse;
            lookRate = 1;
        }
        else
        {
            lookVector = inputSum;
            avgLookInputStick = Vector2.Lerp(avgLookInputStick, lookVector, 20 * Time.fixedDeltaTime);
            if (lookVector.sqrMagnitude > 0.001f)
            {
                // Multiplying by the dot with the averaged stick direction cuts the ramp when the
                // stick reverses. For example, full left after full right gives a dot of -1,
                // clamped to 0.5.
                lookRate = Mathf.Min(1, lookRate + lookRateIncrease * Time.fixedDeltaTime) * Mathf.Clamp(Vector2.Dot(lookVector, avgLookInputStick), 0.5f, 1);
            }
            else
            {
                lookRate = Mathf.Max(0, lookRate - lookRateDecrease * Time.fixedDeltaTime);
            }
        }

        // While a reset runs, manual look and auto-rotation are skipped, and yaw, pitch and
        // distance follow the eased progress instead.
        if (resetProgress >= 0)
        {
            if (resetProgress >= 1)
            {
                resetProgress = -1;
                flatLook = resetAngle;
                upLook = upLookStart;
                lookDist = startLookDist;
            }
            else
            {
                resetProgress = Mathf.Clamp01(resetProgress + resetRate * Time.fixedDeltaTime);
                float resetMultiplier = F.QuadraticSmooth(resetProgress);
                flatLook = Mathf.Lerp(flatLookResetStart, resetAngle, resetMultiplier);
                upLook = Mathf.Lerp(upLookResetStart, upLookStart, resetMultiplier);
                lookDist = Mathf.Lerp(lookDistResetStart, startLookDist, resetMultiplier);
            }
        }
        else
        {
            // lookSpeed is in degrees per input unit and is converted to radians. Yaw wraps
            // around, and pitch clamps between -maxDownLook and maxUpLook.
            flatLook = Mathf.Repeat(flatLook + lookVector.x * lookSpeed * lookRate * Mathf.Deg2Rad, Mathf.PI * 2);
            upLook = Mathf.Clamp(upLook + lookVector.y * lookSpeed * lookRate * Mathf.Deg2Rad, -maxDownLook, maxUpLook);

            if (InputManager.camAutoRotateEnabled)
            {
                Vector2 moveInput = input.GetTargetMoveInput();
                Vector3 relVelocity = Vector3.zero;
                if (targetControl != null && targetControl.rb != null)
                {
                    relVelocity = F.Flatten(targetControl.rb.velocity);
                }

                // The target yaw speed is the sign of sideways input times its size past a 0.2
                // dead zone (rescaled so full input gives 1), nudged up when pulling back. That is
                // multiplied by ground speed along the input direction times 0.1, capped at 1.5,
                // then doubled. For example, full sideways input at speed 10 gives 1 * 1 * 2 = 2
                // rad/s. The target is 0 while auto-look is held off.
                flatLookAdd = Mathf.Lerp(flatLookAdd, autoLookDisableTime <= 0 ? System.Math.Sign(moveInput.x) * Mathf.Lerp(Mathf.Clamp01((Mathf.Abs(moveInput.x) - 0.2f) * 1.25f), 1 + Mathf.Clamp01(-moveInput.y), Mathf.Clamp01(-moveInput.y) * 0.2f) * Mathf.Min(relVelocity.magnitude * Mathf.Clamp01(Vector3.Dot(relVelocity.normalized, (rotation * new Vector3(moveInput.x, 0, moveInput.y)).FlatNormalize())) * 0.1f, 1.5f) * 2 : 0, 7 * Time.fixedDeltaTime);
                // Auto-rotation is skipped while manual look pushes the opposite way. For example,
                // lookVector.x 1 against flatLookAdd -0.5 gives 1 on both sides, so it is not
                // applied.
                if (System.Math.Sign(lookVector.x) != -System.Math.Sign(flatLookAdd))
                {
                    flatLook += flatLookAdd * Time.fixedDeltaTime;
                }
            }
        }

        // Any look input with squared magnitude above 0.01 holds auto-rotation off for the next
        // 0.5 s.
        autoLookDisableTime = Mathf.Max(0, autoLookDisableTime - Time.fixedDeltaTime);
        if (lookVector.sqrMagnitude > 0.01f)
        {
            autoLookDisableTime = 0.5f;
        }

        float upLookCos = Mathf.Cos(upLook);
        // Converts yaw around Y and pitch above the horizontal into a unit vector; flatLook 0 and
        // upLook 0 give (0, 0, 1).
        lookDir.Set(Mathf.Sin(flatLook) * upLookCos, Mathf.Sin(upLook), Mathf.Cos(flatLook) * upLookCos);

        // While the target is dead, the published rotation and position stay frozen even though
        // yaw and pitch still update.
        if (!targetDead) rotation = Quaternion.LookRotation(lookDir);

        // CollisionCheck uses the posPoint from the previous step, because posPoint is only
        // recomputed below.
        CollisionCheck();

        // colPoint keeps its old value when nothing is hit, but thisLookDist is only used while
        // colliding.
        float thisLookDist = Mathf.Min(Vector3.Distance(target.position, colPoint), lookDist);
        if (colliding)
        {
            // Moving in toward an obstacle applies at once, while moving back out eases at
            // distSmoothRate, so closing in is not delayed by smoothing.
            if (thisLookDist < finalLookDist)
            {
                finalLookDist = Mathf.Clamp(thisLookDist, minLookDist, maxLookDist);
            }
            else
            {
                finalLookDist = Mathf.Lerp(finalLookDist, Mathf.Clamp(thisLookDist, minLookDist, maxLookDist), distSmoothRate * Time.fixedDeltaTime);
            }
        }
        else
        {
            finalLookDist = Mathf.Lerp(finalLookDist, Mathf.Clamp(lookDist, minLookDist, maxLookDist), distSmoothRate * Time.fixedDeltaTime);
        }

        smoothFollowPoint = Vector3.Lerp(smoothFollowPoint, target.position, smoothFollowRate * Time.fixedDeltaTime);
        // The camera's height follows the smoothed point while X and Z track the target exactly.
        // The camera then backs off along lookDir by the final distance.
        posPoint = new Vector3(target.position.x, smoothFollowPoint.y, target.position.z) - lookDir * finalLookDist;

        RaycastHit heightHit = new RaycastHit();
        Vector3 heightDir = Vector3.up;
        // The lift is heightOffset, or more when close: closeHeightOffset scaled by
        // closeHeightOffsetDist / finalLookDist, capped at its full value. For example, 2 *
        // clamp01(1 / 4) gives 0.5.
        float heightDist = Mathf.Max(heightOffset, closeHeightOffset * Mathf.Clamp01(closeHeightOffsetDist / finalLookDist));
        // A ceiling above the camera caps the lift at the hit distance minus colRadius.
        if (Physics.Raycast(posPoint + lookDir * 0.1f, heightDir, out heightHit, heightDist, colMask, QueryTriggerInteraction.Ignore))
        {
            heightDist = heightHit.distance - colRadius;
        }

        Vector3 offsetPoint = posPoint + heightDir * heightDist;

        if (!targetDead) position = offsetPoint;
    }

    private void Update()
    {
        // Mouse delta divided by unscaled frame time becomes a rate that does not depend on frame
        // rate or timeScale. FixedUpdate reads the latest value.
        lookInputMouse = (targetDead || !inputEnabled || transitioning) ? Vector2.zero : input.GetMoveInputMouse() / Time.unscaledDeltaTime;

        // The reset button only works with a live target, enabled input and no transition running.
        if (input.GetResetButtonDown() && target != null && !targetDead && inputEnabled && !transitioning)
        {
            ResetCam();
        }

        camRot = rotation;
    }

    private void ResetCam()
    {
        resetProgress = 0;
        resetAngle = Mathf.Atan2(target.forward.x, target.forward.z);
        // If the raw difference exceeds π, the start is shifted down one turn so the eased yaw
        // takes the short way. For example, flatLook 6.0 and resetAngle 0.2 give a start of 6.0 -
        // 2π ≈ -0.28.
        if (Mathf.Abs(flatLook - resetAngle) > Mathf.PI)
        {
            flatLookResetStart = flatLook - Mathf.PI * 2;
        }
        else
        {
            flatLookResetStart = flatLook;
        }
        upLookResetStart = upLook;
        lookDistResetStart = lookDist;
    }

    /// <summary>
    /// Snaps yaw, pitch and distance to the respawn defaults and cancels any eased reset, leaving
    /// the follow point to InstantReset.
    /// </summary>
    public void ResetRotation()
    {
        if (targetControl != null)
        {
            Vector3 respawnForward = targetControl.respawnRotation * Vector3.forward;
            flatLook = Mathf.Atan2(respawnForward.x, respawnForward.z);
            upLook = upLookStart;
            lookDist = startLookDist;
            resetProgress = -1;
        }
    }

    public void InstantReset()
    {
        InstantReset(false);
    }
    public void InstantReset(bool useTargetForward)
    {
        if (target != null)
        {
            StartCoroutine(InstantResetDelay(useTargetForward));
        }
    }

    private IEnumerator InstantResetDelay(bool useTargetForward)
    {
        // Resumes after the next physics step, so the target's state is read as it stands at that
        // point.
        yield return new WaitForFixedUpdate();
        // The facing comes from the target's own rotation when it has no CharacterSimple.
        // Otherwise it comes from the rigidbody rotation when useTargetForward is true, or from
        // the respawn rotation if not.
        Vector3 forward = (targetControl == null ? target.rotation : useTargetForward ? targetControl.rb.rotation : targetControl.respawnRotation) * Vector3.forward;
        flatLook = Mathf.Atan2(forward.x, forward.z);
        upLook = upLookStart;
        smoothFollowPoint = target.position;
        lookDist = startLookDist;
        finalLookDist = lookDist;
        resetProgress = -1;
    }

    public void SetInputEnabled(bool enabled)
    {
        inputEnabledPrimary = enabled;
        inputEnabled = inputEnabledPrimary && inputEnabledSecondary;
    }

    public void SetInputEnabledSecondary(bool enabled)
    {
        inputEnabledSecondary = enabled;
        inputEnabled = inputEnabledPrimary && inputEnabledSecondary;
    }

    /// <summary>
    /// Decides whether geometry blocks the line from the target to the camera and stores the
    /// blocking point in colPoint. A forward sphere cast counts as a block only if a reverse sphere
    /// cast from the camera back to the target hits nothing. When both hit, a ray cast accepts only
    /// the nearest non-convex MeshCollider hit whose collider differs from the reverse hit's.
    /// </summary>
    void CollisionCheck()
    {
        colHitSphere = new RaycastHit();
        RaycastHit posPointCol = new RaycastHit();
        colliding = false;

        Vector3 toPosPoint = (posPoint - target.position).normalized;
        Vector3 checkPoint = Vector3.zero;
        Vector3 checkNormal = Vector3.zero;

        for (int i = 0; i < castHits.Length; i++)
        {
            castHits[i] = emptyCast;
        }
        for (int i = 0; i < castHitsReverse.Length; i++)
        {
            castHitsReverse[i] = emptyCast;
        }
        for (int i = 0; i < overlappingCols.Length; i++)
        {
            overlappingCols[i] = null;
        }

        bool posPointInside = false;
        if (Physics.SphereCast(target.position, colRadius, toPosPoint, out colHitSphere, lookDist, colMask, QueryTriggerInteraction.Ignore))
        {
            // True when the reverse cast from the camera position toward the target hits anything.
            posPointInside = Physics.SphereCast(posPoint, colRadius, -toPosPoint, out posPointCol, Vector3.Distance(posPoint, target.position), colMask, QueryTriggerInteraction.Ignore);

            Debug.DrawRay(target.position, toPosPoint * lookDist, Color.black);
            Debug.DrawRay(target.position + toPosPoint * colHitSphere.distance, -toPosPoint * colHitSphere.distance, Color.red);
            Debug.DrawLine(posPoint, posPointCol.point, Color.green);

            if (!posPointInside)
            {
                checkPoint = colHitSphere.point;
                colNormal = colHitSphere.normal;
                colliding = true;
            }
        }
        // Reached only when both sphere casts hit, since posPointInside is set only inside the
        // block above.
        if(!colliding && posPointInside)
        {
            if(Physics.RaycastNonAlloc(target.position, toPosPoint, castHits, lookDist, colMask, QueryTriggerInteraction.Ignore) > 0)
            {
                // Hits are scanned for the smallest distance because RaycastNonAlloc does not sort
                // them. Unused slots were reset to emptyCast, whose null collider skips them.
                float minDist = Mathf.Infinity;
                for (int i = 0; i < castHits.Length; i++)
                {
                    if(castHits[i].collider != null && castHits[i].distance < minDist)
                    {
                        if(castHits[i].collider is MeshCollider && castHits[i].collider != posPointCol.collider)
                        {
                            MeshCollider meshCol = (MeshCollider)castHits[i].collider;
                            if(!meshCol.convex)
                            { 
                                minDist = castHits[i].distance;
                                checkPoint = castHits[i].point;
                                colNormal = castHits[i].normal;
                                colliding = true;
                            }
                        }
                    }
                }
            }
        }

        if (colliding)
        {
            colPoint = checkPoint;
            Debug.DrawLine(posPoint, colPoint, Color.yellow);
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 0, 1, 0.5f);
        Gizmos.DrawWireSphere(posPoint, colRadius);
    }

    public void SetFOV(float val)
    {
        camera.fieldOfView = val;
    }

    /// <summary>
    /// A new default distance snaps the current, reset and smoothed distances to it at once.
    /// </summary>
    public void SetDefaultDistance(float val)
    {
        lookDist = val;
        startLookDist = val;
        finalLookDist = val;
    }

    private void OnDestroy()
    {
        CameraManager.UpdateCameraFOV.RemoveAllListeners();
        CameraManager.UpdateCameraDistance.RemoveAllListeners();
    }
}
