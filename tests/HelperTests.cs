/*
 * Checks the input and transform helper components through Run commands. The input tests cover
 * swipes versus taps, mouse-driven gyro rotation, bar-code key collection with its timeout, and
 * slider and turntable rotation. The transform tests cover a HUD that follows the camera, aspect
 * scaling, cameras that copy settings, timed objects and a Bezier vehicle in each of its modes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InputHelperTests : ComponentTest
{
    static string Swiped { get { return Get<Text>("SwipeText").text; } }

    [Fact]
    public void SwipesAndTapsAgainstTheThreshold()
    {
        Run("touch 500 500");
        Assert.Equal("Tap", Swiped);
        Run("drag 100 500 900 500 10");
        Assert.Equal("SwipeRight", Swiped);
        // dx = -800 and dy = 100, so the horizontal component dominates and the result is
        // SwipeLeft despite the upward drift.
        Run("drag 900 500 100 600 10");
        Assert.Equal("SwipeLeft", Swiped);
        Run("drag 500 200 500 1500 10");
        Assert.Equal("SwipeUp", Swiped);
        Run("drag 500 1500 500 200 10");
        Assert.Equal("SwipeDown", Swiped);
        // A 280-pixel move stays below the swipe threshold and still counts as a tap.
        Run("drag 500 500 500 780 5");
        Assert.Equal("Tap", Swiped);
    }

    [Fact]
    public void GyroFollowsTheHeldMouseAfterTwoDeltas()
    {
        Run("mouse 1 540 960 10 5 10");
        var e = Obj("GyroRig").transform.eulerAngles;
        // While the button is held, the rig turns to x = 352 (that is, -8) and y = 16.
        Assert.Equal(352f, e.x, 2);
        Assert.Equal(16f, e.y, 2);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Run("mouse 0 540 960 10 5 10");
        // After release, the yaw keeps its last value.
        Assert.Equal(16f, Obj("GyroRig").transform.eulerAngles.y, 2);
    }

    [Fact]
    public void BarCodeCollectsValidKeysUntilItTimesOut()
    {
        foreach (var k in "0123456789abcdef") Run("key " + k);
        Assert.Equal("0123456789abcdef", Get<Text>("BarCodeText").text);
        Assert.Equal(16, Get<KeyboardBarCodeReader>("BarCodeReader").codeList.Count);
        foreach (var k in "01234567") Run("key " + k);
        // "x" is not a valid key. The 200 frames then let the pending "01234567" time out.
        Run("key x", "frames 200");
        foreach (var k in "89abcdef") Run("key " + k);
        Assert.Equal("0123456789abcdef", Get<Text>("BarCodeText").text);
        // If the timeout did not drop the first eight keys, the next eight would complete a second
        // identical code, and the log would show it right after the first.
        Assert.DoesNotContain("Code = \"0123456789abcdef\"\nCode", log.ToString());
    }

    [Fact]
    public void SliderRotatesTheObjectAndTheTurntableFollowsADrag()
    {
        Run("mouse 0 640 600 0 0 1", "click Slider");
        var e = Obj("RotatedCube").transform.localEulerAngles;
        Assert.Equal(45f, e.x, 2);
        Assert.Equal(45f, e.y, 2);
        // The handle anchor at 0.75 matches the 45° rotation on both axes.
        Assert.Equal(new Vector2(0.75f, 0.75f), Get<RectTransform>("SliderHandle").anchorMin);

        Run("press TurntableControl 540 600 270 600 10");
        // Dragging 270 pixels across the turntable turns it 90°.
        Assert.Equal(90f, Obj("Turntable").transform.localEulerAngles.y, 2);
    }
}

public class TransformHelperTests : ComponentTest
{
    [Fact]
    public void HelpersFollowTheirSources()
    {
        Run("frames 1");
        var hud = Obj("Hud").transform;
        // With the camera at its start pose, the HUD sits at (0.5, 0.25, 2).
        Assert.True((hud.position - new Vector3(0.5f, 0.25f, 2)).magnitude < 1e-4f);
        Run("camera 1 0 0 0 0 0", "frames 1");
        var heading = (new Vector3(1, 0, 0) - new Vector3(0, 0, 2)).normalized;
        var right = Vector3.Cross(heading, Vector3.up).normalized;
        // After the camera moves to (1, 0, 0), the expected position is the anchor (0, 0, 2) plus
        // 0.5 along the right vector of the heading toward the camera, plus 0.25 up.
        Assert.True((hud.position - (new Vector3(0, 0, 2) + right * 0.5f + Vector3.up * 0.25f)).magnitude < 1e-4f);
        // Once the 180° yaw is removed, the HUD's forward must point at the camera within about
        // 8°, since acos(0.99) ≈ 8.1°.
        Assert.True(Vector3.Dot(hud.rotation * Quaternion.Inverse(Quaternion.Euler(0, 180, 0)) * Vector3.forward, (new Vector3(1, 0, 0) - hud.position).normalized) > 0.99f);

        // The x scale is 1080 / 1920 = 0.5625.
        Assert.Equal(new Vector3(1080f / 1920f, 1, 1), Obj("AspectQuad").transform.localScale);
        Assert.Equal(new Vector3(1, 0, 0), Obj("CloneCamera").transform.position);
        Run("set Main Camera fieldOfView 40", "frames 1");
        Assert.Equal(40f, Get<Camera>("UICamera").fieldOfView);
        Assert.Equal(DepthTextureMode.Depth, Get<Camera>("DepthCamera").depthTextureMode);

        Assert.True(Obj("TimedBanner").activeSelf);
        Assert.Equal("Frame0", Get<Image>("SpriteAnimation").sprite.texture.name);
        // After 140 frames the banner has timed out and the animation shows the frame that was
        // set.
        Run("set SpriteAnimation currentImage 2", "frames 140");
        Assert.False(Obj("TimedBanner").activeSelf);
        Assert.Equal("Frame2", Get<Image>("SpriteAnimation").sprite.texture.name);
    }

    [Fact]
    public void VehicleRunsTheCurveByItsMode()
    {
        var curve = Get<BezierCurve>("Curve");
        var vehicle = Obj("Vehicle").transform;
        var driver = Get<BezierSpline_Vehicle>("Vehicle");
        // Checks that the vehicle is within 1e-3 of the curve point at t.
        System.Action<float> at = t => Assert.True((vehicle.position - curve.GetPoint(t)).magnitude < 1e-3f, "expected t=" + t);
        driver.mode = BezierVechileMode.Loop;
        Run("frames 30");
        at(0.25f);
        Assert.True(Vector3.Dot(vehicle.forward, curve.GetDirection(0.25f)) > 0.999f);
        Run("frames 120");
        // After 120 more frames the vehicle is back at 0.25, so a full lap takes 120 frames, which
        // is 30 frames per quarter.
        at(0.25f);
        driver.mode = BezierVechileMode.PingPong;
        Run("frames 150");
        at(0.5f);
        driver.mode = BezierVechileMode.Once;
        Run("frames 200");
        // Once mode stops at the curve's end and stays there.
        at(1f);
    }
}
