/*
 * Spawns, moves, fades and frees bubbles in the ParticleMesh pool. Each Update allocates at most
 * one new bubble with random position, speed, target size and opacity. It then moves every active
 * bubble and eases its scale, and turns its opacity into vertex alpha, freeing it once that alpha
 * reaches zero. Base Update then builds the quads.
 */
using UnityEngine;
using ScriptLib;

public struct ExampleBubbleParticle : IMeshParticle
{
	public Vector3 _position;
	public float _scale;
	public Vector3 pulse;
	public Vector3 speed;
	public float opacity;
	public float opacity_fade;
	public byte alpha;
	public byte variation;
	public float scaleTarget;

	public Vector3 position {
		get { return _position;}
		set { _position = value; }
	}

	public float scale {
		get { return _scale;}
		set { _scale = value; }
	}
}

public class ParticleMeshBubblesExample : ParticleMesh<ExampleBubbleParticle>
{
	public bool testPulse = false;

	public Vector3 spawnRangeMin = new Vector3(-1, -1, 0);
	public Vector3 spawnRangeMax = new Vector3(1, 1, 0);
	public Vector3 speedRangeMin = new Vector3(-1, 0.5f, 0);
	public Vector3 speedRangeMax = new Vector3(1, 1, 0);
	public Vector3 pulseRangeMin = new Vector3(-1, -1, 0);
	public Vector3 pulseRangeMax = new Vector3(1, 1.5f, 0);
	public Vector2 scaleRange = new Vector2(0.0425f, 0.0625f);
	public Vector2 opacityRange = new Vector2(3, 10);
	public Vector2 opacityFade = new Vector2(-1, -1);
	public float wobbleFactor = 0.1f;
	public float wobbleSpeed = 6f;
	public float pulseFade = 0.9f;
	public float twinkleAmplitude = 0.025f;
	public float twinkleSpeed = 4f;

	SoftTimer timer;

	void Start()
	{
		timer = new SoftTimer(0.5);
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
	}

	public override void Update()
    {
		// every frame, activate a particle (if any available)
		if (activeParticles != particles.Length)
		{
			int i = Alloc();
			if (i >= 0)
			{
				particles[i]._position.x = Random.Range(spawnRangeMin.x, spawnRangeMax.x);
				particles[i]._position.y = Random.Range(spawnRangeMin.y, spawnRangeMax.y);
				particles[i]._position.z = Random.Range(spawnRangeMin.z, spawnRangeMax.z);
				particles[i].speed.x = Random.Range(speedRangeMin.x, speedRangeMax.x);
				particles[i].speed.y = Random.Range(speedRangeMin.y, speedRangeMax.y);
				particles[i].speed.z = Random.Range(speedRangeMin.z, speedRangeMax.z);
				// Scale starts at 0 so the bubble grows in, and alpha starts at 0 so the first
				// positive opacity writes its colors.
				particles[i]._scale = 0;
				particles[i].scaleTarget = Random.Range(scaleRange.x, scaleRange.y);
				particles[i].opacity = Random.Range(opacityRange.x, opacityRange.y);
				particles[i].opacity_fade = Random.Range(opacityFade.x, opacityFade.y);
				particles[i].alpha = 0;
				// The integer Range excludes its maximum, so variation runs from 0 to 254 and acts
				// as a phase offset for wobble and twinkle.
				particles[i].variation = (byte)Random.Range(0, 255);
			}
		}
		
		float wobble = Time.time % (Mathf.PI * 2) * wobbleSpeed;
		float dt = Time.deltaTime;

		bool firePulse = testPulse && timer.Process();
		//pulse current bubbles
		if(firePulse)
		{
			for (int i = 0; i < activeParticles; ++i)
			{
				particles[i].pulse = new Vector3(Random.Range(pulseRangeMin.x, pulseRangeMax.x), Random.Range(pulseRangeMin.y, pulseRangeMax.y), Random.Range(pulseRangeMin.z, pulseRangeMax.z));
			}
		}

		// go through all particles, update their positions, deactivate those that have expired (opacity == 0)
		for (int i = 0; i < activeParticles; i += 1)
		{
			byte variation = particles[i].variation;
			// x stays within plus or minus wobbleFactor and y stays between 0 and twice
			// wobbleFactor, so the wobble never pushes a bubble downward.
			Vector3 wobbleTransform = new Vector3(Mathf.Sin(wobble + variation) * wobbleFactor,
			                                      (Mathf.Cos(wobble + variation) + 1) * wobbleFactor, 0);
			particles[i]._position += (particles[i].speed + wobbleTransform + particles[i].pulse) * dt;
			particles[i].opacity += particles[i].opacity_fade * dt;
			// Scaling the exponent by dt*60 keeps the decay frame-rate independent: with 0.9,
			// about 0.0018 of the pulse remains after one second.
			particles[i].pulse *= Mathf.Pow(pulseFade, dt * 60);
			// At 60 fps the current scale keeps 75% weight per frame, closing a quarter of the gap
			// to scaleTarget, and is then multiplied by a twinkle factor within 1 ±
			// twinkleAmplitude.
			particles[i]._scale = Mathf.Lerp(particles[i].scaleTarget, particles[i]._scale, Mathf.Pow(0.75f, dt * 60))
										* (Mathf.Sin(wobble * twinkleSpeed + variation + 2) * twinkleAmplitude + 1);

			// Opacity above 1 still gives alpha 255, so with opacity 5 and fade -1 a bubble stays
			// fully opaque for 4 seconds, then fades out over the next second.
			byte newAlpha = (byte)(Mathf.Clamp01(particles[i].opacity) * 255);
			if (newAlpha != particles[i].alpha) {
				particles[i].alpha = newAlpha;
				SetColors(i, new Color32(255, 255, 255, newAlpha));
				if (newAlpha == 0) {
					// Free moves the last active bubble into slot i, and decrementing i makes the
					// loop process that moved bubble in this same frame.
					Free(i--);
				}
			}
		}

		base.Update();
	}
}
