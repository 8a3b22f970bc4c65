/*
 * Covers locking and unlocking the placed map. Locking delays the AR lock by about a second, and
 * an unlock inside that second cancels it. Hotspot colliders follow the active state of their
 * hotspots. Tracking loss is handled differently by state: while locked it unlocks, and an
 * unbroken loss of the tested length reloads into the returning path. Loss is ignored in a lore
 * card or the intro, and ARTrackingState reports a loss only after a delay.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Menu = OverlayUI_Controller.MenuStates;
using State = ARStateController.ARMapState;

public class LockAndTrackingTests : ArTest
{
    static IEnumerable<Hotspot> Hotspots { get { return HotspotController.Instance.hotspots; } }
    /// <summary>
    /// True when any hotspot still has its collider enabled.
    /// </summary>
    static bool AnyCollider { get { return Hotspots.Any(h => h.GetComponent<Collider>().enabled); } }

    [Fact]
    public void LockingThenUnlocking()
    {
        Place();
        Run("click LockToggle");
        Assert.Equal(State.Locked, MapState);
        Assert.Equal(Menu.none, Menu);
        Assert.False(ScaleController.Instance.shouldScale);
        Assert.True(Hotspots.All(h => h.animator.GetBool("Active") && h.GetComponent<Collider>().enabled));
        Assert.True(new[] { "PlacementPanel", "VolumePanel", "CameraPanel", "Reticle", "LorePointsPanel" }.All(Shown));
        Run("frames 59");
        Assert.False(Get<ARController>("AR").locked);
        Run("frames 2");
        // The AR lock takes effect after 59 frames and by 61.
        Assert.True(Get<ARController>("AR").locked);
        Assert.Equal("Caption_None", Get<Animator>("PlacementPanel").currentStateName);

        Run("click LockToggle", "frames 1");
        Assert.Equal(State.Placement, MapState);
        Assert.Equal(Menu.placement, Menu);
        Assert.False(Get<Animator>("Map").GetBool("Active"));
        Assert.False(AnyCollider);

        // An unlock within the lock's second stays unlocked.
        Run("touch 540 960", "click LockToggle", "frames 20", "click LockToggle", "frames 70");
        Assert.Equal(State.Placement, MapState);
        Assert.False(Get<UnityEngine.UI.Toggle>("LockToggle").isOn);
    }

    [Fact]
    public void OnAFirstLaunchTheLockWaitsForTheMap()
    {
        // Locking straight after the intro of a first launch does not lock AR within 61 frames.
        Run("scene 0", "frames 190", "click IntroButton", "click LockToggle", "frames 61");
        Assert.Equal(State.Placement, MapState);
        Assert.False(Get<ARController>("AR").locked);
    }

    [Fact]
    public void OnlyActiveHotspotsAreEnabled()
    {
        Place();
        // Hotspots hidden before locking stay inactive, with their colliders off. Showing them
        // again re-enables every collider.
        Run("click HotspotToggle", "click LockToggle", "frames 1");
        Assert.DoesNotContain(Hotspots, h => h.animator.GetBool("Active"));
        Assert.False(AnyCollider);
        Run("click HotspotToggle");
        Assert.True(Hotspots.All(h => h.GetComponent<Collider>().enabled));
    }

    [Fact]
    public void FiveSecondsOfUnbrokenLossReloadsIntoTheReturningPath()
    {
        PlaceAndLock();
        var first = OverlayUI_Controller.instance;
        // Loss while locked turns the lock toggle off and returns to placement at once.
        Run("tracking off", "frames 1");
        Assert.False(Get<UnityEngine.UI.Toggle>("LockToggle").isOn);
        Assert.Equal(State.Placement, MapState);
        // Two 200-frame losses separated by one frame of tracking do not reload, because the loss
        // was broken.
        Run("frames 200", "tracking on", "frames 1", "tracking off", "frames 200");
        Assert.Same(first, OverlayUI_Controller.instance);
        // A further 101 frames make 301 unbroken frames of loss, which reloads the scene. A new
        // overlay instance appears and the returning path has consumed "restarted".
        Run("frames 101");
        Assert.NotSame(first, OverlayUI_Controller.instance);
        Assert.Equal(Menu.placement, Menu);
        Assert.Equal(0, PlayerPrefs.GetInt("restarted"));
    }

    [Fact]
    public void LossInScaleReturnsToPlacementAndIsIgnoredInALoreCardOrTheIntro()
    {
        Place();
        Run("tracking off", "frames 1");
        Assert.Equal(State.Placement, MapState);

        Run("tracking on", "touch 540 960", "click LockToggle", "frames 61");
        Tap("Hotspot_Basic");
        Run("tracking off", "frames 2");
        Assert.True(Get<ARController>("AR").locked);
        // In a lore card the loss is ignored and AR stays locked.
        Assert.Equal(Menu.loreCard, Menu);

        OverlayUI_Controller.instance.SetMenuState(Menu.intro);
        var current = OverlayUI_Controller.instance;
        // In the intro, 320 frames of loss do not reload the scene.
        Run("frames 320");
        Assert.Same(current, OverlayUI_Controller.instance);
    }

    [Fact]
    public void TrackingStateReportsLossOnlyAfterItsDelay()
    {
        var state = Get<ARTrackingState>("AR");
        var reports = new List<bool>();
        state.onValueChanged.AddListener(reports.Add);
        Run("frames 3");
        // One true is reported for each of the three frames while tracking holds.
        Assert.Equal(new[] { true, true, true }, reports);
        Run("tracking off", "frames 55");
        Assert.True(state.hasTracking);
        // After 55 frames of loss, hasTracking is still true and nothing new has been reported.
        Assert.Equal(3, reports.Count);
        Run("frames 10");
        Assert.False(state.hasTracking);
        // The loss is reported after more than 55 frames and by 65.
        Assert.False(reports.Last());
    }
}
