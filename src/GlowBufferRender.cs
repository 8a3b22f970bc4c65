/*
 * Renders the layers in glowLayers into a small off-screen texture and blends it back over this
 * object's camera image as a glow. OnEnable builds the texture, the material and a child camera
 * that renders into that texture. OnDisable destroys all three, so Update and OnPostRender depend
 * on OnEnable having run first. Each Update re-syncs the child camera from this object's Camera,
 * and OnPostRender draws the texture through the material several times, moving the sampling
 * offset each time.
 */
using UnityEngine;

public class GlowBufferRender : MonoBehaviour
{
	public Shader shader;
	
	Material mat;
	Material mat2;

	GameObject glowCamera;
	RenderTexture renderTexture;
	
	//the layer that affects the glow
	public LayerMask glowLayers = -1;
	
	//the glow settings
	public Vector2 distance = new Vector2(0.007f, -0.007f);
	public float alpha = 0.13f;
	public int passes = 2;
	public Vector2 matrix0 = new Vector2(0.4f, 0.4f);
	public Vector2 matrix1 = new Vector2(-0.4f, 0.4f);
	
	public Vector2 textureSize = new Vector2(128, 128);
	public int textureDepth = 16;
	public RenderTextureFormat textureFormat = RenderTextureFormat.Default;
	
	void Start ()
	{
	}

	/// <summary>
	/// Each axis goes to its nearest power of two; for example, 100 x 200 becomes 128 x 256.
	/// </summary>
	Vector2 RoundTextureSize() {
		return new Vector2(Mathf.ClosestPowerOfTwo((int)textureSize.x), Mathf.ClosestPowerOfTwo((int)textureSize.y));
	}
	
	void OnEnable ()
	{
		if(renderTexture == null) {
			Vector2 texSize = RoundTextureSize();
			renderTexture = new RenderTexture((int)texSize.x, (int)texSize.y, textureDepth, textureFormat);
			renderTexture.filterMode = FilterMode.Bilinear;
		}
		
		if (shader == null)
			shader = Shader.Find("Post Effect/GlowBuffer");
		
		if (mat == null)
			mat = new Material(shader);

		mat.mainTexture = renderTexture;
		
		if (glowCamera == null)
		{
			glowCamera = new GameObject("GlowCamera");
			
			glowCamera.AddComponent<Camera>();
			glowCamera.transform.localPosition = new Vector3(0,0,0);
			glowCamera.transform.rotation = new Quaternion();
			glowCamera.transform.parent = transform;
			
			glowCamera.GetComponent<Camera>().targetTexture = renderTexture;
			glowCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
			glowCamera.GetComponent<Camera>().backgroundColor = Color.black;

		}
			
	}
	
	void OnDisable ()
	{
		DestroyObject (mat);
		mat = null;

		DestroyObject(renderTexture);
		renderTexture = null;
		
		DestroyObject(glowCamera);
		glowCamera = null;
	}

	void Update()
	{
		// CopyFrom also overwrites culling mask, clear flags and target texture, so the
		// glow-specific values are set again after every copy.
		glowCamera.GetComponent<Camera>().CopyFrom(GetComponent<Camera>());
		glowCamera.GetComponent<Camera>().cullingMask = glowLayers;
		glowCamera.GetComponent<Camera>().aspect = GetComponent<Camera>().aspect;
		glowCamera.GetComponent<Camera>().rect = new Rect(0,0,1,1);
		glowCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
		glowCamera.GetComponent<Camera>().backgroundColor = Color.black;
		glowCamera.GetComponent<Camera>().targetTexture = renderTexture;
	}
	
	void OnPostRender()
	{
		if (mat != null)
		{
			GL.PushMatrix ();
			GL.LoadOrtho ();
	
			// Dividing x by the aspect keeps the offset equal on screen along both axes; for
			// example, 0.007 at aspect 1.778 becomes about 0.0039.
			Vector4 distAlpha = new Vector4(distance.x / glowCamera.GetComponent<Camera>().aspect, distance.y, 0, alpha);
	
			for (int p = 0; p < passes; ++p)
			{
				mat.SetVector ("GlowSettings", distAlpha);
		            
				for (int i = 0; i < mat.passCount; ++i)
				{
					mat.SetPass (i);
					
					GL.Begin(GL.QUADS);
					GL.TexCoord2(0,0);
					GL.Vertex3(0,0,0.1f);
					
					GL.TexCoord2(1,0);
					GL.Vertex3(1,0,0.1f);
					
					GL.TexCoord2(1,1);
					GL.Vertex3(1,1,0.1f);
					
					GL.TexCoord2(0,1);
					GL.Vertex3(0,1,0.1f);
					GL.End();
				}
				
				// The offset goes through a 2x2 matrix whose rows are matrix0 and matrix1. The
				// defaults rotate it 45 degrees and shrink it to about 0.57 of its length, so each
				// pass spreads the glow in a new direction, while alpha and z carry over
				// unchanged.
				Vector4 dist2 = distAlpha;
				dist2.x = distAlpha.x * matrix0.x + distAlpha.y * matrix0.y;
				dist2.y = distAlpha.x * matrix1.x + distAlpha.y * matrix1.y;
				
				distAlpha = dist2;
			}
			GL.PopMatrix ();
		}
	}
}
