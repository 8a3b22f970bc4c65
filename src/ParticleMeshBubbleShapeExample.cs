/*
 * Spawns bubble particles at a set rate, moves each between a drifting position and a fixed target
 * point, and then fades and frees it. Target points come from the opaque pixels of spawnTexture,
 * sampled once by GenerateSpawnCoords, or from a cosine and sine curve when no points exist.
 * Update first rebuilds the spawn timer if the rate changed and eases lerpValue toward lerpTarget.
 * It then spawns and advances the particles up to activeParticles. lerpValue sets how far
 * particles with opacity above 1 sit toward their targets, and the static spawnerSequence chooses
 * each new target across all instances.
 */
using UnityEngine;
using ScriptLib;

public class ParticleMeshBubbleShapeExample : ParticleMesh<ExampleBubbleShapeParticle>
{
	public Vector3 spawnRangeMin = new Vector3( -1, 1, 0 );
	public Vector3 spawnRangeMax = new Vector3( 1, -1, 0 );
	public Vector3 speedRangeMin = new Vector3( -1, 0.5f, 0 );
	public Vector3 speedRangeMax = new Vector3( 1, 1, 0 );
	public Vector3 pulseRangeMin = new Vector3( -1, -1, 0 );
	public Vector3 pulseRangeMax = new Vector3( 1, 1.5f, 0 );
	public Vector2 scaleRange = new Vector2( 0.0425f, 0.1f );
	public Vector2 opacityRange = new Vector2( 1, 4 );
	public Vector2 opacityFade = new Vector2( -1, -1 );
	public float wobbleFactor = 0.1f;
	public float wobbleSpeed = 6;
	public float pulseFade = 0.9f;
	public float twinkleAmplitude = 0.025f;
	public float twinkleSpeed = 4;
	public float spawnsPerSecond = 200;
	public bool testPulse = false;
	public bool lerpActivate = false;
	public float lerpValue = 0;
	public float lerpSpeed = 1;
	public float lerpTarget = 1;
	public Texture2D spawnTexture;
	public int spawnTexturePoints = 2000;

	/// <summary>
	/// Target points normalized to 0..1 on each axis and later mapped into the spawn rectangle;
	/// null without a texture and empty when no pixel passes the alpha test.
	/// </summary>
	Vector2[] spawnCoords;
	/// <summary>
	/// Drives testPulse: a pulse fires each time Process reports true.
	/// </summary>
	SoftTimer timer;

	void Start ()
	{
		timer = new SoftTimer( 0.5 );
		GenerateSpawnCoords( spawnTexture, spawnTexturePoints );
	}

	public override void OnEnable ()
	{
		base.OnEnable();
	}

	public void GenerateSpawnCoords ( Texture2D spawnTexture, int spawnPointCount )
	{
		if ( spawnTexture == null )
		{
			spawnCoords = null;
			return;
		}

		int spawnCoordAt = 0;

		// Scales pixel indices to 0..1; for a 256-wide texture a column step is 1/256, so column
		// 255 maps to about 0.996.
		Vector2 texturePointResolution = new Vector2( 1.0f / spawnTexture.width, 1.0f / spawnTexture.height );
		// Sized for the case where every pixel is opaque; only the first spawnCoordAt entries get
		// filled.
		Vector2[] textureCoords = new Vector2[ spawnTexture.width * spawnTexture.height ];

		Color32[] texturePixels = spawnTexture.GetPixels32();

		int textureTallAt = spawnTexture.height;
		int textureScanAt = 0;
		// The scan walks the pixel array forward; x counts from the row's start while y counts
		// down. The first pixel read therefore gets (0, height-1), so the rows come out flipped
		// relative to the array.
		while ( textureTallAt-- != 0 )
		{
			int textureWideAt = spawnTexture.width;
			// Pixels with alpha of at least 128 out of 255 count as opaque and become candidate
			// points.
			while ( textureWideAt-- != 0 ) if ( texturePixels[textureScanAt++].a >= 128 )
			{
				textureCoords[ spawnCoordAt ] = new Vector2( spawnTexture.width - 1 - textureWideAt, textureTallAt );
				textureCoords[ spawnCoordAt ].Scale( texturePointResolution );
				spawnCoordAt++;
			}
		}

		// Keeps at most spawnPointCount points; with fewer opaque pixels, every one of them is
		// kept.
		int spawnCount = spawnPointCount < spawnCoordAt ? spawnPointCount : spawnCoordAt;
		spawnCoords = new Vector2[ spawnCount ];

		for ( int i = 0; i < spawnCount; i++ )
		{
			// Takes evenly spaced candidates so the sample covers the whole shape rather than its
			// first rows: with 5000 opaque pixels and 2000 points, i = 1 takes j = floor(2.5) = 2.
			// With no opaque pixel, spawnCount is 0 and this loop never runs.
			int j = Mathf.FloorToInt( (float) i * spawnCoordAt / spawnCount );
			spawnCoords[ i ] = textureCoords[ j ];
		}

		// Four passes of random swaps scatter the order, so consecutive spawns land at scattered
		// points of the shape instead of sweeping across it.
		int shuffleAmount = 4;
		while ( shuffleAmount-- != 0 ) for ( int i = 0; i < spawnCoords.Length; i++ )
		{
			int j = Random.Range( 0, spawnCoords.Length - 1 );

			Vector2 temp = spawnCoords[ i ];
			spawnCoords[ i ] = spawnCoords[ j ];
			spawnCoords[ j ] = temp;
		}
	}

