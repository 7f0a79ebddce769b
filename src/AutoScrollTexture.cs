/*
 * Scrolls named texture offsets and vector properties on the renderer's shared material each
 * frame, in proportion to time since the level loaded; because the material is shared, every
 * renderer using it scrolls too.
 */
using UnityEngine;

public class AutoScrollTexture : MonoBehaviour
{
    private Material mat;

    public ScrollingTexture[] textures;
    public ScrollingVector[] vectors;

    private void Awake()
    {
        mat = GetComponent<MeshRenderer>().sharedMaterial;
    }

    // Update is called once per frame
    void Update()
    {
        if (mat != null)
        {
            foreach (ScrollingTexture x in textures)
            {
                // The offset is rate times elapsed time rather than an accumulated sum, so a rate
                // of (0.1, 0) after 5 s gives (0.5, 0).
                mat.SetTextureOffset(x.name, x.rate * Time.timeSinceLevelLoad);
            }
            foreach (ScrollingVector x in vectors)
            {
                mat.SetVector(x.name, x.rate * Time.timeSinceLevelLoad);
            }
        }
    }
}
