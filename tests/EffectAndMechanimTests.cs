/*
 * Drives scenes through Run commands and checks components by object name. One group verifies that
 * the effect controllers assign their materials and shader parameters: circle zoom, feedback,
 * glow, projected particles and particle fader. The other group verifies that Animator state
 * behaviours act when a rig is clicked: they block the UI, destroy or disable objects, send
 * messages, and set or toggle animator parameters, each after the frame counts shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MaterialEffectTests : ComponentTest
{
    [Fact]
    public void EffectsWriteTheirMaterials()
    {
        Run("frames 2");
        var zoom = Get<CircleZoomMaterialController>("CircleZoom");
        Assert.Same(zoom.material, Get<RawImage>("CircleZoom").material);
        // The "(Clone)" suffix shows that the controller works on its own instance of the material
        // rather than the shared asset.
        Assert.Equal("CircleZoom(Clone)", zoom.material.name);
        Assert.Equal(new Vector4(0.5f, 0.5f, 2, 2), zoom.material.GetVector("_CenterRadius"));
        Assert.Equal(new Vector4(0.01f, 0.01f, 0, 1), zoom.material.GetVector("_GradientAlpha"));

        var feedback = Get<FeedbackEffectController>("Feedback");
        var textures = Get<FeedbackTexture>("Feedback");
        Assert.Same(feedback.mat, Get<RawImage>("FeedbackImage").material);
        Assert.Same(feedback.mat, textures.materials[0]);
        var source = feedback.mat.GetTexture("_MainTex");
        // The feedback camera's target texture only becomes the material's _MainTex after one more
        // frame.
        Assert.NotSame(source, Get<Camera>("FeedbackCamera").targetTexture);
        Run("frames 1");
        Assert.Same(source, Get<Camera>("FeedbackCamera").targetTexture);
        // A scale of (-1, -1) flips the source texture on both axes.
        Assert.Equal(new Vector2(-1, -1), feedback.mat.GetTextureScale("_MainTex"));
        Assert.True(feedback.mat.GetTextureOffset("_DisplacementTex").x > 0);

        var glow = Obj("GlowEffectCamera").transform.Find("GlowCamera").GetComponent<Camera>();
        Assert.Equal(128, glow.targetTexture.width);
        Assert.Equal(CameraClearFlags.SolidColor, glow.clearFlags);
        var glowMaterial = Field<Material>(Get<GlowBufferRender>("GlowEffectCamera"), "mat");
        Assert.Equal(0.13f, glowMaterial.GetVector("GlowSettings").w);
        Obj("GlowEffectCamera").SetActive(false);
        Run("frames 1");
        // Deactivating the host removes its generated GlowCamera child within a single frame.
        Assert.Null(Obj("GlowEffectCamera").transform.Find("GlowCamera"));

        var particles = Obj("ParticleEffect").transform;
        Assert.Equal(new Vector3(1, 2, 3), particles.position);
        Assert.Equal(90f, particles.eulerAngles.y, 2);
        var projected = Get<ParticleSystemRenderer>("ParticleEffect").sharedMaterial;
        Assert.Equal(new Vector4(2, 2, 2, 0), projected.GetVector("_Scaling"));
        // With the particle effect at (1, 2, 3) and _Scaling 2, the asserted values satisfy
        // _Center = -position / 2.
        Assert.Equal(new Vector4(-0.5f, -1, -1.5f, 0), projected.GetVector("_Center"));

        var fader = Get<Map_ParticleFader>("ParticleFader");
        Assert.Equal(0.5f, Field<Material>(fader, "mistMaterial").GetFloat("_Fade"));
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), Field<Material>(fader, "fogMaterial").GetColor("_TintColor"));
    }

    [Fact]
    public void AFeedbackSourceSetInTheInspectorIsCopied()
    {
        var feedback = Get<FeedbackEffectController>("Feedback");
        var source = Get<RawImage>("FeedbackImage").material;
        // The material is assigned before the first frame runs, so the controller starts from this
        // source.
        feedback.sourceMaterial = source;
        Run("frames 1");
        Assert.NotNull(feedback.mat);
        // The controller uses a copy of the inspector material, never the material itself.
        Assert.NotSame(source, feedback.mat);
        Assert.Same(feedback.mat, Get<RawImage>("FeedbackImage").material);
        Assert.Same(feedback.mat, Get<FeedbackTexture>("Feedback").materials[0]);
        Assert.Equal(new Vector2(-1, -1), feedback.mat.GetTextureScale("_MainTex"));
    }
}

public class MechanimTests : ComponentTest
{
    static Animator Anim(string name) { return Get<Animator>(name); }

    [Fact]
    public void StateBehavioursActOnEnterUpdateAndExit()
    {
        // Clicking BlockUIRig turns the EventSystem off, so the DebugButton click that follows has
        // no effect. After 60 frames input works again, and the next click opens the panel.
        Run("click BlockUIRig", "frames 2");
        Assert.False(Get<EventSystem>("EventSystem").enabled);
        Run("click DebugButton");
        Assert.False(Obj("DebugPanel").activeSelf);
        Run("frames 60");
        Assert.True(Get<EventSystem>("EventSystem").enabled);
        Run("click DebugButton");
        Assert.True(Obj("DebugPanel").activeSelf);

        var destroyed = Obj("DestroyRig");
        Run("click DestroyRig", "frames 2");
        // Unity's overloaded == reports a destroyed object as null even though the reference
        // itself is not null, so Assert.Null would not work here.
        Assert.True(destroyed == null);

        Run("click DisableRig", "frames 2");
        Assert.True(Obj("DisableRig").activeSelf);
        Run("frames 35");
        // The disable happens later than 2 frames after the click and no later than 37.
        Assert.False(Obj("DisableRig").activeSelf);

        Run("click DisableARRig", "frames 2");
        Assert.False(Obj("ARSessionDemo").activeSelf);

        Run("click SendMessageRig", "frames 2");
        Assert.True(Obj("SendMessageAsset").activeSelf);

        Run("click SetStatesRig", "frames 2");
        Assert.True(Anim("SetStatesRig").GetBool("Lit"));
        Assert.True(Anim("SetStatesRig").GetBool("Flash"));
        Assert.Equal(3, Anim("SetStatesRig").GetInteger("Level"));
        Run("frames 35");
        // Only Lit is reset by the exit step; Flash and Level are not checked again.
        Assert.False(Anim("SetStatesRig").GetBool("Lit"));

        Run("click ToggleStateRig", "frames 2");
        Assert.True(Anim("ToggleStateRig").GetBool("Toggled"));
        // A second click 10 frames later flips Toggled back.
        Run("frames 10", "click ToggleStateRig", "frames 2");
        Assert.False(Anim("ToggleStateRig").GetBool("Toggled"));
    }
}
