/*
 * Builds scene 0, the AR app, in code. Silent clips and blank sprites fill the clip and sprite
 * slots. BuildArApp then creates the AR session and camera, the map held below the table with
 * seven hotspots, the overlay canvas with its panels, and the controllers, in that order. Each
 * controller is wired to objects made earlier, and several objects reach more than one controller:
 * the session goes to capture and lore, and the image and video card animators go to both the lore
 * card and the overlay. Card makes the content asset each hotspot shows.
 */
using System.Collections.Generic;
using DigitalRubyShared;
using GoogleARCore;
using GoogleARCore.HelloAR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>Scene 0: the AR app.</summary>
public static partial class Scenes
{
    /// <summary>
    /// Layer index of the skydome. videoPlayingMask below clears only this bit: with 8, ~(1
    /// &lt;&lt; 8) is ~256, every layer except layer 8.
    /// </summary>
    public const int SkydomeLayer = 8;

    /// <summary>
    /// Creates the scene in dependency order. Each object is made before the Set calls or field
    /// assignments that hand it to a component, so the order of blocks matters if they are moved.
    /// </summary>
    static void BuildArApp()
    {
        // Placeholder data
        var click = SilentClip("Click", 0.2f);
        var introClip = SilentClip("IntroVoice", 4f);
        var openSfx = SilentClip("CardOpen", 0.5f);
        var activationSfx = SilentClip("ExplorationActivation", 1f);
        var dragonSfx = SilentClip("DragonRoar", 2f);
        var nullSprite = BlankSprite("NullSprite");
        // Plane marker first, reticle second; the overlay controller receives the array in this
        // order as markerMaterials.
        var markerMaterials = new[] { new Material(Shader.Find("AR/PlaneMarker")) { name = "PlaneMarker" }, new Material(Shader.Find("AR/Reticle")) { name = "ReticleMarker" } };

        // The AR session and the phone's camera, above a table at y = 0
        var arRoot = Obj("AR Root");
        // The same ARCoreSession is later handed to the capture and lore card controllers as "ar",
        // and its root object goes to the placement control as "arRoot".
        var ar = arRoot.AddComponent<ARCoreSession>();
        var camera = Obj("Main Camera", arRoot.transform);
        camera.tag = "MainCamera";
        var cam = camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        // Placed 0.45 up and 0.45 back and pitched 45° down, so the forward axis, direction (0,
        // -1, 1) normalised, meets the table origin (0, 0, 0).
        camera.transform.position = new Vector3(0, 0.45f, -0.45f);
        camera.transform.rotation = Quaternion.Euler(45, 0, 0);
        Add<FingersScript>("Fingers");
        Add<EventSystem>("EventSystem");

        // The plane visual, a prefab kept under an inactive holder
        var prefabs = Obj("Prefabs", null, false);
        // The visual is inactive in the hierarchy because its holder is, and it reaches
        // ARController only as TrackedPlanePrefab.
        var planePrefab = Obj("TrackedPlaneVisual", prefabs.transform);
        planePrefab.AddComponent<TrackedPlaneVisualizer>();
        planePrefab.AddComponent<MeshRenderer>();

        // The map, below the table until it is placed, with its hotspots and labels
        var map = Obj("Map");
        // ARController receives this object as MapPrefabToPlace and its Animator as mapAnimator.
        // The placement control gets the same Animator.
        map.transform.position = new Vector3(0, -10, 0);
        var mapAnimator = map.AddComponent<Animator>();
        // One card per content kind. The flags are voice over, video and image; for example
        // "Video" gets a voice-over and a video clip but no full image.
        var cards = new Dictionary<string, LoreCardContent>
        {
            { "Basic", Card(LoreCardContent.LoreType.basic, false, false, false) },
            { "Video", Card(LoreCardContent.LoreType.video, true, true, false) },
            { "Image", Card(LoreCardContent.LoreType.image, false, false, true) },
            { "VideoImage", Card(LoreCardContent.LoreType.videoAndImage, false, true, true) },
            { "Explore1", Card(LoreCardContent.LoreType.exploration, true, false, false) },
            { "Explore2", Card(LoreCardContent.LoreType.exploration, false, false, false) },
            { "None", Card(LoreCardContent.LoreType.none, false, false, false) },
        };
        // Seven positions 3 cm above the map: centre, four corners at ±9 cm in x and ±10 cm in z,
        // then ±15 cm along z. The count must match the cards, because the loop indexes this array
        // with a running counter and an eighth card would read past the end.
        var spots = new Vector3[] { new Vector3(0, 0.03f, 0), new Vector3(-0.09f, 0.03f, 0.1f), new Vector3(0.09f, 0.03f, 0.1f),
            new Vector3(-0.09f, 0.03f, -0.1f), new Vector3(0.09f, 0.03f, -0.1f), new Vector3(0, 0.03f, 0.15f), new Vector3(0, 0.03f, -0.15f) };
        var hotspots = new List<Hotspot>();
        int i = 0;
        // Hotspots take positions in the order the dictionary enumerates its entries, and the
        // hotspots list, and later the controller's array, keep that order.
        foreach (var card in cards)
        {
            var spot = Obj("Hotspot_" + card.Key, map.transform);
            // Post-increment: the first card takes spots[0], the centre, and i ends at 7.
            spot.transform.localPosition = spots[i++];
            var hotspot = spot.AddComponent<Hotspot>();
            hotspot.cardContent = card.Value;
            hotspot.animator = spot.AddComponent<Animator>();
            // Each hotspot gets its own child transform as rotationGrp, named after the card key.
            Set(hotspot, "rotationGrp", Obj("Hotspot_" + card.Key + "_Group", spot.transform).transform);
            // The collider's 3 cm radius equals the hotspot's height above the map.
            spot.AddComponent<SphereCollider>().radius = 0.03f;
            hotspots.Add(hotspot);
        }
        foreach (var label in new[] { "Label_Tower", "Label_Bridge" })
        {
            var marker = Add<MapMarker>(label, map.transform);
            // Each map label gets its own child as LabelPivot.
            Set(marker, "LabelPivot", Obj(label + "_Pivot", marker.transform).transform);
        }

        var stage = Add<DeployStageOnce>("MapStage");
        // The stage's anchor is a child of the stage, so it moves with it. The hotspot controller
        // receives this stage as mapPlacementObject.
        stage.AnchorStage = Obj("AnchorStage", stage.transform);

        // The UI the controllers point at
        var overlay = Obj("Overlay");
        overlay.AddComponent<Canvas>();
        // The overlay controller receives this group as overlayUIGroup.
        var overlayGroup = overlay.AddComponent<CanvasGroup>();
        var ui = overlay.transform;
        var trackingIndicator = Obj("TrackingIndicator", ui);
        var surfaceIndicator = Obj("FlatSurfaceIndicator", ui);
        var reticle = Anim("Reticle", ui);

        // The AR controllers
        var arObject = Obj("AR");
        // All five AR components sit on one object.
        var arController = arObject.AddComponent<ARController>();
        var stateController = arObject.AddComponent<ARStateController>();
        var scaleController = arObject.AddComponent<ScaleController>();
        var placement = arObject.AddComponent<MapPlacementControl>();
        var trackingState = arObject.AddComponent<ARTrackingState>();
        arController.firstPersonCamera = cam;
        arController.TrackedPlanePrefab = planePrefab;
        arController.MapPrefabToPlace = map;
        arController.mapAnimator = mapAnimator;
        Set(arController, "TrackingIndicator", trackingIndicator);
        Set(arController, "FlatSurfaceDetectionIndicator", surfaceIndicator);
        // The map's scale is kept between 0.5 and 3 and starts at 1.
        arController.minScale = 0.5f;
        arController.initialScale = 1f;
        arController.maxScale = 3f;
        // ARController scales the map itself; ScaleController scales the placement stage, so a
        // pinch is applied once to each.
        Set(scaleController, "scaleObject", stage.gameObject);
        Set(placement, "arRoot", arRoot);
        Set(placement, "mapAnimator", mapAnimator);

        var hotspotController = Add<HotspotController>("HotspotController");
        // Copied to an array in the same order as the cards dictionary.
        hotspotController.hotspots = hotspots.ToArray();
        // The reticle animator is shared: the overlay controller gets it as reticleAnim too.
        Set(hotspotController, "reticle", reticle);
        hotspotController.mapPlacementObject = stage;

        Add<UI_AudioController>("Audio");
        Set(Add<SetAmbientclip>("Ambient"), "clip", SilentClip("AmbientLoop", 10f));

        // Capture: the preview shows a photo, or a video through a player drawing into a render texture
        var capture = Add<CaptureController>("Capture");
        var sharePanel = Anim("SharePanel", ui);
        var preview = Add<RawImage>("Preview", sharePanel.transform);
        var previewVideo = Add<VideoPlayer>("PreviewVideo", sharePanel.transform);
        // Sized from the screen at the moment the scene is built. Depth 0 means the texture has no
        // depth buffer.
        previewVideo.targetTexture = new RenderTexture(Screen.width, Screen.height, 0) { name = "PreviewTexture" };
        Set(capture, "recordCamera", cam);
        Set(capture, "preview", preview);
        Set(capture, "videoPlayer", previewVideo);
        Set(capture, "ar", ar);

        // Lore cards (the image and video card animators are shared with the overlay)
        var loreCard = Obj("LoreCard", ui);
        var lore = loreCard.AddComponent<LoreCard_Controller>();
        var baseCard = Anim("BaseCard", loreCard.transform);
        var baseImage = Add<Image>("BaseFullscreen", baseCard.transform);
        var imageCard = Anim("ImageCard", loreCard.transform);
        var imageFull = Add<Image>("ImageFullScreen", imageCard.transform);
        var videoCard = Anim("VideoCard", loreCard.transform);
        var cardVideo = Add<VideoPlayer>("CardVideo", videoCard.transform);
        var explorationCard = Anim("ExplorationCard", loreCard.transform);
        var explorationImage = Add<Image>("ExplorationActiveImage", explorationCard.transform);
        Set(lore, "hotspotController", hotspotController);
        Set(lore, "nullSprite", nullSprite);
        Set(lore, "baseCardAnim", baseCard);
        Set(lore, "imageCardAnim", imageCard);
        Set(lore, "videoCardAnim", videoCard);
        Set(lore, "explorationCardAnim", explorationCard);
        Set(lore, "BaseFullscreen", baseImage);
        Set(lore, "openSFX", openSfx);
        Set(lore, "videoPlayer", cardVideo);
        Set(lore, "imageFullScreen", imageFull);
        Set(lore, "explorationActiveImage", explorationImage);
        Set(lore, "explorationActivationSFX", activationSfx);
        Set(lore, "ar", ar);

        // The overlay's panels
        var placementPanel = Anim("PlacementPanel", ui);
        // NoCaption is added first and has no binding, while each caption state is bound under its
        // own name.
        placementPanel.AddState("NoCaption");
        foreach (var caption in new[] { "Caption_Place", "Caption_Resize", "Caption_None" })
        {
            placementPanel.AddState(caption);
            placementPanel.BindState(caption, caption);
        }
        var closePanel = Anim("ClosePanel", ui);
        var lorePoints = Anim("LorePointsPanel", ui);
        var volumePanel = Anim("VolumePanel", ui);
        var cameraPanel = Anim("CameraPanel", ui);
        var cameraMenu = Anim("CameraMenu", cameraPanel.transform);
        var imageZoom = Anim("ImageZoomPanel", ui);
        var videoZoom = Anim("VideoZoomPanel", ui);
        var splash = Anim("Splash", ui);
        var introRecord = Anim("IntroRecord", ui);
        var introNoRecord = Anim("IntroNoRecord", ui);
        var playPanel = Anim("PlayPanel", ui);
        var cancelDialog = Anim("CancelDialog", ui);
        var noConnection = Anim("NoConnectionDialog", ui);
        // A child of the map, so it moves and scales with the map.
        var dragon = Anim("Dragon", map.transform);
        // A plain object, not an animator, unlike the panels around it.
        var closeWarning = Obj("CloseWarning", ui);

        var overlayController = overlay.AddComponent<OverlayUI_Controller>();
        overlayController.aRStateController = stateController;
        overlayController.captureController = capture;
        overlayController.overlayUIGroup = overlayGroup;
        overlayController.markerMaterials = markerMaterials;
        overlayController.arController = arController;
        overlayController.introClip = introClip;
        Set(overlayController, "noConnectionDialogAnim", noConnection);
        Set(overlayController, "arTrackingState", trackingState);
        Set(overlayController, "PlacementAnim", placementPanel);
        Set(overlayController, "closeAnim", closePanel);
        Set(overlayController, "lorePointAnim", lorePoints);
        Set(overlayController, "volumeAnim", volumePanel);
        Set(overlayController, "cameraAnim", cameraPanel);
        Set(overlayController, "cameraAnimMenuAnim", cameraMenu);
        Set(overlayController, "loreCardImageAnim", imageZoom);
        Set(overlayController, "loreCardVideoAnim", videoZoom);
        Set(overlayController, "reticleAnim", reticle);
        Set(overlayController, "shareAnim", sharePanel);
        Set(overlayController, "splashAnim", splash);
        Set(overlayController, "introRecord", introRecord);
        Set(overlayController, "introNoRecord", introNoRecord);
        Set(overlayController, "playAnim", playPanel);
        Set(overlayController, "cancelDialogAnim", cancelDialog);
        Set(overlayController, "imageCardAnim", imageCard);
        Set(overlayController, "videoCardAnim", videoCard);
        Set(overlayController, "motherfuckingDragon", dragon);
        Set(overlayController, "dragonSFX", dragonSfx);
        // -1 has every bit set, so the normal culling mask covers all layers; the video mask drops
        // only the skydome layer.
        Set(overlayController, "normalMask", (LayerMask)(-1));
        Set(overlayController, "videoPlayingMask", (LayerMask)~(1 << SkydomeLayer));
        Set(overlayController, "CloseWarning", closeWarning);

        // Buttons and toggles, wired to the methods the code offers for them
        Btn("IntroButton", introRecord.transform, overlayController.IntroBtnPressed, click);
        // The close button is kept, since the overlay controller and the full screen toggle both
        // reference it.
        var closeButton = Btn("CloseButton", closePanel.transform, overlayController.CloseButtonPressed, click);
        Set(overlayController, "closeButton", closeButton);
        Btn("ImageZoomButton", imageZoom.transform, overlayController.ImageZoomBtnPressed, click);
        Btn("VideoZoomButton", videoZoom.transform, overlayController.VideoZoomBtnPressed, click);
        // Both dialog buttons call the same method; the flag says whether the cancel was confirmed
        // (true) or declined (false).
        Btn("ConfirmCancelButton", cancelDialog.transform, () => overlayController.CancelShareButtonPressed(true), click);
        Btn("DeclineCancelButton", cancelDialog.transform, () => overlayController.CancelShareButtonPressed(false), click);
        // The card's close button goes to the hotspot controller, not to the lore card controller.
        Btn("CardCloseButton", baseCard.transform, hotspotController.CloseUI, click);
        Btn("ExplorationButton", explorationCard.transform, lore.ExplorationBTN, click);

        var lockToggle = Tgl("LockToggle", placementPanel.transform, false);
        // Saved not interactable, as the Placement state the scene starts in has it.
        lockToggle.interactable = false;
        // Both listeners receive the toggle's new value, so locking the map updates the overlay
        // and the hotspots together.
        lockToggle.onValueChanged.AddListener(overlayController.LockTogglePressed);
        lockToggle.onValueChanged.AddListener(hotspotController.SetHotspotsMapLockedToggle);
        lockToggle.gameObject.AddComponent<Audio_BtnEFX>().clips = new[] { click };
        overlayController.lockToggle = lockToggle;

        // Starts on, so hotspots start shown.
        var hotspotToggle = Tgl("HotspotToggle", lorePoints.transform, true);
        hotspotToggle.onValueChanged.AddListener(hotspotController.SetHotspotsUIToggle);
        hotspotToggle.gameObject.AddComponent<Audio_BtnEFX>().clips = new[] { click };

        // Both mute toggles start on. Only the ambient one is handed to the overlay controller, as
        // muteToggle.
        var ambientToggle = Tgl("AmbientToggle", volumePanel.transform, true).gameObject.AddComponent<Audio_MuteToggle>();
        ambientToggle.controlsAMB = true;
        Set(overlayController, "muteToggle", ambientToggle);
        Tgl("EffectsToggle", volumePanel.transform, true).gameObject.AddComponent<Audio_MuteToggle>().controlsEFX = true;

        // The video card's mute toggle controls cardVideo, the same player the lore card
        // controller uses.
        Set(Tgl("VideoMuteToggle", videoCard.transform, true).gameObject.AddComponent<Lore_VideoMuteOnToggle>(), "player", cardVideo);

        var fullScreen = Add<ToggleFullScreenAsset>("FullScreenButton", imageCard.transform);
        // The asset starts inactive, and the close button is the one shared with the close panel.
        Set(fullScreen, "asset", Obj("FullScreenAsset", imageCard.transform, false));
        Set(fullScreen, "closeButton", closeButton.gameObject);
        var fullScreenButton = fullScreen.gameObject.AddComponent<Button>();
        // The full screen toggle is driven by a Button added to its own object.
        fullScreenButton.onClick.AddListener(fullScreen.ToggleAsset);

        // CameraButtons sits on the camera menu object and drives that menu's Animator.
        var cameraButtons = cameraMenu.gameObject.AddComponent<CameraButtons>();
        Btn("StateButton", cameraMenu.transform, cameraButtons.StateButtonPressed, click);
        var photoButton = Btn("PhotoButton", cameraMenu.transform, cameraButtons.PhotoButtonPressed, click);
        var videoButton = Btn("VideoButton", cameraMenu.transform, cameraButtons.VideoButtonPressed, click);
        Set(cameraButtons, "animator", cameraMenu);
        Set(cameraButtons, "stateToggle", Tgl("CameraStateToggle", cameraMenu.transform, false));
        Set(cameraButtons, "photoButton", photoButton);
        Set(cameraButtons, "videoButton", videoButton);
        // The video button gets its own Animator in addition to the click sound.
        Set(cameraButtons, "videoButtonAnimator", videoButton.gameObject.AddComponent<Animator>());
        Set(cameraButtons, "capture", capture);
    }

    /// <summary>
    /// Builds one content asset named "Card_" plus the type, for example "Card_video". Every card
    /// gets a base sprite. The voice-over, video and full image are added only when their flags are
    /// set.
    /// </summary>
    static LoreCardContent Card(LoreCardContent.LoreType type, bool voiceOver, bool video, bool image)
    {
        var card = ScriptableObject.CreateInstance<LoreCardContent>();
        card.name = "Card_" + type;
        card.type = type;
        card.baseCard = BlankSprite(card.name + "_Base");
        if (voiceOver) card.voiceOverClip = SilentClip(card.name + "_Voice", 3f);
        if (video) card.videoClip = new VideoClip(card.name + "_Video", 5.0);
        if (image) card.imageFull = BlankSprite(card.name + "_Image");
        // Only exploration cards that also have a voice-over get an active image, so Explore1 has
        // one and Explore2 does not.
        if (type == LoreCardContent.LoreType.exploration && voiceOver) card.explorationActive = BlankSprite(card.name + "_Active");
        return card;
    }
}
