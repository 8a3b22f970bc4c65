/*
 * Keeps a ring of render textures for a feedback loop: each frame the listed cameras render into
 * one slot while the listed materials read another. Both indices advance by one per frame with
 * target one slot behind source, so the texture read was rendered textureBufferCount − 1 frames
 * earlier; with 2 buffers, materials see the previous frame.
 */
using System;
using UnityEngine;

[Serializable]
public class FeedbackTexture : MonoBehaviour
{
  public Vector2 size;
  int indexSource = 0;
  int indexTarget = 1;

  [HideInInspector]
  public RenderTexture[] textures;

  public string[] textureNames;
  public Material[] materials;
  public Camera[] renderCameras;
  public int textureBufferCount = 2;
  public RenderTextureFormat format;
  public Color clearColor = Color.black;

	void Start ()
  {
    // Target starts one slot behind source; with a single buffer both are 0, and the same texture
    // is read and written.
    indexTarget = textureBufferCount - 1;
    indexSource = 0;

    textures = new RenderTexture[textureBufferCount];
    for(int i=0; i<textureBufferCount; i++) {
      // Size is truncated to whole pixels, and each texture gets a 32-bit depth buffer.
      textures[i] = new RenderTexture((int)size.x, (int)size.y, 32, format, RenderTextureReadWrite.Default);
      RenderTexture.active = textures[i];
      // Clearing color and depth gives a defined first frame; active is reset to null after the
      // loop.
      GL.Clear(true, true, clearColor);
    }
    RenderTexture.active = null;
	}

  void OnDestroy()
  {
    // Releases the render textures created in Start.
    if(textures != null) foreach(var t in textures) Destroy(t);
  }
	
  void UpdateTextures()
  {
    if(renderCameras != null) {
      foreach(var r in renderCameras) {
        r.targetTexture = textures[indexTarget];
      }
    }

    if(materials != null) {
      for(int i=0; i<materials.Length; i++) {
        // Material i gets the source texture in its named slot when a name exists for it,
        // otherwise as its main texture.
        if(textureNames != null && i < textureNames.Length) 
          materials[i].SetTexture(textureNames[i], textures[indexSource]);
        else
          materials[i].mainTexture = textures[indexSource];
      }
    }
  }

	void Update ()
  {
    // The indices advance before the assignment, so the first frame with two buffers binds source
    // 1 and target 0.
    if(++indexSource == textureBufferCount) indexSource = 0;
    if(++indexTarget == textureBufferCount) indexTarget = 0;

    UpdateTextures();
  }
}
