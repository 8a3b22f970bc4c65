/*
 * Runs component scenes for the debug tracker display, look-to-trigger targets, particle mesh
 * bubbles and the audio display. Each test advances frames and sends inputs through the host.
 * Results are read from UI text, active flags, particle arrays, meshes and private textures and
 * buffers. Expected values are worked from the inputs, such as vertex counts per bubble, colour
 * bytes in hex and a test tone's amplitude.
 */
using System.IO;
using System.Linq;
using ScriptLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DebugTrackerTests : ComponentTest
{
    static string Text(string name) { return Get<Text>(name).text; }

    [Fact]
    public void FpsValuesAndEventsReachTheDisplay()
    {
        // After 65 frames the fps text starts with a whole number followed by "fps (".
        Run("frames 65");
        Assert.Matches(@"^\d+fps \(", Text("FpsText"));
        Assert.False(Obj("DebugPanel").activeSelf);
        Run("click DebugButton");
        Assert.True(Obj("DebugPanel").activeSelf);

        // Setting the same value twice keeps one entry, with the latest note "new", and 4.0 prints
        // as 4.
        DebugTracker.SetValue("Test", "d", 4.0, "old");
        DebugTracker.SetValue("Test", "d", 4.0, "new");
        // Clicking Next shows up on the values page as UI.targetState, with the new path as its
        // note.
        Run("click NextButton", "frames 8");
        Assert.Contains("UI.targetState=0 \"/Menu\"", Text("ValuesText"));
        Assert.Contains("Test.d=4 \"new\"", Text("ValuesText"));
        // Two events with the same name are counted into one line, Test.Ping=2.
        DebugTracker.Event("Test", "Ping");
        DebugTracker.Event("Test", "Ping");
        Run("frames 1");
        Assert.Contains("Test.Ping=2", Text("EventsText"));
    }

    [Fact]
    public void ValueColoursSettle()
    {
        // The colour is written as RRGGBBAA hex. For a, the alpha argument 0x44 replaces the
        // colour's own 0xff. With false, b keeps 0x88. c, set back to default, shows #80FF8080.
        DebugTracker.SetValue("Test", "a", 1.0);
        DebugTracker.SetValueColor("Test", "a", new Color32(0x11, 0x22, 0x33, 0xff), 0x44);
        DebugTracker.SetValue("Test", "b", 2.0);
        DebugTracker.SetValueColor("Test", "b", new Color32(0x55, 0x66, 0x77, 0x88), false);
        DebugTracker.SetValue("Test", "c", 3.0);
        DebugTracker.SetValueColor("Test", "c", new Color32(0x55, 0x66, 0x77, 0x88));
        DebugTracker.SetValueColorToDefault("Test", "c", false);
        Run("frames 110");
        var text = Text("ValuesText");
        Assert.Contains("<color=#11223344>Test.a=1</color>", text);
        Assert.Contains("<color=#55667788>Test.b=2</color>", text);
        Assert.Contains("<color=#80FF8080>Test.c=3</color>", text);
        // After the call with false, b's flash colour equals its colour. The one-argument reset
        // then sets the flash red to 0xff.
        var b = DebugTracker.theOne.FindValue("Test", "b");
        Assert.Equal(b.color.r, b.flashColor.r);
        DebugTracker.SetValueColorToDefault("Test", "b");
        Assert.Equal(0xff, DebugTracker.theOne.FindValue("Test", "b").flashColor.r);
    }
}

public class VRTriggerTests : ComponentTest
{
    [Fact]
    public void LookingShowsThenTriggersAfterTheDelay()
    {
        // The target starts in view. After 10 frames it is enabled and highlighted, and 130 frames
        // later the reward and debug panel have been switched on.
        Run("frames 10");
        Assert.True(Get<VRTriggerByLooking>("VRTarget").enabled);
        Assert.True(Obj("LookHighlight").activeSelf);
        Assert.False(Obj("TriggerReward").activeSelf);
        Run("frames 130");
        Assert.True(Obj("TriggerReward").activeSelf);
        Assert.True(Obj("DebugPanel").activeSelf);

        // A shifted camera drops the highlight, and a turned-away camera leaves the target
        // disabled after 10 frames.
        Run("camera 0.8 0 0 0 0 0", "frames 1");
        Assert.False(Obj("LookHighlight").activeSelf);
        Run("camera 0 0 0 0 180 0", "frames 10");
        Assert.False(Get<VRTriggerByLooking>("VRTarget").enabled);
    }

    [Fact]
    public void RepeatTriggersAgainWhileLookedAt()
    {
        // With repeat set, the target fires again while looked at. The panel that is on after 150
        // frames is off again 120 frames later.
        Get<VRTriggerByLooking>("VRTarget").repeat = true;
        Run("frames 150");
        Assert.True(Obj("DebugPanel").activeSelf);
        Run("frames 120");
        Assert.False(Obj("DebugPanel").activeSelf);
    }
}

