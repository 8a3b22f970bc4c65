/*
 * Drives a feedback shader. On Start it gives every listed RawImage and MeshRenderer one shared
 * copy of a material and swaps that copy into a sibling FeedbackTexture's material list. Every
 * frame it writes blur, displacement, tint and texture transform settings into the copy, dividing
 * horizontal settings by the aspect ratio and zooming and mirroring the main texture about its
 * center.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class FeedbackEffectController : MonoBehaviour
{
  public Material sourceMaterial;
  public Camera renderCamera;
  [HideInInspector]
  public Material mat;

  public float aspectRatio = 0.0f;

  public bool syncDispZoom = false;

  public Vector2 blurDistance = new Vector2(0.002f, 0.002f);
  public float blurDistanceMultiplier = 1.0f;
  public float blurAmount = 1.0f;

  public Vector2 dispMul = new Vector2(0.01f, 0.01f);
  public Vector2 dispAdd = new Vector2(0.0f, 0.001f);

  public Color tint = Color.white;
  public float brightness = 1.0f;

  public RawImage[] rawImages;
  public MeshRenderer[] meshRenderers;

  public Vector2 textureSize = new Vector2(1024, 1024);
  public Vector2 calibrationOffset = new Vector2(0, 0);
  public Vector2 calibrationZoom = new Vector2(1, 1);
  public Vector2 feedbackZoom = new Vector2(1, 1);
  public Vector2 dispZoom = new Vector2(11.5f, 11.5f);
  public Vector2 dispShift = new Vector2(0, 0);
  public Vector2 dispShiftAnim = new Vector2(0, 0);

	void Start ()
  {
    // An aspect ratio of 0 means take it from the camera; if it stays 0, no aspect correction is
    // applied.
    if(renderCamera != null && aspectRatio == 0.0f) aspectRatio = renderCamera.aspect;
    // A source set in the inspector is copied at once; otherwise the first target's material is.
    if(sourceMaterial != null) mat = Instantiate<Material>(sourceMaterial);

    if(rawImages != null) {
      foreach(var i in rawImages) {
        if(i != null) {
          if(sourceMaterial == null) {
            sourceMaterial = i.material;
            mat = Instantiate<Material>(sourceMaterial);
          }
          i.material = mat;
        }
      }
    }

    if(meshRenderers != null) {
      foreach(var i in meshRenderers) {
        if(i != null) {
          if(sourceMaterial == null) {
            sourceMaterial = i.sharedMaterial;
            mat = Instantiate<Material>(sourceMaterial);
          }

          i.sharedMaterial = mat;
        }
      }
    }

    var f = GetComponent<FeedbackTexture>();
    if(f != null) {
      for(int i=0; i<f.materials.Length; i++) {
        // Entries that still point at the original material are redirected to the copy, so the
        // feedback texture is bound on the material that is actually rendered.
        if(f.materials[i] == sourceMaterial)
          f.materials[i] = mat;
      }
    }
	}
	
	void Update ()
  {
    dispShift += dispShiftAnim * Time.deltaTime;
    // C# % keeps the sign, so the shift wraps into (−1, 1) rather than [0, 1).
    dispShift.x = dispShift.x % 1.0f;
    dispShift.y = dispShift.y % 1.0f;

    if(mat != null) {
      Vector4 dispSettings = new Vector4();
      dispSettings.x = dispMul.x;
      dispSettings.y = dispMul.y;
      dispSettings.z = dispAdd.x;
      dispSettings.w = dispAdd.y;

      Vector4 blurSettings = new Vector4();
      blurSettings.x = blurDistance.x * blurDistanceMultiplier;
      blurSettings.y = blurDistance.y * blurDistanceMultiplier;
      // With blurAmount 1, z is 0 and w is 0.25; with blurAmount 0, they are 1 and 0.
      blurSettings.z = 1.0f - blurAmount;
      blurSettings.w = blurAmount * 0.25f;

      if(aspectRatio != 0.0f) {
        // Dividing x by the aspect ratio keeps horizontal distances proportional; e.g. an aspect
        // of 16/9 turns a dispMul.x of 0.01 into about 0.0056.
        dispSettings.x /= aspectRatio;
        dispSettings.z /= aspectRatio;
        blurSettings.x /= aspectRatio;
      }

      var col = tint;
      // Brightness scales RGB only; alpha keeps the tint's value.
      col.r *= brightness;
      col.g *= brightness;
      col.b *= brightness;

      mat.SetVector("_BlurSettings", blurSettings);
      mat.SetVector("_DispSettings", dispSettings);
      mat.SetColor("_Tint", col);

      var fzoom = calibrationZoom;
      fzoom.Scale(feedbackZoom);

      Vector2 foffset = calibrationOffset;
      // Converts the pixel calibration offset to UV; e.g. 10 px on a 1024 texture is about 0.0098.
      foffset.x /= textureSize.x;
      foffset.y /= textureSize.y;
      // With scale −z the mapping is uv' = (1+z)/2 − z·uv, so UV 0.5 maps to 0.5: the image is
      // zoomed by z about its center and mirrored on both axes, and with z = 1 the offset is 1,
      // giving uv' = 1 − uv.
      foffset += new Vector2(1.0f, 1.0f) - Vector2.Scale(new Vector2(1.0f, 1.0f) - fzoom, new Vector2(0.5f, 0.5f));

      mat.SetTextureScale("_MainTex", -fzoom);
      mat.SetTextureOffset("_MainTex", foffset);

      // When synced, the displacement map follows the main texture's transform plus the animated
      // shift; otherwise it tiles by dispZoom and is offset by dispShift.
      if(syncDispZoom) {
        foffset += dispShift;
        mat.SetTextureScale("_DisplacementTex", -fzoom);
        mat.SetTextureOffset("_DisplacementTex", foffset);
      } 
      else {
        mat.SetTextureScale("_DisplacementTex", dispZoom);
        mat.SetTextureOffset("_DisplacementTex", dispShift);
      }
    }
	}
}
