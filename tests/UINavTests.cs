/*
 * Exercises the navigation controller in scene 1. It covers button moves among the Home, Menu,
 * Settings, Popup and Stuck screens, path forms given to ChangeState, a screen added before the
 * first frame, held actions, idle and transition timeouts, animator-driven clicks, and history
 * limits. The current state is read as a slash-separated path, and each move gets a few frames
 * before it is checked. A nested recorder logs the transition callbacks one screen receives.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UINavTests : SceneTest
{
    /// <summary>
    /// Every test here loads scene 1.
    /// </summary>
    public UINavTests() : base(1) { }

    /// <summary>
    /// The controller and the history are both components on the object named UI.
    /// </summary>
    static UINavController Nav { get { return Get<UINavController>("UI"); } }
    static UINavHistory History { get { return Get<UINavHistory>("UI"); } }

    /// <summary>Records the transition callbacks a UINav hands to its activated objects.</summary>
    class Recorder : UINavActivatedBase
    {
        public readonly List<string> calls = new List<string>();
        public override void OnUITransitionIn(UINav n) { calls.Add("in " + n.name); }
        public override void OnUITransitionInDone(UINav n) { calls.Add("inDone " + n.name); }
        public override void OnUITransitionOut(UINav n) { calls.Add("out " + n.name); }
        public override void OnUITransitionOutDone(UINav n) { calls.Add("outDone " + n.name); }
    }

    [Fact]
    public void ButtonsMoveBetweenScreensWithLayersAndEvents()
    {
        // The recorder sits on Menu, so it logs only Menu's callbacks. Each transition in or out
        // is followed by its matching done call.
        var recorder = Obj("Menu").AddComponent<Recorder>();
        Run("frames 2");
        Assert.Equal("/Home", Nav.GetCurrentState());
        Run("click NextButton", "frames 3");
        Assert.Equal("/Menu", Nav.GetCurrentState());
        // StatusBar shows while Menu is current and hides once the state is back at /Home.
        Assert.True(Obj("StatusBar").activeSelf);
        Assert.Equal(new[] { "in Menu", "inDone Menu" }, recorder.calls);
        Run("click PopupButton", "frames 3");
        Assert.Equal("/Menu/Popup", Nav.GetCurrentState());
        // Pop and then MenuPrev end at /Home, which fires Menu's out and outDone.
        Run("click PopButton", "frames 3", "click MenuPrevButton", "frames 3");
        Assert.Equal("/Home", Nav.GetCurrentState());
        Assert.False(Obj("StatusBar").activeSelf);
        Assert.Equal(new[] { "in Menu", "inDone Menu", "out Menu", "outDone Menu" }, recorder.calls);
        Run("click SettingsButton", "frames 3");
        Assert.Equal("/Settings", Nav.GetCurrentState());
        // Back and Forward step through the history between /Home and /Settings.
        Run("click BackButton", "frames 3");
        Assert.Equal("/Home", Nav.GetCurrentState());
        Run("click ForwardButton", "frames 3");
        Assert.Equal("/Settings", Nav.GetCurrentState());
    }

    [Fact]
    public void ChangeStatePaths()
    {
        Run("frames 2");
        // The path forms resolve as the asserts trace: /Menu/Popup, then .. gives /Menu, a bare
        // Settings gives /Settings, and ./Popup gives /Settings/Popup.
        Nav.ChangeState("/Menu/Popup");
        Run("frames 4");
        Assert.Equal("/Menu/Popup", Nav.GetCurrentState());
        Nav.ChangeState("..");
        Run("frames 3");
        Assert.Equal("/Menu", Nav.GetCurrentState());
        Nav.ChangeState("Settings");
        Run("frames 3");
        Assert.Equal("/Settings", Nav.GetCurrentState());
        Nav.ChangeState("./Popup");
        Run("frames 3");
        Assert.Equal("/Settings/Popup", Nav.GetCurrentState());
        // A rooted path releases the layers of the screens it drops, and keeps those it shares.
        Nav.ChangeState("/Menu");
        Nav.ChangeState("/Menu/Popup");
        Run("frames 6");
        Assert.True(Obj("StatusBar").activeSelf);
        Nav.ChangeState("/Home");
        Run("frames 4");
        Assert.False(Obj("StatusBar").activeSelf);
        // The root alone hides every screen.
        Nav.ChangeState("/");
        Run("frames 3");
        Assert.Equal("", Nav.GetCurrentState());
        // An unknown screen name is only logged and leaves the state unchanged.
        Nav.ChangeState("/Nowhere");
        Assert.Contains("UINav object \"Nowhere\" not found.", log.ToString());
    }

    [Fact]
    public void AScreenMadeBeforeTheFirstFrameCanBeTheInitialOne()
    {
        // The screen is parented under UI and given a UINav before any frame runs, and initialUI
        // then names it.
        var late = new GameObject("Late");
        late.transform.SetParent(Obj("UI").transform, false);
        late.AddComponent<UINav>();
        Nav.initialUI = "/Late";
        Run("frames 2");
        Assert.Equal("/Late", Nav.GetCurrentState());
        Assert.True(late.activeSelf);
    }

    [Fact]
    public void HeldActionsWaitForTheirRelease()
    {
        Run("frames 2");
        var home = Get<UINav>("Home");
        // A click on a held Next is kept pending, not dropped, and takes effect once the hold is
        // released.
        home.PutOnHold(UINav.HELD_ACTIONS.Next);
        Run("click NextButton", "frames 3");
        Assert.Equal("/Home", Nav.GetCurrentState());
        Assert.True(home.IsActionPendingRelease(UINav.HELD_ACTIONS.Next));
        home.ReleaseHold(UINav.HELD_ACTIONS.Next);
        Run("frames 3");
        Assert.Equal("/Menu", Nav.GetCurrentState());

        var menu = Get<UINav>("Menu");
        // Holding All also blocks MenuPrev and Settings. Holding Idle alone keeps Settings from
        // returning home for 360 frames until the hold is released.
        menu.PutOnHold(UINav.HELD_ACTIONS.All);
        Run("click MenuPrevButton", "frames 3");
        Assert.Equal("/Menu", Nav.GetCurrentState());
        menu.ReleaseHold(UINav.HELD_ACTIONS.All);
        Run("frames 3");
        Assert.Equal("/Home", Nav.GetCurrentState());

        home.PutOnHold(UINav.HELD_ACTIONS.All);
        Run("click SettingsButton", "frames 3");
        Assert.Equal("/Home", Nav.GetCurrentState());
        home.ReleaseHold(UINav.HELD_ACTIONS.All);
        Run("frames 3");
        Assert.Equal("/Settings", Nav.GetCurrentState());

        var settings = Get<UINav>("Settings");
        settings.PutOnHold(UINav.HELD_ACTIONS.Idle);
        Run("frames 360");
        Assert.Equal("/Settings", Nav.GetCurrentState());
        settings.ReleaseHold(UINav.HELD_ACTIONS.Idle);
        Run("frames 3");
        Assert.Equal("/Home", Nav.GetCurrentState());
    }

    [Fact]
    public void IdleAndTransitionTimeouts()
    {
        // IdleButton sends Settings straight home. Left alone, Settings stays for at least 260
        // frames and is back home within 60 more.
        Run("frames 2", "click SettingsButton", "frames 3", "click IdleButton", "frames 3");
        Assert.Equal("/Home", Nav.GetCurrentState());
        Run("click SettingsButton", "frames 260");
        Assert.Equal("/Settings", Nav.GetCurrentState());
        Run("frames 60");
        Assert.Equal("/Home", Nav.GetCurrentState());

        // Stuck's transition does not finish on its own. It is still running after 150 frames, and
        // within 45 more the timeout ends it at /Stuck and logs a message.
        Run("click StuckButton", "frames 150");
        Assert.True(Nav.IsTransitioning());
        Run("frames 45");
        Assert.False(Nav.IsTransitioning());
        Assert.Equal("/Stuck", Nav.GetCurrentState());
        Assert.Contains("transition timeout for Stuck", log.ToString());
    }

    [Fact]
    public void AnimatorStatesClickAndAct()
    {
        // AnimatedNext acts from an animator state: 10 frames after the click the state is still
        // /Menu, and 10 frames later it is /Settings.
        Run("frames 2", "click NextButton", "frames 3", "click AnimatedNextButton", "frames 10");
        Assert.Equal("/Menu", Nav.GetCurrentState());
        Run("frames 10");
        Assert.Equal("/Settings", Nav.GetCurrentState());
        Run("click SettingsDoneButton", "frames 3");
        Assert.Equal("/Menu", Nav.GetCurrentState());
    }

    [Fact]
    public void HistoryRecordsGoesBackAndForwardWithinItsLimits()
    {
        // With both limits at 1, back history still holds two paths after Home, Menu, Settings.
        // One Back reaches /Menu, a second Back stays there, and Forward returns to /Settings and
        // empties the forward list.
        History.backHistoryLimit = 1;
        History.forwardHistoryLimit = 1;
        Run("frames 2", "click NextButton", "frames 3", "click AnimatedNextButton", "frames 25");
        Assert.Equal(new[] { "/Menu", "/Settings" }, History.backHistory);
        Run("click BackButton", "frames 3");
        Assert.Equal("/Menu", Nav.GetCurrentState());
        Assert.Equal(new[] { "/Settings" }, History.forwardHistory);
        Run("click BackButton", "frames 3");
        Assert.Equal("/Menu", Nav.GetCurrentState());
        Run("click ForwardButton", "frames 3");
        Assert.Equal("/Settings", Nav.GetCurrentState());
        Assert.Empty(History.forwardHistory);
    }
}
