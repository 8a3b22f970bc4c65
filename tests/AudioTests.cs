using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives UI_AudioController in the running scene, reading its private pool list and ambient source
/// by field name. The first test follows an effect source from the pool through playback and back
/// into the pool. It also covers the effects toggle and a pool that runs dry. The second test
/// checks ambient muting and a cross-fade to a new loop.
/// </summary>
public class AudioTests : ArTest
{
    static UI_AudioController Audio { get { return UI_AudioController.instance; } }
    static List<AudioSource> ActiveSources { get { return Field<List<AudioSource>>(Audio, "activeAudioSources"); } }
    static AudioSource Ambient { get { return Field<AudioSource>(Audio, "ambientSource"); } }

    [Fact]
    public void EffectsPlayFromThePoolAndReturnWhenDone()
    {
        var pooled = Obj("Audio").GetComponents<AudioSource>().Where(s => s != Ambient).ToList();
        Assert.Equal(5, pooled.Count);
        Assert.DoesNotContain(pooled, s => s.enabled);

        var clip = AudioClip.Create("Chime", 44100, 1, 44100, false);
        Audio.PlayRandom(clip);
        var source = ActiveSources.Single();
        // Random playback detunes the source; once the source is returned, its pitch reads 1
        // again.
        Assert.InRange(source.pitch, 0.92f, 1.09f);
        Assert.True(source.isPlaying);
        Run("frames 70");
        Assert.Empty(ActiveSources);
        Assert.Equal(1f, source.pitch);
        Assert.False(source.enabled);

        Audio.PlayStrait(clip);
        Audio.StopClip(clip);
        Assert.Empty(ActiveSources);
        Run("click EffectsToggle");
        Audio.PlayStrait(clip);
        // With effects toggled off, PlayStrait takes no source.
        Assert.Empty(ActiveSources);
        Run("click EffectsToggle", "click HotspotToggle");
        Assert.Equal("Click", ActiveSources.Single().clip.name);

        // A source muted while it plays comes back at the unmuted volume.
        Run("click EffectsToggle", "frames 20", "click EffectsToggle", "click HotspotToggle");
        Assert.True(Obj("Audio").GetComponents<AudioSource>().Where(s => s != Ambient).All(s => s.volume == 1f));

        var taken = Enumerable.Range(0, 10).Select(i => Audio.GetSource()).ToList();
        // The pool is bounded: nine more sources are handed out, then null.
        Assert.Equal(9, taken.Count(s => s != null));
        Assert.Null(Audio.GetSource());
    }

    [Fact]
    public void AmbientMutesAndCrossFades()
    {
        Run("frames 1");
        Assert.Equal("AmbientLoop", Ambient.clip.name);
        Assert.True(Ambient.isPlaying);
        Run("click AmbientToggle");
        Assert.Equal(0f, Ambient.volume);
        Run("click AmbientToggle");
        Assert.Equal(1f, Ambient.volume);

        var old = Ambient;
        var next = AudioClip.Create("NightLoop", 44100 * 5, 1, 44100, false);
        Audio.SwapAmbient(next);
        Run("frames 30");
        // Thirty frames into the fade, the old loop is at about half volume.
        Assert.InRange(old.volume, 0.4f, 0.6f);
        Run("frames 40");
        Assert.NotSame(old, Ambient);
        Assert.Same(next, Ambient.clip);
        Assert.Equal(1f, Ambient.volume);
        Assert.True(Ambient.isPlaying && Ambient.loop);
        Assert.False(old.enabled);
    }
}
