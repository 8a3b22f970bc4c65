/*
 * Drives the lore card controller and its close, zoom, exploration, mute and full-screen buttons
 * in an AR scene. Each test checks the menu state, which panels their animators mark as shown,
 * which sprite or clip was loaded into the card, and how audio and camera culling are restored.
 * Helpers read a hotspot's card content by object name and take a snapshot of the audio
 * controller's private list of playing sources. Assertions compare the live UI with the content
 * object that should have filled it, mostly by reference.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Menu = OverlayUI_Controller.MenuStates;

public class LoreCardTests : ArTest
{
    /// <summary>
    /// Returns the content held by the named hotspot, so tests can set its found flag and compare
    /// the card's sprites and clips against it by reference.
    /// </summary>
    static LoreCardContent Content(string hotspot) { return Get<Hotspot>(hotspot).cardContent; }
    static Sprite Sprite(string image) { return Get<Image>(image).sprite; }
    /// <summary>
    /// Copies the audio controller's private list into an array, so each read is a snapshot taken
    /// at that moment.
    /// </summary>
    static AudioSource[] Active { get { return Field<System.Collections.Generic.List<AudioSource>>(UI_AudioController.instance, "activeAudioSources").ToArray(); } }

    [Fact]
    public void EachTypeShowsItsCard()
    {
        // ShowCard is called directly here, with no taps, so every card type can be opened in turn
        // on one controller.
        var lore = LoreCard_Controller.instance;
        lore.ShowCard(Content("Hotspot_Basic"));
        Assert.Equal(Menu.loreCard, Menu);
        Assert.True(Shown("BaseCard"));
        Assert.Same(Content("Hotspot_Basic").baseCard, Sprite("BaseFullscreen"));

        lore.ShowCard(Content("Hotspot_Video"));
        Assert.Equal(Menu.loreCardVideo, Menu);
        Assert.Same(Content("Hotspot_Video").videoClip, Get<VideoPlayer>("CardVideo").clip);

        lore.ShowCard(Content("Hotspot_Image"));
        Assert.Equal(Menu.loreCardImage, Menu);
        Assert.Same(Content("Hotspot_Image").imageFull, Sprite("ImageFullScreen"));

        lore.ShowCard(Content("Hotspot_VideoImage"));
        Assert.Equal(Menu.loreCardVideoImage, Menu);
        Assert.True(Shown("VideoZoomPanel") && Shown("ImageZoomPanel"));

        // Before it is found, an exploration hotspot opens the exploration card, and its active
        // image holds the sprite named NullSprite.
        lore.ShowCard(Content("Hotspot_Explore2"));
        Assert.Equal(Menu.loreCard, Menu);
        Assert.True(Shown("ExplorationCard"));
        Assert.Equal("NullSprite", Sprite("ExplorationActiveImage").name);

        // Showing Hotspot_None's content does not replace the active content: the previous
        // exploration content stays current.
        lore.ShowCard(Content("Hotspot_None"));
        Assert.Same(Content("Hotspot_Explore2"), lore.activeContent);

        // Once found, exploration 1 puts its explorationActive sprite full screen, while
        // exploration 2, also found, puts its base card there.
        Content("Hotspot_Explore1").found = true;
        lore.ShowCard(Content("Hotspot_Explore1"));
        Assert.Same(Content("Hotspot_Explore1").explorationActive, Sprite("BaseFullscreen"));
        Content("Hotspot_Explore2").found = true;
        lore.ShowCard(Content("Hotspot_Explore2"));
        Assert.Same(Content("Hotspot_Explore2").baseCard, Sprite("BaseFullscreen"));
    }

    [Fact]
    public void CloseButtonClosesImageThenVideoThenCard()
    {
        // Hotspots are tapped only after the map is placed and locked and 60 frames have run.
        PlaceAndLock();
        Run("frames 60");
        var ambient = Field<AudioSource>(UI_AudioController.instance, "ambientSource");
        Tap("Hotspot_VideoImage");
        Run("click ImageZoomButton");
        Assert.True(Shown("ImageCard"));
        Run("click CloseButton");
        Assert.False(Shown("ImageCard"));
        Assert.Equal(Menu.loreCardVideoImage, Menu);

        // Zooming the video adds the player's audio source to the active list, hides the skydome
        // layer from the main camera and mutes the ambient source. Closing undoes all three. With
        // the skydome on layer L, the mask while zoomed is every bit but 1 << L, and after closing
        // it is -1, meaning all layers.
        Run("frames 30", "click VideoZoomButton");
        var borrowed = Get<VideoPlayer>("CardVideo").GetTargetAudioSource(0);
        Assert.Contains(borrowed, Active);
        Assert.True(Get<VideoPlayer>("CardVideo").isPlaying);
        Assert.Equal(~(1 << Scenes.SkydomeLayer), Camera.main.cullingMask);
        Assert.Equal(0f, ambient.volume);
        Run("frames 30", "click CloseButton");
        Assert.DoesNotContain(borrowed, Active);
        Assert.False(Get<VideoPlayer>("CardVideo").isPlaying);
        Assert.Equal(-1, Camera.main.cullingMask);
        Assert.Equal(1f, ambient.volume);
        Assert.Equal(Menu.loreCardVideoImage, Menu);

        // With no zoom open, a third close shuts the card itself and turns the hotspot controller
        // and colliders back on.
        Run("click CloseButton");
        Assert.Equal(Menu.none, Menu);
        Assert.False(Shown("BaseCard"));
        Assert.True(Obj("HotspotController").activeSelf);
        Assert.True(Get<Collider>("Hotspot_Basic").enabled);

        // After a reopen, no entry in the active source list has a null clip.
        Tap("Hotspot_VideoImage");
        Assert.DoesNotContain(Active, s => s.clip == null);
    }

    [Fact]
    public void ExplorationCountsOnceAndTheToggles()
    {
        PlaceAndLock();
        Tap("Hotspot_Explore1");
        Run("click ExplorationButton");
        Assert.True(Content("Hotspot_Explore1").found);
        Assert.True(Get<Animator>("ExplorationCard").GetBool("SubStateActive"));
        // The activation sound count is taken after the first press. A second press must not add
        // another, so a find counts only once.
        int activations = Active.Count(s => s.clip.name == "ExplorationActivation");
        Run("click ExplorationButton");
        Assert.Equal(activations, Active.Count(s => s.clip.name == "ExplorationActivation"));

        // The mute toggle flips the video's direct audio volume on track 0 between 0 and 1.
        Run("click VideoMuteToggle");
        Assert.Equal(0f, Get<VideoPlayer>("CardVideo").GetDirectAudioVolume(0));
        Run("click VideoMuteToggle");
        Assert.Equal(1f, Get<VideoPlayer>("CardVideo").GetDirectAudioVolume(0));

        // Full screen swaps the close button for the full-screen asset, and a second press swaps
        // them back.
        Run("click FullScreenButton");
        Assert.True(Obj("FullScreenAsset").activeSelf);
        Assert.False(Obj("CloseButton").activeSelf);
        Run("click FullScreenButton");
        Assert.False(Obj("FullScreenAsset").activeSelf);
        Assert.True(Obj("CloseButton").activeSelf);
    }
}
