/*
 * Follows the launch flow of the first scene: splash, then intro, then the control panels
 * appearing, then placement after IntroButton. It also checks that a menu state change cancels
 * delayed steps from the earlier state, and that duplicate controller objects leave the existing
 * singletons in place. ReturningLaunchTests sets the restarted pref first and expects the app to
 * go straight to placement and clear that pref.
 */
using UnityEngine;
using Xunit;
using Menu = OverlayUI_Controller.MenuStates;

public class LaunchTests : SceneTest
{
    static Menu State { get { return OverlayUI_Controller.instance.menuState; } }

    [Fact]
    public void SplashThenIntroThenFullControlsThenPlacement()
    {
        Assert.Equal(Menu.splash, State);
        Assert.True(Shown("Splash"));
        Assert.True(GoogleARCore.AndroidPermissionsManager.IsPermissionGranted("android.permission.CAMERA"));
        // The splash lasts longer than 170 frames and no longer than 185.
        Run("frames 170");
        Assert.Equal(Menu.splash, State);
        Run("frames 15");
        Assert.Equal(Menu.intro, State);
        Assert.False(Shown("Splash"));
        Assert.True(Shown("IntroRecord") && Shown("IntroNoRecord"));
        Assert.False(Shown("PlayPanel"));
        // The panels appear within 31 frames of the intro starting.
        Run("frames 31");
        Assert.True(Shown("PlayPanel") && Shown("VolumePanel") && Shown("CameraPanel") && Shown("IntroRecord"));

        Run("click IntroButton", "frames 1");
        Assert.Equal(Menu.placement, State);
        Assert.True(Shown("PlacementPanel"));
        Assert.False(Shown("IntroRecord"));
        Assert.False(Obj("CloseWarning").activeSelf);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
    }

    [Fact]
    public void AStateChangeCancelsTheDelayedSteps()
    {
        Run("frames 60", "click IntroButton", "frames 150");
        Assert.Equal(Menu.placement, State);

        OverlayUI_Controller.instance.SetMenuState(Menu.intro);
        Run("frames 10");
        // Returning to placement within 10 frames of intro must drop the intro's delayed step that
        // shows PlayPanel.
        OverlayUI_Controller.instance.SetMenuState(Menu.placement);
        Run("frames 40");
        Assert.False(Shown("PlayPanel"));
    }

    [Fact]
    public void ASecondCopyLeavesTheFirstInCharge()
    {
        var overlay = OverlayUI_Controller.instance;
        var audio = UI_AudioController.instance;
        var card = LoreCard_Controller.instance;
        // The copies must not replace the existing instances, and the flow still reaches
        // placement.
        Object.Instantiate(Obj("Overlay"));
        Object.Instantiate(Obj("Audio"));
        Object.Instantiate(Obj("LoreCard"));
        Assert.Same(overlay, OverlayUI_Controller.instance);
        Assert.Same(audio, UI_AudioController.instance);
        Assert.Same(card, LoreCard_Controller.instance);
        Run("frames 190", "click IntroButton");
        Assert.Equal(Menu.placement, State);
    }
}

public class ReturningLaunchTests : SceneTest
{
    /// <summary>
    /// The setup step sets "restarted" to 1. The test then checks that launch consumed it back to
    /// 0.
    /// </summary>
    public ReturningLaunchTests() : base(0, () => PlayerPrefs.SetInt("restarted", 1)) { }

    [Fact]
    public void GoesStraightToPlacement()
    {
        Assert.Equal(OverlayUI_Controller.MenuStates.placement, OverlayUI_Controller.instance.menuState);
        Assert.Equal(0, PlayerPrefs.GetInt("restarted"));
        Assert.True(Get<Animator>("Splash").GetBool("SkipOff"));
        Run("frames 200");
        Assert.Equal(OverlayUI_Controller.MenuStates.placement, OverlayUI_Controller.instance.menuState);
    }
}
