/*
 * Feeds simulated planes, camera poses, tracking changes, touches and pinches to the AR placement
 * flow. It checks the plane visuals, the two surface indicators, where the map is anchored, the
 * map state and the scale limits. PlaneCopies counts active objects that carry a plane visualizer,
 * so each new plane should add exactly one.
 */
using System.Linq;
using GoogleARCore.HelloAR;
using UnityEngine;
using Xunit;
using State = ARStateController.ARMapState;

public class PlacementTests : ArTest
{
    static int PlaneCopies { get { return Engine.AllGameObjects().Count(g => g.GetComponent<TrackedPlaneVisualizer>() != null && g.activeInHierarchy); } }

    [Fact]
    public void EachNewPlaneGetsOneVisualAndATapPlacesTheMap()
    {
        // One plane command yields one visual, parented under AR and scaled (2, 1, 2).
        Run("plane 0 0 0 2 2", "frames 3");
        Assert.Equal(1, PlaneCopies);
        var visual = Obj("TrackedPlaneVisual(Clone)");
        Assert.Equal(Obj("AR").transform, visual.transform.parent);
        Assert.Equal(new Vector3(2, 1, 2), visual.transform.localScale);
        Assert.True(Obj("TrackingIndicator").activeSelf);
        Assert.False(Obj("FlatSurfaceIndicator").activeSelf);
        Run("plane 1 0 1 0.5 0.5", "frames 1");
        Assert.Equal(2, PlaneCopies);

        // The touch moves the map under an object named Anchor at the origin, switches the state
        // to Scale, shows the resize caption and makes the lock toggle usable.
        Run("touch 540 960");
        var map = Obj("Map");
        Assert.Equal("Anchor", map.transform.parent.name);
        Assert.True((map.transform.position - Vector3.zero).magnitude < 1e-3f);
        Assert.Equal(Vector3.one * 1f, map.transform.localScale);
        Assert.Equal(State.Scale, MapState);
        Assert.Equal("Caption_Resize", Get<Animator>("PlacementPanel").currentStateName);
        Assert.True(Get<UnityEngine.UI.Toggle>("LockToggle").interactable);
        Assert.True(Get<Animator>("Map").GetBool("Active"));
    }

    [Fact]
    public void IndicatorsAndTapsFollowTheScreenCentreAndTracking()
    {
        // With this camera pose the flat-surface indicator shows instead of the tracking one, yet
        // the touch leaves the map unparented and the state in Placement.
        Run("plane 0 0 0 2 2", "camera 0 0.45 -0.45 -20 0 0", "frames 1");
        Assert.False(Obj("TrackingIndicator").activeSelf);
        Assert.True(Obj("FlatSurfaceIndicator").activeSelf);
        Run("touch 540 960");
        Assert.Equal(State.Placement, MapState);
        Assert.Null(Obj("Map").transform.parent);

        // While tracking is off, the screen sleep timeout is 30, the new plane gets no visual and
        // taps do not place. Turning tracking back on restores NeverSleep.
        Run("tracking off", "camera 0 0.45 -0.45 45 0 0", "plane 3 0 3 1 1", "frames 1");
        Assert.Equal(30, Screen.sleepTimeout);
        Assert.Equal(1, PlaneCopies);
        Run("touch 540 960");
        Assert.Equal(State.Placement, MapState);
        Run("tracking on", "frames 1");
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
    }

    [Fact]
    public void PinchScalesWithinLimitsOnlyInScale()
    {
        // Before placement a pinch scales MapStage and logs no exception. After placement, the map
        // scale is clamped: a 0.1 pinch stops at 0.5 and a 20 pinch stops at 3.
        Run("pinch 2 10");
        Assert.DoesNotContain("Exception", log.ToString());
        Assert.Equal(2f, Obj("MapStage").transform.localScale.x, 3);
        Run("pinch 0.5 10");
        Place();
        Run("pinch 2 10");
        Assert.Equal(2f, Obj("Map").transform.localScale.x, 3);
        Assert.Equal(2f, Obj("MapStage").transform.localScale.x, 3);
        Run("pinch 0.1 10");
        Assert.Equal(0.5f, Obj("Map").transform.localScale.x, 3);
        Assert.Equal(1f, Obj("MapStage").transform.localScale.x, 3);
        Run("pinch 20 10");
        Assert.Equal(3f, Obj("Map").transform.localScale.x, 3);

        // Once the lock is clicked and 61 frames have run, pinching no longer changes the map
        // scale.
        Run("click LockToggle", "frames 61", "pinch 0.5 10");
        Assert.Equal(3f, Obj("Map").transform.localScale.x, 3);
    }
}
