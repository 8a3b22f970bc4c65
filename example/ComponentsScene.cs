/*
 * Builds scene 1, which places the reusable components on their own objects and wires them to each
 * other. BuildComponents makes the camera, event system and canvas, then calls one builder per
 * group: navigation, debug tracker, triggers and particles, input helpers, transform helpers,
 * material effects and animator state behaviours. The debug tracker builder returns its display
 * object, which the trigger builder needs, so those two calls must stay in that order. Small
 * helpers build the repeated pieces: animated screens, press animations, state machine behaviours
 * whose fields are filled by name, navigation buttons, audio displays and clickable rigs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Scene 1: the reusable components, each on its own object, wired as its code implies.</summary>
public static partial class Scenes
{
    static void BuildComponents()
    {
        var camera = Obj("Main Camera");
        camera.tag = "MainCamera";
        var cam = camera.AddComponent<Camera>();
        camera.AddComponent<AudioListener>();
        Add<EventSystem>("EventSystem");
        var canvas = Add<Canvas>("Canvas");
        // The canvas is tied to this scene's camera.
        canvas.worldCamera = cam;

        BuildNavigation(canvas.transform);
        // The returned display object becomes a message target of the look trigger in the next
        // call.
        var debugDisplay = BuildDebugTracker(canvas.transform);
        BuildTriggersAndParticles(canvas.transform, debugDisplay);
        BuildInputHelpers(canvas.transform);
        BuildTransformHelpers(cam);
        BuildMaterialEffects(canvas.transform);
        BuildMechanim();
    }

    /// <summary>An animated screen: "Shown" enters Shown; each end of a transition signals it.</summary>
    static void AnimatedScreen(GameObject screen)
    {
        var anim = screen.AddComponent<Animator>();
        // Both states carry the behaviour, so reaching either end of a show or hide transition is
        // signalled.
        anim.AddState("Hidden", Behaviour<UINavAnimatorTransitionDone>());
        anim.AddState("Shown", Behaviour<UINavAnimatorTransitionDone>());
        // Only Shown is bound, under its own name; Hidden has no binding.
        anim.BindState("Shown", "Shown");
    }

    /// <summary>A button whose press plays a "Pressed" state for 0.25 s, as the Selectable's animation transition does.</summary>
    static Animator PressAnimation(GameObject button, params StateMachineBehaviour[] onPressed)
    {
        var anim = button.AddComponent<Animator>();
        anim.AddState("Normal");
        // The supplied behaviours run on the Pressed state, which is how callers attach an action
        // to a press.
        anim.AddState("Pressed", onPressed);
        anim.BindState("Pressed", "Pressed");
        anim.ExitAfter("Pressed", 0.25f);
        // GetComponent finds a Button only if one is already on the object. Both callers add a
        // Button first: NavButton through Add<Button>, and the settings builder directly.
        button.GetComponent<Button>().onClick.AddListener(() => anim.SetTrigger("Pressed"));
        return anim;
    }

    static T Behaviour<T>(params KeyValuePair<string, object>[] fields) where T : StateMachineBehaviour
    {
        // Each name and value pair is applied in order. With no pairs, the behaviour keeps its
        // field defaults.
        var b = ScriptableObject.CreateInstance<T>();
        foreach (var f in fields) Set(b, f.Key, f.Value);
        return b;
    }

    static KeyValuePair<string, object> With(string field, object value) { return new KeyValuePair<string, object>(field, value); }

    static UINavButton NavButton(string name, Transform parent, UINavButton.MODE mode, string customState = "", bool global = false)
    {
        // The Button is added before UINavButton, so both sit on the same object.
        var button = Add<Button>(name, parent).gameObject.AddComponent<UINavButton>();
        button.mode = mode;
        // Empty unless the mode is CustomState. Only the back and forward buttons pass global as
        // true.
        button.customState = customState;
        button.globalButton = global;
        return button;
    }

    // ---------------------------------------------------------------- 12, 13: UINav

    static void BuildNavigation(Transform canvas)
    {
        var ui = Obj("UI", canvas);
        var controller = ui.AddComponent<UINavController>();
        // The screen shown at start. Custom states below use the same string form: "/Settings" and
        // "/Stuck" from Home, and "./Popup" from Menu.
        controller.initialUI = "/Home";
        ui.AddComponent<UINavHistory>();

        var home = Add<UINav>("Home", ui.transform);
        // Next and previous form the chain Home ↔ Menu ↔ Settings. Home has no previous state and
        // Settings no next.
        home.nextState = "Menu";
        home.recordHistory = true;
        NavButton("NextButton", home.transform, UINavButton.MODE.Next);
        NavButton("SettingsButton", home.transform, UINavButton.MODE.CustomState, "/Settings");

        var menu = Add<UINav>("Menu", ui.transform);
        menu.nextState = "Settings";
        menu.prevState = "Home";
        menu.recordHistory = true;
        // StatusBar is listed as an additional layer only for Menu.
        menu.additionalLayers.Add("StatusBar");
        AnimatedScreen(menu.gameObject);
        NavButton("MenuPrevButton", menu.transform, UINavButton.MODE.Prev);
        NavButton("PopupButton", menu.transform, UINavButton.MODE.CustomState, "./Popup");
        var animatedNext = NavButton("AnimatedNextButton", menu.transform, UINavButton.MODE.Next);
        // The button is set to wait, and its Pressed state carries UINavAnimatorDoClick, the
        // behaviour that pairs with this wait.
        animatedNext.waitForAnimationDoClick = true;
        PressAnimation(animatedNext.gameObject, Behaviour<UINavAnimatorDoClick>());
        Add<UINavActivatedBase>("MenuContent", menu.transform);

        var settings = Add<UINav>("Settings", ui.transform);
        settings.prevState = "Menu";
        // After 5 idle units, Settings falls back to Home.
        settings.idleTimeOut = 5;
        settings.idleTimeOutState = "Home";
        settings.recordHistory = true;
        // A plain Button, not a UINavButton: going back comes from the UINavAnimatorAction on its
        // Pressed state, set to Prev.
        PressAnimation(Add<Button>("SettingsDoneButton", settings.transform).gameObject,
            Behaviour<UINavAnimatorAction>(With("action", UINavAnimatorAction.Action.Prev)));
        NavButton("IdleButton", settings.transform, UINavButton.MODE.IdleTimeOut);

        var popup = Add<UINav>("Popup", ui.transform);
        // The popup is the only screen with a Pop button.
        NavButton("PopButton", popup.transform, UINavButton.MODE.Pop);

        Add<UINav>("StatusBar", ui.transform);
        // Its animator never signals the end of a transition: the controller's timeout moves on.
        Add<UINav>("Stuck", ui.transform).gameObject.AddComponent<Animator>();
        // The way into the stuck screen is a button on Home.
        NavButton("StuckButton", home.transform, UINavButton.MODE.CustomState, "/Stuck");

        // These sit under the UI root rather than under a screen, and are marked global.
        NavButton("BackButton", ui.transform, UINavButton.MODE.HistoryBack, "", true);
        NavButton("ForwardButton", ui.transform, UINavButton.MODE.HistoryForward, "", true);
    }

    // ---------------------------------------------------------------- 14: DebugTracker

    static GameObject BuildDebugTracker(Transform canvas)
    {
        var display = Add<DebugTrackerDisplay>("DebugDisplay", canvas);
        var panel = Obj("DebugPanel", display.transform);
        display.panel_display = panel;
        display.text_fps = Add<Text>("FpsText", panel.transform);
        display.text_values = Add<Text>("ValuesText", panel.transform);
        display.text_events = Add<Text>("EventsText", panel.transform);
        // The display's own button calls OnClick_DisplayButton; the look trigger below names the
        // same method.
        Add<Button>("DebugButton", display.transform).onClick.AddListener(display.OnClick_DisplayButton);
        // The settings component gets the panel, not the display, as its root.
        Add<DebugTrackerDisplaySettings>("DebugTracker").DebugDisplayRoot = panel;
        return display.gameObject;
    }

    // ---------------------------------------------------------------- 15, 16, 17

    static void BuildTriggersAndParticles(Transform canvas, GameObject debugDisplay)
    {
        var target = Obj("VRTarget");
        // Three units in front of the origin on z.
        target.transform.position = new Vector3(0, 0, 3);
        target.AddComponent<VRTriggerActivator>();
        var looking = target.AddComponent<VRTriggerByLooking>();
        looking.radius = 0.5f;
        // Looking within 0.5 for 2 units of time triggers the target. Both object sets start
        // inactive.
        looking.delay = 2;
        looking.objectsToActivateWhileLooking = new[] { Obj("LookHighlight", target.transform, false) };
        looking.objectsToActivateOnTrigger = new[] { Obj("TriggerReward", target.transform, false) };
        looking.objectsToMessageOnTrigger = new[] { debugDisplay };
        // The trigger messages the debug display object with the method the DebugButton calls, so
        // a completed look acts like a click on that button.
        looking.messageName = "OnClick_DisplayButton";

        var bubbles = Obj("Bubbles", canvas);
        bubbles.AddComponent<CanvasRenderer>();
        var bubbleMesh = bubbles.AddComponent<ParticleMeshBubblesExample>();
        bubbleMesh.particleCount = 40;
        bubbleMesh.material = new Material(Shader.Find("UI/Bubbles")) { name = "Bubbles" };

        var shape = Obj("BubbleShape");
        shape.AddComponent<MeshFilter>();
        shape.AddComponent<MeshRenderer>();
        var shapeMesh = shape.AddComponent<ParticleMeshBubbleShapeExample>();
        shapeMesh.particleCount = 60;
        shapeMesh.material = new Material(Shader.Find("Particles/Bubbles")) { name = "BubbleShape" };
        shapeMesh.lerpActivate = true;
        var spawn = new Texture2D(8, 8) { name = "SpawnShape" };
        // Color32 defaults to (0, 0, 0, 0), so every pixel the loop does not set stays transparent
        // black.
        var pixels = new Color32[64];
        // Sets pixels[i] (row 0) and pixels[i * 8] (column 0) to white; for example i = 3 sets
        // indexes 3 and 24. Together that is 15 white pixels in an L shape, since index 0 is
        // shared.
        for (int i = 0; i < 8; i++) pixels[i * 8] = pixels[i] = new Color32(255, 255, 255, 255);
        spawn.SetPixels32(pixels);
        shapeMesh.spawnTexture = spawn;

        // 48000 samples, one channel at 48000 Hz, makes a one second clip.
        var tone = AudioClip.Create("Tone440", 48000, 1, 48000, false);
        var samples = new float[48000];
        // A 440 Hz sine at half amplitude: sample 0 is 0, and one period lasts 48000 / 440, about
        // 109 samples.
        for (int i = 0; i < samples.Length; i++) samples[i] = 0.5f * Mathf.Sin(2 * Mathf.PI * 440 * i / 48000f);
        tone.SetData(samples, 0);
        // The empty prefix gives names like "AmplitudeImage"; the second display's "Clip" prefix
        // keeps its image names distinct.
        var display = AudioDisplayWithImages("AudioDisplay", "", canvas, tone);
        display.loopMode = true;
        // The second display does not go live: it draws the whole clip once, when enabled.
        var clipDisplay = AudioDisplayWithImages("ClipDisplay", "Clip", canvas, tone);
        clipDisplay.goLiveOnEnable = false;
        clipDisplay.ampScrolling = false;
        clipDisplay.waveScrolling = false;
    }

    static AudioDisplay AudioDisplayWithImages(string name, string imagePrefix, Transform canvas, AudioClip clip)
    {
        // Creates one raw image each for amplitude, wave and spectrum as children of the display,
        // then assigns the clip.
        var display = Add<AudioDisplay>(name, canvas);
        display.amplitudeRawImage = Add<RawImage>(imagePrefix + "AmplitudeImage", display.transform);
        display.waveRawImage = Add<RawImage>(imagePrefix + "WaveImage", display.transform);
        display.spectrumRawImage = Add<RawImage>(imagePrefix + "SpectrumImage", display.transform);
        display.displayClip = clip;
        return display;
    }

    // ---------------------------------------------------------------- 18: input helpers

    static void BuildInputHelpers(Transform canvas)
    {
        var swipe = Obj("Swipe").AddComponent<SwipeInput>();
        var swipeText = Add<Text>("SwipeText", canvas);
        // Persistent calls to Text.text with a fixed argument, as the scene file holds them.
        swipe.Tap.AddListener(() => swipeText.text = "Tap");
        swipe.SwipeLeft.AddListener(() => swipeText.text = "SwipeLeft");
        swipe.SwipeRight.AddListener(() => swipeText.text = "SwipeRight");
        swipe.SwipeUp.AddListener(() => swipeText.text = "SwipeUp");
        swipe.SwipeDown.AddListener(() => swipeText.text = "SwipeDown");

        Obj("GyroRig").AddComponent<GyroSimulator>();

        var reader = Obj("BarCodeReader").AddComponent<KeyboardBarCodeReader>();
        var codeText = Add<Text>("BarCodeText", canvas);
        // Reads reader.code when the callback fires, so the text shows the code current at that
        // moment.
        reader.newCodeCallback.AddListener(() => codeText.text = reader.code);

        var cube = Obj("RotatedCube");
        var rotator = Obj("Rotator").AddComponent<ObjectRotate>();
        Set(rotator, "rotateObject", cube);
        var slider = Obj("Slider", canvas);
        var rect = slider.AddComponent<RectTransform>();
        // A 400 by 400 area placed at (540, 500).
        rect.position = new Vector3(540, 500, 0);
        rect.sizeDelta = new Vector2(400, 400);
        var slider2D = slider.AddComponent<Slider2D>();
        Set(slider2D, "HandleRect", Obj("SliderHandle", slider.transform).AddComponent<RectTransform>());
        // Both axes range from -90 to 90, and each change is passed to the rotator, which turns
        // the cube.
        Set(slider2D, "minRange", new Vector2(-90, -90));
        Set(slider2D, "maxRange", new Vector2(90, 90));
        slider2D.OnValueChanged.AddListener(rotator.OnRotate);

        var turntable = Obj("Turntable");
        var turntableControl = Obj("TurntableControl", canvas);
        // The RectTransform must exist before the GetComponent call below, which hands it to the
        // controller as its HandleRect.
        turntableControl.AddComponent<RectTransform>();
        var control = turntableControl.AddComponent<TurntableController>();
        Set(control, "HandleRect", turntableControl.GetComponent<RectTransform>());
        // Speed 360, applied to the turntable's transform.
        Set(control, "speed", 360f);
        Set(control, "turntable", turntable.transform);
    }

    // ---------------------------------------------------------------- 19: transform helpers

    static void BuildTransformHelpers(Camera cam)
    {
        var hudAnchor = Obj("HudAnchor");
        hudAnchor.transform.position = new Vector3(0, 0, 2);
        var hud = Obj("Hud", hudAnchor.transform);
        // The HUD sits at local (0.5, 0.25, 0) under an anchor at (0, 0, 2), which is world (0.5,
        // 0.25, 2).
        hud.transform.localPosition = new Vector3(0.5f, 0.25f, 0);
        hud.AddComponent<HudPositioning3D>();

        // The aspect matcher and the clone both use the main camera as source.
        Obj("AspectQuad").AddComponent<CameraAspectMatch>().source = cam;
        var clone = Obj("CloneCamera");
        clone.AddComponent<Camera>();
        clone.AddComponent<CameraClone>().source = cam;
        var uiCamera = Obj("UICamera");
        var sync = uiCamera.AddComponent<CameraSync>();
        // The sync pairs a new UI camera with the main camera, passed as arCamera.
        Set(sync, "uiCamera", uiCamera.AddComponent<Camera>());
        Set(sync, "arCamera", cam);
        Obj("DepthCamera").AddComponent<CameraDepthTexture>();

        var curve = Obj("Curve").AddComponent<BezierCurve>();
        // Four points running from (0, 0, 0) to (3, 0, 0), with the middle two raised to y = 1.
        curve.points = new[] { new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(2, 1, 0), new Vector3(3, 0, 0) };
        // A child of the curve, so it shares the curve's transform. It travels the spline in 2
        // units, ping-ponging and facing forward.
        var vehicle = Obj("Vehicle", curve.transform).AddComponent<BezierSpline_Vehicle>();
        vehicle.spline = curve;
        vehicle.duration = 2;
        vehicle.lookForward = true;
        vehicle.mode = BezierVechileMode.PingPong;

        // Set to deactivate after a delay of 2.
        Obj("TimedBanner").AddComponent<DeactivateTimer>().delay = 2;

        var sprites = Obj("SpriteAnimation").AddComponent<SpriteFrameAnimator>();
        sprites.Image = sprites.GetComponent<Image>();
        sprites.sprites = new[] { BlankSprite("Frame0"), BlankSprite("Frame1"), BlankSprite("Frame2"), BlankSprite("Frame3") };
        sprites.runWhilePlaying = true;
        // Starts on the first of the four frames.
        sprites.Image.sprite = sprites.sprites[0];
    }

    // ---------------------------------------------------------------- 20: material effects

    static void BuildMaterialEffects(Transform canvas)
    {
        var zoom = Obj("CircleZoom", canvas);
        zoom.AddComponent<RawImage>().material = new Material(Shader.Find("UI/CircleZoom")) { name = "CircleZoom" };
        // The zoom controller sits on the same object as the raw image that carries the CircleZoom
        // material.
        zoom.AddComponent<CircleZoomMaterialController>();

        var feedbackCamera = Obj("FeedbackCamera").AddComponent<Camera>();
        var feedbackImage = Add<RawImage>("FeedbackImage", canvas);
        feedbackImage.material = new Material(Shader.Find("Effects/Feedback")) { name = "Feedback" };
        var feedback = Obj("Feedback");
        var textures = feedback.AddComponent<FeedbackTexture>();
        textures.size = new Vector2(64, 64);
        // The 64 by 64 texture is bound to _MainTex of the feedback image's material. The arrays
        // pair by index: material 0, texture name 0 and camera 0.
        textures.materials = new[] { feedbackImage.material };
        textures.textureNames = new[] { "_MainTex" };
        textures.renderCameras = new[] { feedbackCamera };
        var effect = feedback.AddComponent<FeedbackEffectController>();
        // The same camera renders for both the texture component and the effect controller.
        effect.renderCamera = feedbackCamera;
        effect.rawImages = new[] { feedbackImage };
        effect.dispShiftAnim = new Vector2(0.1f, 0);

        Obj("GlowEffectCamera").AddComponent<Camera>().gameObject.AddComponent<GlowBufferRender>();

        var anchor = Obj("ParticleAnchor");
        anchor.transform.position = new Vector3(1, 2, 3);
        // The anchor is at (1, 2, 3) with scale 2, and the scaler receives it as the particles'
        // location, rotated 90° about y.
        anchor.transform.localScale = new Vector3(2, 2, 2);
        var particles = Obj("ParticleEffect");
        particles.AddComponent<ParticleSystem>();
        particles.AddComponent<ParticleSystemRenderer>();
        var scaler = particles.AddComponent<ParticleEffectScaler>();
        scaler.m_Material = new Material(Shader.Find("Particles/Projected")) { name = "Projected" };
        scaler.m_ParticleObjectLocation = anchor.transform;
        scaler.m_Rotation = new Vector3(0, 90, 0);

        var fader = Obj("ParticleFader").AddComponent<Map_ParticleFader>();
        Set(fader, "mistMaterial", new Material(Shader.Find("Particles/Mist")) { name = "Mist" });
        Set(fader, "fogMaterial", new Material(Shader.Find("Particles/Fog")) { name = "Fog" });
        // The fade value of 0.5 sits halfway, as the fader's starting value for the mist and fog
        // materials.
        fader.fadeValue = 0.5f;
    }

    // ---------------------------------------------------------------- 21: Mechanim state behaviours

    /// <summary>An object whose button click sets the "Go" trigger, entering the "Go" state that carries the behaviour.</summary>
    static Animator Rig(string name, StateMachineBehaviour behaviour, float exitAfter = -1)
    {
        var go = Obj(name);
        var anim = go.AddComponent<Animator>();
        anim.AddState("Idle");
        anim.AddState("Go", behaviour);
        anim.BindState("Go", "Go");
        // The default of -1 means Go has no timed exit; any value of 0 or more adds one, for
        // example 1 for BlockUIRig, while DestroyRig gets none.
        if (exitAfter >= 0) anim.ExitAfter("Go", exitAfter);
        go.AddComponent<Button>().onClick.AddListener(() => anim.SetTrigger("Go"));
        return anim;
    }

    static void BuildMechanim()
    {
        Rig("BlockUIRig", Behaviour<Mechanim_BlockUIEvents>(), 1);
        // Destroys on entering Go, while DisableRig disables on leaving Go, 0.5 after entry.
        Rig("DestroyRig", Behaviour<Mechanim_DestroyOn>(With("destroyOn", Mechanim_DestroyOn.OnEnum.Enter)));
        Rig("DisableRig", Behaviour<Mechanim_DisableOn>(With("disableOn", Mechanim_DisableOn.OnEnum.Exit)), 0.5f);

        var arRoot = Obj("ARRootDemo");
        // Wired like the AR app's placement control, with a child session object and an Animator
        // on the root.
        Set(arRoot.AddComponent<MapPlacementControl>(), "arRoot", Obj("ARSessionDemo", arRoot.transform));
        Set(arRoot.GetComponent<MapPlacementControl>(), "mapAnimator", arRoot.AddComponent<Animator>());
        Rig("DisableARRig", Behaviour<Mechanim_DisableARRoot>());

        // On entering Go, the ToggleAsset message is sent. The ToggleFullScreenAsset added next on
        // the same object has that method, the one the AR app's full screen button calls.
        var sendRig = Rig("SendMessageRig", Behaviour<Mechanim_SendMessage>(With("message", "ToggleAsset"), With("triggerOn", Mechanim_SendMessage.OnEnum.Enter)), 0.5f);
        var toggled = sendRig.gameObject.AddComponent<ToggleFullScreenAsset>();
        // The asset starts inactive.
        Set(toggled, "asset", Obj("SendMessageAsset", sendRig.transform, false));
        Set(toggled, "closeButton", Obj("SendMessageCloseButton", sendRig.transform));

        // Sets Lit true and fires Flash on enter, sets Level to 3 on update, and sets Lit back to
        // false on exit.
        var targets = new[]
        {
            new Mechanim_SetStates.StateTarget { target = "Lit", type = Mechanim_SetStates.StateTarget.TypeEnum.isBool, on = Mechanim_SetStates.StateTarget.OnEnum.enter, newState = true },
            new Mechanim_SetStates.StateTarget { target = "Flash", type = Mechanim_SetStates.StateTarget.TypeEnum.isTrigger, on = Mechanim_SetStates.StateTarget.OnEnum.enter, newState = true },
            new Mechanim_SetStates.StateTarget { target = "Level", type = Mechanim_SetStates.StateTarget.TypeEnum.isInt, on = Mechanim_SetStates.StateTarget.OnEnum.update, newInt = 3 },
            new Mechanim_SetStates.StateTarget { target = "Lit", type = Mechanim_SetStates.StateTarget.TypeEnum.isBool, on = Mechanim_SetStates.StateTarget.OnEnum.exit, newState = false },
        };
        Rig("SetStatesRig", Behaviour<Mechanim_SetStates>(With("stateTargets", targets)), 0.5f);
        // Toggles the Toggled bool; Go exits after 0.1.
        Rig("ToggleStateRig", Behaviour<Mechanim_ToggleState>(With("boolState", "Toggled")), 0.1f);
    }
}