	/// <summary>
	/// Index of the next target point; it is static, so every instance advances the same counter.
	/// </summary>
	static int spawnerSequence = 0;
	/// <summary>
	/// Rate that the current spawnTimer was built for, so a changed spawnsPerSecond rebuilds the
	/// timer.
	/// </summary>
	float spawnsPerSecondLast;
	SoftTimer spawnTimer;

	public override void Update ()
	{
		// A rate of 0 leaves spawnTimer null, which stops spawning; 200 per second gives a 0.005
		// second period.
		if ( spawnTimer == null || spawnsPerSecondLast != spawnsPerSecond )
		{
			spawnTimer = spawnsPerSecond != 0 ? new SoftTimer( 1.0f / spawnsPerSecond ) : null;
			spawnsPerSecondLast = spawnsPerSecond;
		}

		float dt_now = Time.deltaTime;

		// Moves lerpValue toward lerpTarget by lerpSpeed per second and clamps it so it never
		// overshoots; with speed 1 it goes from 0 to 1 in one second.
		if ( lerpActivate )
		{
			if ( lerpValue < lerpTarget )
			{
				lerpValue += lerpSpeed * dt_now;

				if ( lerpValue > lerpTarget )
				{
					lerpValue = lerpTarget;
				}
			}

			if ( lerpValue > lerpTarget )
			{
				lerpValue -= lerpSpeed * dt_now;

				if ( lerpValue < lerpTarget )
				{
					lerpValue = lerpTarget;
				}
			}
		}

		/////////////////////////
		/// Proces the spawner //
		/////////////////////////
		if ( activeParticles != particles.Length && spawnTimer != null && spawnTimer.Process() )
		{
			// Runs once for each tick counted by spawnTimer; a negative index from Alloc means no
			// slot was free, and that spawn is skipped.
			for ( int spawningIterator = spawnTimer.ticks; spawningIterator-- != 0; )
			{
				int i = Alloc();

				if ( i < 0 )
				{
					continue;
				}

				particles[ i ].pos1.x = Random.Range( spawnRangeMin.x, spawnRangeMax.x );
				particles[ i ].pos1.y = Random.Range( spawnRangeMin.y, spawnRangeMax.y );
				particles[ i ].pos1.z = Random.Range( spawnRangeMin.z, spawnRangeMax.z );

				particles[ i ].speed.x = Random.Range( speedRangeMin.x, speedRangeMax.x );
				particles[ i ].speed.y = Random.Range( speedRangeMin.y, speedRangeMax.y );
				particles[ i ].speed.z = Random.Range( speedRangeMin.z, speedRangeMax.z );

				// Scale starts at 0 and grows toward scaleTarget in the update loop; opacity
				// starts in 1..4, and while it stays above 1 the particle is held in formation.
				particles[ i ]._scale = 0;
				particles[ i ].scaleTarget = Random.Range( scaleRange.x, scaleRange.y );
				particles[ i ].opacity = Random.Range( opacityRange.x, opacityRange.y );
				particles[ i ].opacity_fade = Random.Range( opacityFade.x, opacityFade.y );

				particles[ i ].pulse = new Vector3( 0, 0, 0 );
				// A stored alpha of 0 differs from the first computed alpha, which starts near
				// 255, so the first update writes the particle's color.
				particles[ i ].alpha = 0;

				particles[ i ].variation = (byte) Random.Range( 0, 255 );

				if ( spawnCoords != null && spawnCoords.Length != 0 )
				{
					// The sequence is shared, so another instance or fewer points can leave it
					// past this instance's end.
					if ( spawnerSequence >= spawnCoords.Length )
					{
						spawnerSequence = 0;
					}
					// Maps the normalized point into the spawn rectangle; with the defaults, y is
					// 1 at v = 0 and -1 at v = 1.
					particles[ i ].pos2.x = Mathf.Lerp( spawnRangeMin.x, spawnRangeMax.x, spawnCoords[ spawnerSequence ].x );
					particles[ i ].pos2.y = Mathf.Lerp( spawnRangeMin.y, spawnRangeMax.y, spawnCoords[ spawnerSequence ].y );
					particles[ i ].pos2.z = 0;

					if ( ++spawnerSequence >= spawnCoords.Length )
					{
						spawnerSequence = 0;
					}
				}
				else
				{
					// With no texture points the targets follow a closed curve. Each step adds 5.2
					// × 2π / particles.Length radians, so one pass through the particle count
					// winds 5.2 turns. Cos and sin are remapped from -1..1 to 0..1 before they
					// span the spawn rectangle.
					particles[ i ].pos2.x = Mathf.Lerp( spawnRangeMin.x, spawnRangeMax.x, ( Mathf.Cos( spawnerSequence * 5.2f * Mathf.PI * 2 / particles.Length ) * 0.5f + 0.5f ) );
					particles[ i ].pos2.y = Mathf.Lerp( spawnRangeMin.y, spawnRangeMax.y, ( Mathf.Sin( spawnerSequence * 5.2f * Mathf.PI * 2 / particles.Length ) * 0.5f + 0.5f ) );
					particles[ i ].pos2.z = 0;

					if ( ++spawnerSequence >= particles.Length )
					{
						spawnerSequence = 0;
					}
				}
			}
		}

		////////////////////////
		/// Process particles //
		////////////////////////
		float lerpAlpha = Mathf.Cos( lerpValue * Mathf.PI ) * -0.5f + 0.5f;

		// Wraps time to 0..2π before scaling, so the sine arguments stay small as Time.time grows.
		float absoluteWobble = ( Time.time % ( 2 * Mathf.PI ) ) * wobbleSpeed;

		// Fires only when testPulse is on and the half-second timer reports true; each active
		// particle then gets a fresh random push.
		bool testPulseTrigger = testPulse && timer.Process();

		if ( testPulseTrigger ) for ( int i = 0; i < activeParticles; i++ )
		{
			particles[ i ].pulse = new Vector3(
				Random.Range( pulseRangeMin.x, pulseRangeMax.x ),
				Random.Range( pulseRangeMin.y, pulseRangeMax.y ),
				Random.Range( pulseRangeMin.z, pulseRangeMax.z ) );
		}

		for ( int i = 0; i < activeParticles; i++ )
		{
			byte variation = particles[ i ].variation;
			// x swings by ±wobbleFactor while y stays in 0..2 × wobbleFactor, so the wobble always
			// pushes upward on average; the byte variation offsets each particle's phase.
			Vector3 wobbleMomentum = new Vector3(
				Mathf.Sin( absoluteWobble + variation ) * wobbleFactor,
				( Mathf.Cos( absoluteWobble + variation ) + 1 ) * wobbleFactor, 0 );

			// At opacity 1 or below, the particle has left formation and drifts freely by
			// integrating speed, wobble and pulse.
			if ( particles[ i ].opacity <= 1 )
			{
				particles[ i ]._position += ( particles[ i ].speed + wobbleMomentum + particles[ i ].pulse ) * dt_now;
			}
			else
			{
				// lerpAlpha = 0.5 − 0.5·cos(π·lerpValue) eases from 0 to 1, so lerpValue 0.5 gives
				// 0.5. The drift of pos1 shrinks by (1 − lerpAlpha), so fully formed particles
				// stop drifting. Wobble and pulse are added as offsets, not integrated.
				particles[ i ].pos1 += ( particles[ i ].speed + wobbleMomentum + particles[ i ].pulse ) * dt_now * ( 1 - lerpAlpha );

				particles[ i ]._position = Vector3.Lerp( particles[ i ].pos1, particles[ i ].pos2, lerpAlpha ) + wobbleMomentum + particles[ i ].pulse;
			}

			// opacity_fade is a rate per second; with the default −1, a particle starting at
			// opacity 3 holds formation for 2 seconds and then fades out over the next second.
			particles[ i ].opacity += particles[ i ].opacity_fade * dt_now;
			// Decay scaled to frame time: the pulse keeps 0.9 of itself per sixtieth of a second
			// at any frame rate.
			particles[ i ].pulse *= Mathf.Pow( pulseFade, dt_now * 60 );

			// Closes 25% of the gap to scaleTarget per sixtieth of a second, then multiplies by a
			// twinkle factor of 1 ± twinkleAmplitude.
			particles[ i ]._scale = Mathf.Lerp( particles[ i ].scaleTarget, particles[ i ]._scale, Mathf.Pow( 0.75f, dt_now * 60 ) ) * ( Mathf.Sin( absoluteWobble * twinkleSpeed + variation + 2 ) * twinkleAmplitude + 1 );

			byte newAlpha = (byte)( Mathf.Clamp01( particles[ i ].opacity ) * 255 );

			// Colors are pushed to the mesh only when the byte alpha changes.
			if ( newAlpha != particles[ i ].alpha )
			{
				particles[ i ].alpha = newAlpha;
				SetColors( i, new Color32( 255, 255, 255, newAlpha ) );

				if ( newAlpha == 0 )
				{
					// The post-decrement passes i to Free and then steps back, so the loop
					// examines the same index again on its next iteration.
					Free( i-- );
				}
			}
		}

		base.Update();
	}

}
