/*
 * Cycles a SpriteRenderer through sprites at a fixed frame duration in scaled time, pausing while
 * the renderer is disabled.
 */
using UnityEngine;

public class SpriteAnimator : MonoBehaviour
{
    private SpriteRenderer rend;

    public Sprite[] sprites;

    public float frameDuration = 0.1f;
    private float frameTime = 0;
    private int spriteIndex = 0;

    private void Awake()
    {
        rend = GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!rend.enabled) return;

        frameTime += Time.deltaTime;
        if(frameTime >= frameDuration)
        {
            // Resetting to 0 drops any overshoot, so frames last slightly longer than
            // frameDuration at low frame rates.
            frameTime = 0;
            spriteIndex = (spriteIndex + 1) % sprites.Length;
            rend.sprite = sprites[spriteIndex];
        }
    }
}
