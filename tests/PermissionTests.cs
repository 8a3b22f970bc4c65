/*
 * Denies the camera permission, starts scene 0, waits 190 frames and presses the intro button. It
 * then expects the close warning to show, no quit request after 598 more frames, and a quit
 * request within 4 frames after that.
 */
using UnityEngine;
using Xunit;

public class PermissionTests : SceneTest
{
    [Fact]
    public void DeniedCameraShowsTheWarningAndQuitsTenSecondsLater()
    {
        Run("permission deny", "scene 0", "frames 190", "click IntroButton");
        Assert.True(Obj("CloseWarning").activeSelf);
        Run("frames 598");
        Assert.False(Application.quitRequested);
        Run("frames 4");
        Assert.True(Application.quitRequested);
    }
}
