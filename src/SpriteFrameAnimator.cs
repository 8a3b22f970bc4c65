/*
 * Shows sprites[(int)currentImage] on Image when the whole part of currentImage changes, in edit
 * mode always and in play mode only with runWhilePlaying.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
public class SpriteFrameAnimator : MonoBehaviour
{
    public float currentImage = 0;
    public bool runWhilePlaying = false;

    public Image Image;
    public Sprite[] sprites;
    private int lastImage = 0;

    void Update()
    {
        if ((int)currentImage != lastImage)
        {
            if (!Application.isPlaying || runWhilePlaying)
            {
                lastImage = (int)currentImage;
                // An out-of-range index leaves the sprite as it was; 2.7 shows sprites[2].
                if (currentImage >= 0 && currentImage < sprites.Length)
                {
                    Image.sprite = sprites[(int)currentImage];
                }
            }
        }
    }
}
