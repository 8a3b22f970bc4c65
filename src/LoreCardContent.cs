/*
 * Data asset for one lore card; type selects which extra media LoreCard_Controller shows, and
 * found marks an activated exploration card.
 */
using UnityEngine;
using UnityEngine.Video;

[CreateAssetMenu(fileName = "Lore Card Content", menuName = "Custom/Lore Card Content", order = 1)]
public class LoreCardContent : ScriptableObject
{
    public enum LoreType
    {
        none,
        basic,
        video,
        image,
        videoAndImage,
        exploration
    }

    public LoreType type = LoreType.none;

    public Sprite baseCard;

    public AudioClip voiceOverClip;

    public Sprite imageFull;

    public VideoClip videoClip;

    public Sprite explorationActive;
    /// <summary>
    /// Written at runtime by LoreCard_Controller.ExplorationBTN.
    /// </summary>
    public bool found;
}