public class ParticleAndAudioDisplayTests : ComponentTest
{
    [Fact]
    public void BubblesSpawnDriftFadeAndFree()
    {
        var bubbles = Get<ParticleMeshBubblesExample>("Bubbles");
        // One bubble spawns per frame until 40 are alive. The mesh has 160 vertices, which is four
        // for each of the 40 bubbles.
        Run("frames 5");
        Assert.Equal(5, bubbles.activeParticles);
        var start = bubbles.particles[0].position;
        Run("frames 55");
        Assert.Equal(40, bubbles.activeParticles);
        Assert.NotEqual(start, bubbles.particles[0].position);
        Assert.Same(bubbles.mesh, Get<CanvasRenderer>("Bubbles").mesh);
        Assert.Equal(160, bubbles.mesh.vertices.Length);

        // Free moves the last live particle into the freed slot, so order is not kept. An index
        // past the live count only logs "Index out of range".
        int before = bubbles.activeParticles;
        var last = bubbles.particles[before - 1];
        bubbles.Free(0);
        Assert.Equal(before - 1, bubbles.activeParticles);
        Assert.Equal(last.position, bubbles.particles[0].position);
        bubbles.Free(before + 5);
        Assert.Contains("Index out of range", log.ToString());

        // Near-zero opacity makes the bubbles expire within two frames, leaving fewer than 5.
        foreach (var i in Enumerable.Range(0, bubbles.activeParticles)) bubbles.particles[i].opacity = 0.01f;
        Run("frames 2");
        Assert.True(bubbles.activeParticles < 5);

        // Disabling and re-enabling restarts spawning: 5 frames later there are 5 fresh bubbles
        // with positive opacity.
        Run("set Bubbles enabled false", "frames 2", "set Bubbles enabled true", "frames 5");
        Assert.Equal(5, bubbles.activeParticles);
        Assert.True(bubbles.particles[0].opacity > 0);
    }

    [Fact]
    public void ShapeBubblesGatherOnTheTexturesOpaquePixels()
    {
        var shape = Get<ParticleMeshBubbleShapeExample>("BubbleShape");
        Run("frames 90");
        Assert.True(shape.activeParticles > 10);
        // Every target point lies on x = -1 or y = -0.75. Any bubble whose opacity exceeds 1 is
        // within 1 unit of its target.
        for (int i = 0; i < shape.activeParticles; i++)
        {
            var p = shape.particles[i];
            Assert.True(p.pos2.x == -1 || p.pos2.y == -0.75f);
            if (p.opacity > 1) Assert.True((p._position - p.pos2).magnitude < 1f);
        }
        Assert.Same(shape.mesh, Get<MeshFilter>("BubbleShape").sharedMesh);

        // A texture with no opaque pixel gives no points; spawning goes on without them.
        for (int i = 0; i < shape.activeParticles; i++) shape.particles[i].opacity = 0.01f;
        shape.GenerateSpawnCoords(new Texture2D(8, 8), 10);
        Run("frames 5");
        Assert.True(shape.activeParticles > 0);
        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void MicrophoneFillsTheThreeTextures()
    {
        var file = Path.Combine(DataPath, "tone.wav");
        // 48000 samples of a 375 Hz sine at 48000 per second and amplitude 0.5 are written as a
        // wave file and fed in as the microphone.
        var wav = new AudioBuffer(48000, 48000, 1);
        var samples = wav.GetSamples();
        for (int i = 0; i < samples.Length; i++) samples[i] = 0.5f * Mathf.Sin(2 * Mathf.PI * 375 * i / 48000f);
        Directory.CreateDirectory(DataPath);
        wav.WriteWaveFile(file);
        Run("mic " + file, "frames 30");
        var display = Get<AudioDisplay>("AudioDisplay");
        var amp = Field<Texture2D>(display, "ampTexture").GetRawTextureData();
        // Half amplitude must map to amplitude bytes from 120 to 130, near 255 / 2.
        Assert.InRange(amp.Max(), (byte)120, (byte)130);
        var wave = Field<Texture2D>(display, "waveTexture").GetRawTextureData();
        Assert.True(wave.Max() > 180 && wave.Min() < 76);
        // The waveform reads the newest 512 + 128 samples, no older ones.
        Assert.Equal(640, Field<AudioBuffer>(display, "waveBuffer").GetSampleCount());
        var spectrum = Field<Texture2D>(display, "spectrumTexture").GetRawTextureData();
        int peak = System.Array.IndexOf(spectrum, spectrum.Max());
        Assert.InRange(peak, 30, 34);

        // The display that does not go live spreads its whole 1 s clip over the 512 texels.
        var clipDisplay = Get<AudioDisplay>("ClipDisplay");
        // ClipDisplay shows its own clip, so its displayClip is the same object as its audioClip.
        Assert.Same(clipDisplay.displayClip, clipDisplay.audioClip);
        Assert.True(Field<Texture2D>(clipDisplay, "ampTexture").GetRawTextureData().Max() > 100);
        Assert.Equal(512, Field<AudioBuffer>(clipDisplay, "waveBuffer").GetSampleCount());
    }
}
