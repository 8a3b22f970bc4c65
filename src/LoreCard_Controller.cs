/*
 * Shows and hides lore card panels for a LoreCardContent asset and keeps the overlay menu state in
 * step. ShowCard sets the base card, starts audio, picks an OverlayUI_Controller state by card
 * type and stores the content as activeContent. SetImageState, SetVideoState and ExplorationBTN
 * then act on that stored content, and HideCard closes every card panel. Visibility goes through
 * each Animator's Shown bool.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using GoogleARCore;

public class LoreCard_Controller : MonoBehaviour
{
    public static LoreCard_Controller instance;

    [SerializeField] HotspotController hotspotController;

    [SerializeField] Sprite nullSprite;

    [HideInInspector] public LoreCardContent activeContent;
    
    [Header("Animators")]
    [SerializeField] Animator baseCardAnim;
    [SerializeField] Animator imageCardAnim;
    [SerializeField] Animator videoCardAnim;
    [SerializeField] Animator explorationCardAnim;
    
    [Header("Base Card")]
    [SerializeField] Image BaseFullscreen;
    [SerializeField] AudioClip openSFX;

    [Header("Video Card")]
    [SerializeField] VideoPlayer videoPlayer;
    
    [Header("Image Card")]
    [SerializeField] Image imageFullScreen;

    [Header("Exploration Card")]
    [SerializeField] Image explorationActiveImage;
    [SerializeField] AudioClip explorationActivationSFX;

    [SerializeField] ARCoreSession ar;

    AudioSource videoSource;

    /// <summary>
    /// Keeps one instance: a later copy destroys its own GameObject at once, and the first copy
    /// starts with every card hidden.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;

        HideCard();
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void ShowCard(LoreCardContent content)
    {
        // A none card is ignored entirely, so activeContent keeps its previous value.
        if(content.type != LoreCardContent.LoreType.none)
        {
            BaseFullscreen.sprite = content.baseCard;
            baseCardAnim.SetBool("Shown", true);
            if (UI_AudioController.instance)
            {
                    UI_AudioController.instance.PlayStrait(openSFX);
                // The intro clip is stopped only when the card brings its own voice-over or video,
                // so a silent card leaves it playing.
                if(content.voiceOverClip != null || content.videoClip != null)
                {
                    if(OverlayUI_Controller.instance)
                    {
                        UI_AudioController.instance.StopClip(OverlayUI_Controller.instance.introClip);
                    }
                    if(content.voiceOverClip != null)
                        UI_AudioController.instance.PlayStrait(content.voiceOverClip);
                }
                    
            }

            // Basic and exploration cards use the loreCard state; the image and video types select
            // states that also show loreCardImageAnim, loreCardVideoAnim or both.
            switch (content.type)
            {
                case LoreCardContent.LoreType.basic:
                    OverlayUI_Controller.instance.SetMenuState(OverlayUI_Controller.MenuStates.loreCard);
                    break;
                case LoreCardContent.LoreType.video:
                    videoPlayer.Stop();
                    videoPlayer.clip = content.videoClip;
                    OverlayUI_Controller.instance.SetMenuState(OverlayUI_Controller.MenuStates.loreCardVideo);
                    break;
                case LoreCardContent.LoreType.image:
                    // A missing full image falls back to nullSprite, so the previous card's sprite
                    // is not left on screen.
                    imageFullScreen.sprite = content.imageFull != null ? content.imageFull : nullSprite;
                    OverlayUI_Controller.instance.SetMenuState(OverlayUI_Controller.MenuStates.loreCardImage);
                    break;
                case LoreCardContent.LoreType.videoAndImage:
                    videoPlayer.Stop();
                    videoPlayer.clip = content.videoClip;
                    imageFullScreen.sprite = content.imageFull != null ? content.imageFull : nullSprite;
                    OverlayUI_Controller.instance.SetMenuState(OverlayUI_Controller.MenuStates.loreCardVideoImage);
                    break;
                case LoreCardContent.LoreType.exploration:
                    // A found card shows its active art on the base card, falling back to
                    // baseCard; an unfound one opens the exploration card straight in its inactive
                    // substate, waiting for ExplorationBTN.
                    if (content.found)
                    {
                        BaseFullscreen.sprite = content.explorationActive != null ? content.explorationActive : content.baseCard;
                    }
                    else
                    {
                        explorationCardAnim.SetBool("Shown", true);
                        explorationCardAnim.SetTrigger("SkipToSubStateInactive");
                        explorationActiveImage.sprite = content.explorationActive != null ? content.explorationActive : nullSprite;
                    }
                    OverlayUI_Controller.instance.SetMenuState(OverlayUI_Controller.MenuStates.loreCard);
                    break;
            }
            // Stored after the switch; HideCard reads it to stop this card's voice-over.
            activeContent = content;
        }
    }

    /// <summary>
    /// Also runs from Awake, when activeContent is still null, so the voice-over step is skipped
    /// there.
    /// </summary>
    public void HideCard()
    {
        videoPlayer.Stop();

        if (activeContent != null && activeContent.voiceOverClip != null)
        {
            if (UI_AudioController.instance)
                UI_AudioController.instance.StopClip(activeContent.voiceOverClip);
        }
        baseCardAnim.SetBool("Shown", false);
        videoCardAnim.SetBool("Shown", false);
        imageCardAnim.SetBool("Shown", false);
        explorationCardAnim.SetBool("Shown", false);
    }

    /// <summary>
    /// Shows or hides the fullscreen image; the menu state maps true to loreCard and false to
    /// loreCardImage.
    /// </summary>
    public void SetImageState(bool _state)
    {
        imageCardAnim.SetBool("Shown", _state);
        if (OverlayUI_Controller.instance)
        {
            OverlayUI_Controller.instance.SetMenuState(_state ? OverlayUI_Controller.MenuStates.loreCard : OverlayUI_Controller.MenuStates.loreCardImage);
        }
    }

    /// <summary>
    /// Opening borrows an AudioSource from UI_AudioController, routes video audio track 0 into it
    /// and plays; closing stops playback and hands the source back.
    /// </summary>
    public void SetVideoState(bool _state)
    {
        videoCardAnim.SetBool("Shown", _state);
        if (OverlayUI_Controller.instance)
        {
            OverlayUI_Controller.instance.SetMenuState(_state ? OverlayUI_Controller.MenuStates.loreCard : OverlayUI_Controller.MenuStates.loreCardVideo);
        }
        
        if(_state)
        {

            if (UI_AudioController.instance)
            {
                UI_AudioController.instance.StopClip(explorationActivationSFX); // end the activation SFX
                UI_AudioController.instance.StopClip(activeContent.voiceOverClip); // stop the voice over
            }
            videoPlayer.Stop();
            videoSource = UI_AudioController.instance.GetSource();
            videoSource.enabled = true;
            videoPlayer.SetTargetAudioSource(0, videoSource);
            videoPlayer.Play();
        }
        else
        {
            videoPlayer.Stop();
            // videoSource stays null until the video has been opened once, so closing first skips
            // the return.
            if(videoSource != null)
            {
                videoSource.Stop();
                UI_AudioController.instance.ReturnSource(videoSource);
            }
        }
    }

    /// <summary>
    /// Acts once per asset: found is written to the ScriptableObject, so later presses and later
    /// ShowCard calls treat the card as found.
    /// </summary>
    public void ExplorationBTN()
    {
        if(!activeContent.found)
        {
            activeContent.found = true;
            explorationCardAnim.SetBool("SubStateActive", true);
            hotspotController.explorationFoundCheck();
            if (UI_AudioController.instance)
            {
                UI_AudioController.instance.PlayStrait(explorationActivationSFX);
            }
        }
    }
}
