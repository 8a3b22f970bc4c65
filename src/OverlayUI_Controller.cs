/*
 * Drives the AR overlay UI as a state machine. SetMenuState stores a MenuStates value and, per
 * state, fades the AR marker materials, shows exactly the listed panel Animators through SetShown
 * and updates intro audio, the share flag and hotspots; buttons, the lore card controller and
 * capture code move the UI by calling it. InitUI picks the first state from a PlayerPrefs flag,
 * and delayed coroutines act only if the state has not changed meanwhile. preRecordState remembers
 * where sharing returns to, and MatchCurrentMapState mirrors the AR placement stage onto captions
 * and the lock toggle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Input = GoogleARCore.InstantPreviewInput;

public class OverlayUI_Controller : MonoBehaviour
{
    /// <summary>
    /// Each value selects one branch in SetMenuState; sharing and sharingCancel set the camera
    /// menu's isShare flag, and most other branches clear it.
    /// </summary>
    public enum MenuStates
    {
        none,
        intro,
        placement,
        loreCard,
        loreCardImage,
        loreCardVideo,
        loreCardVideoImage,
        sharing,
        sharingCancel,
        splash
    }
    /// <summary>
    /// Singleton used by the other controllers; Awake destroys any later copy.
    /// </summary>
    public static OverlayUI_Controller instance;
    [Header("External")]
    public ARStateController aRStateController;

    public CaptureController captureController;
    public CanvasGroup overlayUIGroup;

    /// <summary>
    /// Shared material assets, so a _Fade change affects every renderer using them.
    /// </summary>
    public Material[] markerMaterials;
    public ARController arController;
    [SerializeField] Animator noConnectionDialogAnim;

    [SerializeField] ARTrackingState arTrackingState;
    
    [Header("Animators")]
    #region PRIVATE
    //Animators
    [SerializeField] Animator PlacementAnim;
    [SerializeField] Animator closeAnim;
    [SerializeField] Animator lorePointAnim;
    [SerializeField] Animator volumeAnim;
    [SerializeField] Animator cameraAnim;
    [SerializeField] Animator cameraAnimMenuAnim;
    [SerializeField] Animator loreCardImageAnim;
    [SerializeField] Animator loreCardVideoAnim;
    [SerializeField] Animator reticleAnim;
    [SerializeField] Animator shareAnim;
    [SerializeField] Animator splashAnim;
    [SerializeField] Animator introRecord;
    [SerializeField] Animator introNoRecord;
    [SerializeField] Animator playAnim;
    [SerializeField] Animator cancelDialogAnim;
    [SerializeField] Animator imageCardAnim;
    [SerializeField] Animator videoCardAnim;
    
    [Header("Interactive")]
    [SerializeField] Button closeButton;
    [SerializeField] public Toggle lockToggle;
    [SerializeField] private Audio_MuteToggle muteToggle;
    
    [Header("Other")]
    public AudioClip introClip;
    
    [SerializeField] Animator motherfuckingDragon;
    [SerializeField] AudioClip dragonSFX;
    [HideInInspector] public bool showDragon = false;
    #endregion

    [SerializeField] LayerMask normalMask;
    [SerializeField] LayerMask videoPlayingMask;

    [SerializeField] GameObject CloseWarning;

    const string CAMERA_PERMISSION = "android.permission.CAMERA";
    

    /// <summary>
    /// State restored when a share finishes or is cancelled; set by SetPreRecordState, placement by
    /// default.
    /// </summary>
    MenuStates preRecordState = MenuStates.placement;

    public MenuStates menuState = MenuStates.none;

    public bool InLorecardState()
    {
        if (menuState == MenuStates.loreCard || 
            menuState == MenuStates.loreCardImage ||
            menuState == MenuStates.loreCardVideo ||
            menuState == MenuStates.loreCardVideoImage)
        {
            return true;
        }
        return false;
    }

    public void ShowNoConnectionDialog(bool shown)
    {
        noConnectionDialogAnim.SetBool("Shown", shown);
    }

    void Awake()
    {
        // Runs before the singleton check, so a duplicate also hides the warning object before
        // destroying itself.
        CloseWarning.SetActive(false);

        if(instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;
        InitUI();
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    public void InitUI()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so a first launch takes this path:
        // splash now, intro after 3 seconds unless the state changes first.
        if (PlayerPrefs.GetInt("restarted") == 0)
        {
            PlayerPrefs.SetInt("restarted", 0);
            arController.locked = false;
            SetMenuState(MenuStates.splash);
            DelayedStateChange(3f, MenuStates.intro);
            introRecord.SetTrigger("SkipToOpen");
            Camera.main.cullingMask = normalMask;
            PlayerPrefs.SetInt("restarted", 0);
        }
        // A value of 1 skips splash and intro and goes straight to placement; it is reset to 0 so
        // the next launch starts at the splash again.
        if (PlayerPrefs.GetInt("restarted") == 1) //Returning
        {
            PlayerPrefs.SetInt("restarted", 0);
            arController.locked = false;
            SetMenuState(MenuStates.placement);
            splashAnim.SetTrigger("SkipOff");
            Camera.main.cullingMask = normalMask;
            ARStateController.Instance.SetCurrentMapState(ARStateController.ARMapState.Placement);
        }
    }

    public void IntroBtnPressed()
    {
        SetMenuState(MenuStates.placement);
    }

    /// <summary>
    /// In a lore card state close backs out one level (fullscreen image, then fullscreen video,
    /// then the card); in sharing it asks for cancel confirmation; in intro it acts as the intro
    /// button; other states ignore it.
    /// </summary>
    public void CloseButtonPressed()
    {
        //close button is tied to a bunch of states, could be better (probably)
        switch (menuState)
        {
            case MenuStates.loreCard:
            case MenuStates.loreCardImage:
            case MenuStates.loreCardVideo:
            case MenuStates.loreCardVideoImage:
                //check imagecardanim
                if (imageCardAnim.GetBool("Shown")) //close image fullscreen, get back to basic
                {
                    LoreCard_Controller.instance.SetImageState(false);
                    if (LoreCard_Controller.instance)
                    {
                        SetMenuState(LoreCard_Controller.instance.activeContent.type == LoreCardContent.LoreType.image ? MenuStates.loreCardImage : MenuStates.loreCardVideoImage);
                    }
                    else
                    {
                        SetMenuState(MenuStates.loreCardImage);
                    }
                }
                else if (videoCardAnim.GetBool("Shown")) //close video fullscreen, get back to basic
                {
                    LoreCard_Controller.instance.SetVideoState(false);
                    if (LoreCard_Controller.instance)
                    {
                        SetMenuState(LoreCard_Controller.instance.activeContent.type == LoreCardContent.LoreType.video ? MenuStates.loreCardVideo : MenuStates.loreCardVideoImage);
                    }
                    else
                    {
                        SetMenuState(MenuStates.loreCardVideo);
                    }
                    // Undoes VideoZoomBtnPressed's switch to videoPlayingMask and tells the mute
                    // toggle the video has ended.
                    Camera.main.cullingMask = normalMask; //reset culling mask
                    muteToggle.SetVideoState(false);
                }
                else //close card, back to the hotspots
                {
                    // No fullscreen media open: close the card, drop the overlay to none and bring
                    // the hotspots back.
                    LoreCard_Controller.instance.HideCard();
                    SetMenuState(MenuStates.none);
                    HotspotController.Instance.gameObject.SetActive(true);
                    HotspotController.Instance.EnableHotspots();

                    // The dragon Animator starts once, on the first card close after showDragon is
                    // set; its Active bool keeps it from replaying.
                    if(showDragon && !motherfuckingDragon.GetBool("Active"))
                    {                        
                        motherfuckingDragon.SetBool("Active",true);
                        if (UI_AudioController.instance)
                            UI_AudioController.instance.PlayStrait(dragonSFX);
                    }
                }
                break;
            // Both sharing states lead to the cancel dialog, which CancelShareButtonPressed
            // resolves.
            case MenuStates.sharing:
            case MenuStates.sharingCancel:
                SetMenuState(MenuStates.sharingCancel);
                break;
            case MenuStates.intro:
                IntroBtnPressed();
                break;
        }

    }

    bool CheckPermissions()
    {
        // Off Android the camera permission is treated as granted.
        if (Application.platform != RuntimePlatform.Android)
        {
            return true;
        }
        return GoogleARCore.AndroidPermissionsManager.IsPermissionGranted(CAMERA_PERMISSION);
    }

    public void SetMenuState(MenuStates newState)
    {
        // Stored before the switch, so work started by a branch sees the new state;
        // DelayedSetShown in the intro branch records intro as its start state.
        menuState = newState;

        switch (menuState)
        {   
            // Splash requests camera permission; the answer is checked when placement is entered.
            case MenuStates.splash:
                SetArMarkerState(false);
                SetShown(splashAnim);
				GoogleARCore.AndroidPermissionsManager.RequestPermission(CAMERA_PERMISSION);
                break;

            case MenuStates.intro:
                SetArMarkerState(false);
                // The intro panels show at once, then after 0.5 seconds play, volume and camera
                // join them, provided the state is still intro.
                SetShown(introRecord, introNoRecord);
                DelayedSetShown(0.5f, playAnim, volumeAnim, cameraAnim, introRecord, introNoRecord);
                cameraAnimMenuAnim.SetBool("isShare", false);

                if (UI_AudioController.instance)
                    UI_AudioController.instance.PlayStrait(introClip);
                break;
            // Follows closing a card or locking the map: placement, reticle and lore point panels
            // stay shown and the intro clip stops.
            case MenuStates.none:
                SetArMarkerState(false);
                SetShown(PlacementAnim, volumeAnim,cameraAnim, reticleAnim, lorePointAnim);
                cameraAnimMenuAnim.SetBool("isShare", false);
                if (UI_AudioController.instance)
                    UI_AudioController.instance.StopClip(introClip);
                break;
            case MenuStates.placement:
                // Without camera permission a warning appears and the app quits 10 seconds later;
                // the experience is started meanwhile either way.
                if (!CheckPermissions())
                {
                    CloseWarning.SetActive(true);
                    StartCoroutine(TimedClose());
                }

                arController.StartExperience();
                SetArMarkerState(true);
                SetShown(PlacementAnim, volumeAnim, cameraAnim);
                cameraAnimMenuAnim.SetBool("isShare", false);
                break;
            case MenuStates.loreCard:
                SetArMarkerState(false);
                SetShown(closeAnim, volumeAnim, cameraAnim);
                cameraAnimMenuAnim.SetBool("isShare", false);
                // Hotspots are hidden while a card is open and re-enabled by CloseButtonPressed.
                HotspotController.Instance.gameObject.SetActive(false);
                break;
            case MenuStates.loreCardImage:
                SetArMarkerState(false);
                SetShown(closeAnim, volumeAnim, cameraAnim, loreCardImageAnim);
                cameraAnimMenuAnim.SetBool("isShare", false);
                break;
            case MenuStates.loreCardVideo:
                SetArMarkerState(false);
                SetShown(closeAnim, volumeAnim, cameraAnim, loreCardVideoAnim);
                cameraAnimMenuAnim.SetBool("isShare", false);
                if (UI_AudioController.instance)
                    UI_AudioController.instance.StopClip(introClip);
                break;
            case MenuStates.loreCardVideoImage:
                SetArMarkerState(false);
                SetShown(closeAnim, volumeAnim, cameraAnim, loreCardVideoAnim, loreCardImageAnim);
                cameraAnimMenuAnim.SetBool("isShare", false);
                break;
            case MenuStates.sharing:
                SetArMarkerState(false);
                // Entering sharing asks arController to hold its tracked position.
                arController.HoldTrackingPos();
                SetShown(closeAnim, volumeAnim, cameraAnim, shareAnim);
                cameraAnimMenuAnim.SetBool("isShare", true);
                break;
            case MenuStates.sharingCancel:
                SetArMarkerState(false);
                SetShown(closeAnim, volumeAnim, cameraAnim, shareAnim, cancelDialogAnim);
                cameraAnimMenuAnim.SetBool("isShare", true);
                break;
        }
    }

    IEnumerator TimedClose()
    {
        // Keeps the permission warning on screen for 10 seconds before quitting.
        yield return new WaitForSeconds(10f);
        Application.Quit();
    }

    /// <summary>
    /// Sets Shown true on each listed Animator and false on every other entry of allAnimators, so
    /// each call fully defines the visible panels; SetShown(closeAnim, volumeAnim, cameraAnim)
    /// shows those three and hides the other 11. Animators outside the array, such as
    /// imageCardAnim, are left unchanged.
    /// </summary>
    void SetShown(params Animator[] toShow)
    {
        List<Animator> showList = new List<Animator>();
        foreach(Animator a in toShow)
        {
            showList.Add(a);
        }

        Animator[] allAnimators =
        {
            PlacementAnim,
            lorePointAnim,
            closeAnim,
            volumeAnim,
            cameraAnim,
            loreCardImageAnim,
            loreCardVideoAnim,
            cancelDialogAnim,
            reticleAnim,
            shareAnim,
            introRecord,
            introNoRecord,
            splashAnim,
            playAnim,
        };
        foreach(Animator anim in allAnimators)
        {
            anim.SetBool("Shown", showList.Contains(anim));
        }
    }

    void DelayedStateChange(float delay, MenuStates state)
    {
        StartCoroutine(DelayedStateChangeRoutine(delay, state));
    }

    IEnumerator DelayedStateChangeRoutine(float delay, MenuStates state)
    {
        // The state is sampled before waiting and the change is dropped if anything moved it
        // during the delay, so leaving splash early cancels the scheduled intro.
        MenuStates startState = menuState;
        yield return new WaitForSeconds(delay);
        if (startState == menuState)
        {
            SetMenuState(state);
        }
    }

    void DelayedSetShown(float delay, params Animator[] toShow)
    {
        StartCoroutine(DelayedSetShownRoutine(delay, toShow));
    }

    IEnumerator DelayedSetShownRoutine(float delay, Animator[] toShow)
    {
        // Same guard as the delayed state change: the reveal is skipped if the state moved on.
        MenuStates startState = menuState;
        yield return new WaitForSeconds(delay);
        if (startState == menuState)
        {
            SetShown(toShow);
        }
    }

    //fades out ar markers
    public void SetArMarkerState(bool state)
    {
        
            // 1 shows and 0 hides the markers through each material's _Fade property.
            foreach (Material mat in markerMaterials)
            {
                mat.SetFloat("_Fade", state ? 1 : 0);
            }
        
    }

    /// <summary>
    /// Tells ARStateController first, then locking moves the UI to none and unlocking back to
    /// placement.
    /// </summary>
    public void LockTogglePressed(bool locked)
    {
        if (locked)
        {
            aRStateController.LockButtonPressed();
            SetMenuState(MenuStates.none);
        }
        else
        {
            aRStateController.UnlockButtonPressed();
            SetMenuState(MenuStates.placement);
        }
    }

    public void MatchCurrentMapState(ARStateController.ARMapState state)
    {
        switch (state)
        {
            // Placement disables the lock toggle and Scale enables it; both keep arController
            // unlocked.
            case ARStateController.ARMapState.Placement:
                PlacementAnim.SetTrigger("Caption_Place");
                lockToggle.interactable = false;
                arController.locked = false;
                break;
            case ARStateController.ARMapState.Scale:
                PlacementAnim.SetTrigger("Caption_Resize");
                lockToggle.interactable = true;
                arController.locked = false;
                break;
            case ARStateController.ARMapState.Locked:
                PlacementAnim.SetTrigger("Caption_None");
                // Locking itself is deferred one second through BeginLock.
                StartCoroutine(BeginLock());
                break;
        }
    }

    public void ForceDragonActive()
    {
        motherfuckingDragon.SetTrigger("SkipToActive");
    }

    public void SetPreRecordState()
    {
        // Remembers the current state for ShareButtonPressed and CancelShareButtonPressed to
        // restore.
        preRecordState = menuState;
    }


    public void ShareButtonPressed()
    {
        captureController.Share();
        captureController.StopPreview();
        SetMenuState(preRecordState);
    }

    public void CancelShareButtonPressed(bool confirm)
    {
        // true confirms the cancel and restores the remembered state; false returns to the sharing
        // screen.
        if (confirm)
        {
            SetMenuState(preRecordState);
            captureController.StopPreview();
        }
        else
        {
            SetMenuState(MenuStates.sharing);
        }
    }

    public void ImageZoomBtnPressed()
    {
        if (LoreCard_Controller.instance)
        {
            LoreCard_Controller.instance.SetImageState(true);
            // Switching to loreCard hides the card's media panels while the fullscreen image is
            // open; CloseButtonPressed finds the open media by its Shown flag.
            SetMenuState(MenuStates.loreCard);
        }
    }

    public void VideoZoomBtnPressed()
    {
        if (LoreCard_Controller.instance)
        {
            LoreCard_Controller.instance.SetVideoState(true);
            SetMenuState(MenuStates.loreCard);
            muteToggle.SetVideoState(true);
            Camera.main.cullingMask = videoPlayingMask; //remove the skydome
        }
    }

    /// <summary>
    /// Waits one second and locks only if the map is still Locked then, so a change of state during
    /// the wait cancels it.
    /// </summary>
    public IEnumerator BeginLock()
    {
        yield return new WaitForSeconds(1f);
        if (aRStateController.currentState == ARStateController.ARMapState.Locked)
        {
            arController.locked = true;
            lockToggle.isOn = true;
        }
    }
}
