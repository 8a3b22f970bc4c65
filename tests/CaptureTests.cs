using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Menu = OverlayUI_Controller.MenuStates;

/// <summary>
/// Drives capture through UI clicks, on a placed and locked map or before placement. A photo or a
/// recording ends in the sharing menu with a preview, a file under DataPath and a copy in the
/// Gallery/GOW folder. Sharing or cancelling returns the menu to none. Shares are checked through
/// the NativeShare lines in the test log.
/// </summary>
public class CaptureTests : ArTest
{
    [Fact]
    public void PhotoIsSavedPreviewedAndShared()
    {
        PlaceAndLock();
        Run("click PhotoButton");
        // The overlay is hidden for the frame the photo is taken in and is shown again one frame
        // later.
        Assert.Equal(0f, Get<CanvasGroup>("Overlay").alpha);
        Run("frames 1");
        Assert.Equal(1f, Get<CanvasGroup>("Overlay").alpha);
        Assert.Equal(Menu.sharing, Menu);
        var photo = Assert.IsType<Texture2D>(Get<RawImage>("Preview").texture);
        Assert.Equal(1080, photo.width);

        var saved = Directory.GetFiles(DataPath, "*.png").Single();
        Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Gallery", "GOW"), "screen_1080x1920_*.png"));

        Run("click StateButton");
        Assert.Contains("NativeShare: screenshot " + saved, log.ToString());
        // Exactly one log line shares the file, so the share is sent once.
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("Share") && l.Contains(saved));
        Assert.Equal(Menu.none, Menu);
    }

    [Fact]
    public void CancellingAShareAsksFirst()
    {
        PlaceAndLock();
        Run("click PhotoButton", "frames 1", "click CloseButton");
        Assert.Equal(Menu.sharingCancel, Menu);
        Assert.True(Shown("CancelDialog"));
        Run("click DeclineCancelButton");
        Assert.Equal(Menu.sharing, Menu);
        Run("click CloseButton", "click ConfirmCancelButton");
        Assert.Equal(Menu.none, Menu);
    }

    [Fact]
    public void VideoIsRecordedPlayedSavedAndShared()
    {
        PlaceAndLock();
        Run("click VideoButton");
        Assert.True(Get<CaptureController>("Capture").isRecording);
        // Photos are blocked while a recording runs.
        Assert.False(Get<Button>("PhotoButton").interactable);
        Run("frames 30", "click VideoButton");
        Assert.False(Get<CaptureController>("Capture").isRecording);
        Assert.True(Get<Button>("PhotoButton").interactable);
        Assert.Equal(Menu.sharing, Menu);

        var player = Get<VideoPlayer>("PreviewVideo");
        Assert.StartsWith("file://" + DataPath, player.url);
        Assert.True(player.isPlaying);
        Assert.Same(player.targetTexture, Get<RawImage>("Preview").texture);
        var file = player.url.Substring("file://".Length);
        var gallery = Directory.GetFiles(Path.Combine(DataPath, "Gallery", "GOW"), "screen_1080x1920_*.mp4").Single();
        // The gallery copy must match the recorded file byte for byte.
        Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(gallery));

        Run("click StateButton");
        Assert.Contains("NativeShare: video " + file, log.ToString());
        Assert.False(player.isPlaying);
    }

    [Fact]
    public void CaptureBeforeTheMapIsPlaced()
    {
        Run("click PhotoButton", "frames 2");
        Assert.True(Shown("SharePanel"));
        Run("click StateButton", "click VideoButton", "frames 30", "click VideoButton");
        Assert.False(Get<CaptureController>("Capture").isRecording);
        // Recording works without a placed map and leaves one video in the gallery.
        Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Gallery", "GOW"), "*.mp4"));
    }
}
