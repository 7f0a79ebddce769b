/*
 * Muffles and quiets the waterfall sound according to camera position by writing two exposed
 * AudioMixer parameters each frame.
 */
using UnityEngine;
using UnityEngine.Audio;

public class WaterfallAudioControl : MonoBehaviour
{
    public AudioMixer masterMixer;
    public Transform mainCam;

    public float minCutoff = 22000;
    public float minVolume = -10;
    public float cutoffDist = 50;
    public float muffleCenter = 0;
    public float cutoffBuffer = 0;

    // Update is called once per frame
    void Update()
    {
        if (masterMixer == null || mainCam == null) return;

        // lerp is the sideways distance from muffleCenter, plus how far the camera is below y 0 or
        // behind z 0, minus cutoffBuffer, all over cutoffDist. At 0 the parameters sit at
        // minCutoff and minVolume; at 1 they sit at 22000 and 0.
        float lerp = Mathf.Clamp01((Mathf.Abs(mainCam.position.x - muffleCenter) + Mathf.Max(0, -mainCam.position.z) + Mathf.Max(0, -mainCam.position.y) - cutoffBuffer) / cutoffDist);
        masterMixer.SetFloat("WaterfallCutoff", Mathf.Lerp(minCutoff, 22000, lerp));
        masterMixer.SetFloat("WaterfallVolume", Mathf.Lerp(minVolume, 0, lerp));
    }
}
