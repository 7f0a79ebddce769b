/*
 * Saves one numbered screenshot per frame once startTime has passed, until maxCaptures images
 * exist, using path and imageName.
 */
using UnityEngine;

public class ScreenshotAnimationCapture : MonoBehaviour
{
    public string path = "Assets/Textures";
    public string imageName = "Image";

    public int maxCaptures = 1;
    private int captureCount = 0;
    public float startTime = 0;

    private void Update()
    {
        if (captureCount < maxCaptures && Time.timeSinceLevelLoad > startTime)
        {
            Capture();
        }
    }

    public void Capture()
    {
        // Files are named imageName_0.png, imageName_1.png and so on.
        ScreenCapture.CaptureScreenshot(path + "\\" + imageName + "_" + captureCount + ".png");
        captureCount++;
    }
}
