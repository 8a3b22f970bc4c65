/*
 * Keeps a fixed pool of particles of type T and one dynamic mesh with a four-vertex, two-triangle
 * quad per slot. Active particles stay packed in slots 0 to activeParticles-1: Alloc hands out the
 * next slot, and Free moves the last active particle into the freed one. OnEnable rebuilds all
 * buffers from particleCount and attaches the mesh to whichever MeshFilter, MeshRenderer or
 * CanvasRenderer the object has. Subclasses fill particles and then call base Update, which turns
 * each active particle's position and scale into a square.
 */
using UnityEngine;
using UnityEngine.UI;

/// A generic reusable ParticleBehaviour, to change particle behaviour simply create your own Particle and extend this behaviour. See examples "ParticleMeshBubbles" and "ParticleMeshBubbleShapes"
public class ParticleMesh<T> : MonoBehaviour
	where T : IMeshParticle
{
	[HideInInspector]
	public Mesh mesh;
	protected Vector3[] vtx;
	[HideInInspector]
	public Vector2[] uvs;
	[HideInInspector]
	public Color32[] colors;
	protected int[] tris;

	[HideInInspector]
    public T[] particles; // particle buffer

	// public state
	[HideInInspector]
    public int activeParticles; // number of active particles
    public int particleCount = 100;
    public Material material = null;

    public Vector2 minUV = Vector2.zero;
    public Vector2 maxUV = Vector2.one;

    protected CanvasRenderer canvasRenderer;

	// Commonly used for things like die cut/flow-book animation
	public void SetUVs(int index, Vector2 min, Vector2 max)
	{
		// A slot's four corners sit at index*4 to index*4+3, in the same order Update writes the
		// vertices.
		index *= 4;
		uvs[index++] = min;
		uvs[index++] = new Vector2(min[0], max[1]);
		uvs[index++] = max;
		uvs[index++] = new Vector2(max[0], min[1]);
	}

	// Copies from particle index to another
	protected virtual void Copy(int dst, int src)
	{
		particles[dst] = particles[src];
		// The particle struct and all four of its vertices, UVs and colors move together, so the
		// slot stays consistent.
		dst *= 4; src *= 4;
		for (int i = 4; i-- != 0; ) {
			vtx[dst] = vtx[src];
			uvs[dst] = uvs[src];
			colors[dst++] = colors[src++];
		}
	}

	// Can be used to change individual color to make a certain particle fade out
	public void SetColors(int index, Color32 color)
	{
		index *= 4;
		colors[index++] = color;
		colors[index++] = color;
		colors[index++] = color;
		colors[index++] = color;
	}

	// Used for initialization of default buffers
	protected void Init(int index)
	{
		SetUVs(index, minUV, maxUV);
		index *= 4;
		for (int i = 4; i-- != 0; ) {
			colors[index] = new Color32(255, 255, 255, 255);
			vtx[index++] = Vector3.zero;
		}
	}

	public void Free(int index)
	{
		if (index >= activeParticles)
		{
			Debug.LogError("Index out of range " + index + " / " + activeParticles);
			return;
		}

		--activeParticles;
		// This is a swap-remove: with 5 active, Free(1) drops the count to 4, copies slot 4 into
		// slot 1 and resets slot 4, so slot order is not kept. The reset collapses the vacated
		// quad to a point so it stops showing.
		if (index != activeParticles) {
			Copy(index, activeParticles);
		}
		Init(activeParticles);
	}

    public void Clear()
    {
        int i = activeParticles;
        // Freeing from the end means each Free removes the last slot without any copy.
        while (i-- != 0) { Free(i); }
    }

    public int Alloc()
    {
        if (activeParticles < particles.Length) {
            int i = activeParticles++;
            return i;
        }

        return -1;
    }

	public void AllocateBuffers(int count)
	{
		if (mesh == null) {
			mesh = new Mesh();
			mesh.name = GetType().Name;
			mesh.MarkDynamic();
		}
		vtx = new Vector3[count * 4];
		colors = new Color32[count * 4];
		uvs = new Vector2[count * 4];

		tris = new int[count * 6];
		for (int i = 0; i < count; i += 1)
		{
			// Slot i uses vertices 4i to 4i+3 as triangles (0,1,2) and (0,2,3); for i = 1 that
			// gives 4,5,6 and 4,6,7.
			tris[i * 6 + 3] = tris[i * 6] = i * 4;
			tris[i * 6 + 2] = tris[i * 6 + 4] = i * 4 + 2;
			tris[i * 6 + 1] = i * 4 + 1;
			tris[i * 6 + 5] = i * 4 + 3;

			Init(i);
		}
		// Reallocation on each enable discards all particles, so none is active.
		particles = new T[count];
		activeParticles = 0;

		// Vertices are assigned before triangles so every triangle index already points at an
		// existing vertex.
		mesh.vertices = vtx;
		mesh.uv = uvs;
		mesh.colors32 = colors;
		mesh.triangles = tris;
	}

	void UpdateMesh()
	{
		mesh.vertices = vtx;
		mesh.colors32 = colors;
		mesh.uv = uvs;
		// Bounds are recomputed because the quads move every frame, and passing false keeps the
		// mesh readable for the next upload.
		mesh.RecalculateBounds();
		mesh.UploadMeshData(false);
	}

	public virtual void LateUpdate()
	{
		if (canvasRenderer != null)
		{
			// Handing the mesh to the canvas again each frame lets it pick up the changes made in
			// Update.
			canvasRenderer.SetMesh(mesh);
		}
	}

	public virtual void OnDisable()
	{
		if (canvasRenderer != null)
		{
			canvasRenderer.SetMesh(null);
		}
	}

	public virtual void OnEnable()
    {
		AllocateBuffers(particleCount);

		UpdateMesh();

		MeshFilter m_Filter = GetComponent<MeshFilter>();
		if (m_Filter != null)
		{
			m_Filter.sharedMesh = mesh;
		}

		MeshRenderer m_Renderer = GetComponent<MeshRenderer>();
		if (m_Renderer != null && material != null)
		{
			m_Renderer.sharedMaterial = material;
		}

		canvasRenderer = GetComponent<CanvasRenderer>();
		if(canvasRenderer != null)
		{
			canvasRenderer.Clear();
			canvasRenderer.materialCount = 1;
			canvasRenderer.SetMaterial(material, 0);
			canvasRenderer.SetMesh(mesh);
			canvasRenderer.DisableRectClipping();
			canvasRenderer.SetAlpha(1.0f);
			canvasRenderer.SetColor(Color.white);
			canvasRenderer.cull = false;
		}
    }

    public virtual void Update()
    {
		// go through all active particles and update their vertex positions
		for (int i = 0, k = 0; i < activeParticles; ++i, k += 4)
		{
			// For position (1,2,0) and scale 0.5, the corners are (1.5,2.5), (1.5,1.5), (0.5,1.5)
			// and (0.5,2.5), all at z 0, so scale is half the square's side.
			Vector3 pos = particles[i].position;
            float scale = particles[i].scale;

			vtx[k + 1].x = vtx[k].x = pos.x + scale;
			vtx[k + 3].y = vtx[k].y = pos.y + scale;
			vtx[k + 1].y = vtx[k + 2].y = pos.y - scale;
			vtx[k + 2].x = vtx[k + 3].x = pos.x - scale;
			vtx[k + 1].z = vtx[k + 2].z = vtx[k + 3].z = vtx[k].z =	pos.z;
		}

		UpdateMesh();
	}
}
