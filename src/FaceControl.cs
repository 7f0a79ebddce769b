/*
 * Drives a face's blend shapes every frame from inspector values for the eyes, brows and mouth.
 * ExecuteInEditMode lets Update run in the editor too, so changes can be previewed without
 * playing. In play mode, Start destroys the three handle objects and Update adds an automatic
 * blink. SideLook lets other code shift the eyes sideways through an offset added to eyePos.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FaceControl : MonoBehaviour {
    /// <summary>
    /// Fetched lazily at the top of Update, so it is set before any weight is written in edit and
    /// play mode alike.
    /// </summary>
    SkinnedMeshRenderer rend;
    [Header("Eyes")]
    public Vector3 eyeHandleOffset;
    public Transform eyeControl;
    public Vector2 eyePos;
    private Vector2 eyePosAdd = new Vector2();
    [Range(0f,1f)]
    public float eyeCloseAmount = 0f;
    [Range(-1f,1f)]
    public float eyeEmotion = 0f;
    /// <summary>
    /// The int fields are blend shape indices on the renderer's mesh, passed straight to
    /// SetBlendShapeWeight.
    /// </summary>
    public int eyeUp;
    public int eyeDown;
    public int eyeRight;
    public int eyeLeft;
    public float eyeBaseScale;
    [Range(-1f,1f)]
    public float eyeSize;
    [Range(-1f,1f)]
    public float eyelidSize;
    public int eyeOpen;
    public int eyeClose;
    public int eyeBig;
    public int eyeSmall;
    public int eyelidClose;
    public int eyeHappy;
    public int eyeSad;

    [Header("Brow")]
    public Vector3 browHandleOffset;
    public Transform browControl;
    public Vector2 browPos;
    public float browBaseScale;
    public int browRaiseR;
    public int browRaiseL;
    public int browLowerR;
    public int browLowerL;
    [Range(0f,1f)]
    public float browHappyAmount;
    [Range(0f,1f)]
    public float browSadAmount;
    [Range(0f,1f)]
    public float browAngryAmount;
    public int browHappy;
    public int browSad;
    public int browAngry;

    [Header("Mouth")]
    public Vector3 mouthHandleOffset;
    public Transform mouthControl;
    public Vector2 mouthPos;
    [Range(0f,2f)]
    public float mouthScale = 1f;
    [Range(-1f,1f)]
    public float mouthSlant = 0f;
    [Range(0f,1f)]
    public float mouthOpenAmount = 0f;
    [Range(-1f,1f)]
    public float mouthEmotion = 0f;
    public int mouthUp;
    public int mouthDown;
    public int mouthRight;
    public int mouthLeft;
    public float mouthBaseScale;
    public int mouthWide;
    public int mouthPurse;
    public int mouthSlantR;
    public int mouthSlantL;
    public int mouthOpen;
    public int mouthHappy;
    public int mouthSad;

    /// <summary>
    /// -1 means waiting between blinks; during a blink it runs from 0 to PI. blinkOffTime counts
    /// the wait against chosenBlinkInterval, which is drawn from 0.1 to blinkIntervalMax.
    /// </summary>
    private float blinkProgress = -1f;
    public float blinkSpeed = 1f;
    public float blinkIntervalMax = 1f;
    private float chosenBlinkInterval = 0f;
    private float blinkOffTime = 0f;

    void Start () {
        if(Application.isPlaying)
        {
            Destroy(eyeControl.gameObject);
            Destroy(mouthControl.gameObject);
            Destroy(browControl.gameObject);
        }
        blinkProgress = -1f;
        chosenBlinkInterval = Random.Range(0.1f, blinkIntervalMax);
    }

    void Update () {
        if(rend == null) rend = GetComponent<SkinnedMeshRenderer>();
        if(Application.isPlaying)
        {
            if(blinkProgress >= 0f)
            {
                blinkOffTime = 0f;
                // blinkSpeed is in radians per second: at 2, a blink takes PI/2, about 1.57 s, and
                // the lid is fully shut halfway through.
                blinkProgress = Mathf.Clamp(blinkProgress + blinkSpeed * Time.deltaTime,0f,Mathf.PI);
                if(blinkProgress >= Mathf.PI)
                {
                    blinkProgress = -1f;
                    chosenBlinkInterval = Random.Range(0.1f, blinkIntervalMax);
                }
            }
            else
            {
                blinkOffTime += Time.deltaTime;
                if(blinkOffTime >= chosenBlinkInterval)
                {
                    blinkProgress = 0f;
                }
            }
        }
        else
        {
            // Held at 0 in the editor, where sin(0) adds nothing to the eyelid, so no blink shows.
            blinkProgress = 0f;
        }

        Vector2 ePos = eyePos + eyePosAdd;
        // Each signed input is split between two opposing shapes, each clamped to 0..1 and scaled
        // to 0..100: ePos.x = -0.4 gives eyeRight 0 and eyeLeft 40.
        rend.SetBlendShapeWeight(eyeUp, Mathf.Clamp01(ePos.y) * 100f);
        rend.SetBlendShapeWeight(eyeDown, Mathf.Clamp01(-ePos.y) * 100f);
        rend.SetBlendShapeWeight(eyeRight, Mathf.Clamp01(ePos.x) * 100f);
        rend.SetBlendShapeWeight(eyeLeft, Mathf.Clamp01(-ePos.x) * 100f);
        rend.SetBlendShapeWeight(eyeBig, Mathf.Clamp01(eyeSize) * 100f);
        rend.SetBlendShapeWeight(eyeSmall, Mathf.Clamp01(-eyeSize) * 100f);
        rend.SetBlendShapeWeight(eyeOpen, Mathf.Clamp01(eyelidSize) * 100f);
        rend.SetBlendShapeWeight(eyeClose, Mathf.Clamp01(-eyelidSize) * 100f);
        // Max keeps the idle value of -1 from adding a negative sine to the lid.
        rend.SetBlendShapeWeight(eyelidClose, Mathf.Clamp01(eyeCloseAmount + Mathf.Sin(Mathf.Max(0f,blinkProgress))) * 100f);
        // Closing the eyes reduces the emotion shapes: eyeEmotion 0.8 with eyeCloseAmount 0.5
        // gives eyeHappy 30.
        rend.SetBlendShapeWeight(eyeHappy, Mathf.Clamp01(eyeEmotion - eyeCloseAmount) * 100f);
        rend.SetBlendShapeWeight(eyeSad, Mathf.Clamp01(-eyeEmotion - eyeCloseAmount) * 100f);

        // x tilts the brows: browPos (0.5, 0.2) gives raiseR 70, lowerL 30 and 0 for the other
        // two.
        rend.SetBlendShapeWeight(browRaiseR, Mathf.Clamp01(browPos.y + browPos.x) * 100f);
        rend.SetBlendShapeWeight(browRaiseL, Mathf.Clamp01(browPos.y - browPos.x) * 100f);
        rend.SetBlendShapeWeight(browLowerR, Mathf.Clamp01(-browPos.y - browPos.x) * 100f);
        rend.SetBlendShapeWeight(browLowerL, Mathf.Clamp01(-browPos.y + browPos.x) * 100f);
        rend.SetBlendShapeWeight(browHappy, Mathf.Clamp01(browHappyAmount) * 100f);
        rend.SetBlendShapeWeight(browSad, Mathf.Clamp01(browSadAmount) * 100f);
        rend.SetBlendShapeWeight(browAngry, Mathf.Clamp01(browAngryAmount) * 100f);

        rend.SetBlendShapeWeight(mouthUp, Mathf.Clamp01(mouthPos.y) * 100f);
        rend.SetBlendShapeWeight(mouthDown, Mathf.Clamp01(-mouthPos.y) * 100f);
        rend.SetBlendShapeWeight(mouthRight, Mathf.Clamp01(mouthPos.x) * 100f);
        rend.SetBlendShapeWeight(mouthLeft, Mathf.Clamp01(-mouthPos.x) * 100f);
        // mouthScale 1 is neutral; 1.5 gives mouthWide 50, and 0.5 gives mouthPurse 50.
        rend.SetBlendShapeWeight(mouthWide, Mathf.Clamp01(mouthScale - 1f) * 100f);
        rend.SetBlendShapeWeight(mouthPurse, Mathf.Clamp01(1f - mouthScale) * 100f);
        rend.SetBlendShapeWeight(mouthSlantR, Mathf.Clamp01(mouthSlant) * 100f);
        rend.SetBlendShapeWeight(mouthSlantL, Mathf.Clamp01(-mouthSlant) * 100f);
        rend.SetBlendShapeWeight(mouthOpen, Mathf.Clamp01(mouthOpenAmount) * 100f);
        rend.SetBlendShapeWeight(mouthHappy, Mathf.Clamp01(mouthEmotion) * 100f);
        rend.SetBlendShapeWeight(mouthSad, Mathf.Clamp01(-mouthEmotion) * 100f);
	}

    public void SideLook(float look){
        // Replaces the offset each call instead of adding to it; y stays 0, so a side look moves
        // the eyes sideways only.
        eyePosAdd.Set(2f * look, 0f);
    }

}
