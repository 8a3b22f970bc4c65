/*
 * Checks hotspot behaviour after the map has been placed and locked. Aiming highlights a hotspot,
 * tapping one opens its lore card, a hotspot without a card changes nothing, and hotspots face the
 * camera. Finding both exploration points shows the dragon and plays its roar only once.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Menu = OverlayUI_Controller.MenuStates;

public class HotspotTests : ArTest
{
    static bool Viewed(string name) { return Get<Animator>(name).GetBool("Viewed"); }
    /// <summary>
    /// Counts the AudioSources on "Audio" that are currently playing the named clip.
    /// </summary>
    static int Playing(string clip) { return Obj("Audio").GetComponents<AudioSource>().Count(s => s.isPlaying && s.clip != null && s.clip.name == clip); }

    [Fact]
    public void AimingHighlightsAndTappingOpensTheCard()
    {
        PlaceAndLock();
        Run("frames 1");
        Assert.True(Get<Animator>("Reticle").GetBool("SubStateActive"));
        Assert.True(Viewed("Hotspot_Basic"));
        Assert.False(Viewed("Hotspot_Video"));
        // Turning the camera away clears both the reticle sub-state and the highlight.
        Run("camera 0 0.45 -0.45 45 30 0", "frames 1");
        Assert.False(Get<Animator>("Reticle").GetBool("SubStateActive"));
        Assert.False(Viewed("Hotspot_Basic"));

        Tap("Hotspot_Image");
        Assert.Equal(Menu.loreCardImage, Menu);
        Assert.Equal("Card_image", LoreCard_Controller.instance.activeContent.name);
        // While a card is open, every hotspot collider is disabled.
        Assert.DoesNotContain(HotspotController.Instance.hotspots, h => h.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void AHotspotWithoutACardChangesNothing()
    {
        PlaceAndLock();
        Tap("Hotspot_None");
        Run("frames 2");
        // Tooltips stay allowed, and a later tap still opens its card.
        Assert.True(Get<Animator>("Reticle").GetBool("AllowToolTips"));
        Tap("Hotspot_Image");
        Assert.Equal(Menu.loreCardImage, Menu);
    }

    [Fact]
    public void HotspotsAndLabelsFaceTheCamera()
    {
        PlaceAndLock();
        var group = Obj("Hotspot_Video_Group").transform;
        var toCamera = (Camera.main.transform.position - group.position).normalized;
        // The group must face the camera within about 2.6°.
        Assert.True(Vector3.Dot(group.forward, toCamera) > 0.999f);
        Assert.Equal(180f, Obj("Label_Tower_Pivot").transform.localEulerAngles.y, 2);
    }

    [Fact]
    public void FindingEveryExplorationPointShowsTheDragonOnce()
    {
        PlaceAndLock();
        Tap("Hotspot_Explore1");
        Run("click ExplorationButton", "click CloseButton", "frames 1");
        Assert.False(Get<Animator>("Dragon").GetBool("Active"));
        Tap("Hotspot_Explore2");
        Run("click ExplorationButton", "click CloseButton", "frames 1");
        Assert.True(Get<Animator>("Dragon").GetBool("Active"));
        // The roar starts once, and it is not started again after another card closes.
        Assert.Equal(1, Playing("DragonRoar"));
        Tap("Hotspot_Basic");
        Run("click CloseButton", "frames 1");
        Assert.Equal(1, Playing("DragonRoar"));
    }
}
