/*
 * Cycles a UI Image through sprites at a fixed frame duration in unscaled time, so it keeps
 * animating while Time.timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageAnimator : MonoBehaviour
{
    private Image rend;

    public Sprite[] sprites;

    public float frameDuration = 0.1f;
    private float frameTime = 0;
    private int spriteIndex = 0;

    private void Awake()
    {
        rend = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!rend.enabled) return;

        frameTime += Time.unscaledDeltaTime;
        if (frameTime >= frameDuration)
        {
            frameTime = 0;
            // The index wraps to 0 after the last sprite; the first sprite this loop shows is
            // sprites[1].
            spriteIndex = (spriteIndex + 1) % sprites.Length;
            rend.sprite = sprites[spriteIndex];
        }
    }
}
