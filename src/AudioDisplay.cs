/*
 * Draws three one-row R8 textures from microphone audio, or from a fixed clip: an amplitude strip,
 * a waveform strip and a spectrum strip, each shown through its own RawImage material. OnEnable
 * builds the textures in InitBuffers first, then either starts recording with GoLive or, when
 * goLiveOnEnable is off, draws displayClip once. While live, Update watches the microphone write
 * position for wrap-around, raises OnBufferCheckpoint, and redraws all three strips from the
 * shared audioClip. Each Update*Preview method draws nothing unless its RawImage, texture and byte
 * buffer all exist, and all three read audioClip, so it must be set before they run.
 */
using System;
using ScriptLib;
using UnityEngine;
using UnityEngine.UI;

public class AudioDisplay : MonoBehaviour
{
	public string micName;
	public AudioClip displayClip;
	[HideInInspector]
	public AudioClip audioClip;

	// control
	public int bufferSeconds = 1;
	public int sampleRate = 48000;
	private bool live;
	public bool goLiveOnEnable = true;
	
	// amplitude meter
	public bool ampScrolling = true;
	public int ampTextureSize = 1024;
	public int ampScrollingScaledown = 32; // scales down source buffer before producing amplitude array
	private Texture2D ampTexture;
	private byte[] ampTextureBuffer;
	private AudioBuffer ampBuffer = new AudioBuffer(0, 48000, 1);

	// waveform
	public bool waveScrolling = true;
	public int waveTextureSize = 512;
	public int waveDisplayFrequency = 48000;
	public bool waveTriggerSync = true;
	public int waveTriggerRange = 128;
	private Texture2D waveTexture;
	private byte[] waveTextureBuffer;
	private AudioBuffer waveBuffer = new AudioBuffer(0, 48000, 1);
	
	// spectrum display
	public int spectrumWindowSizePo2 = 12; // two to the power of, as in sample buffer length will be two to the power of the window size
	/// <summary>
	/// Recomputed by InitBuffers as 2^(spectrumWindowSizePo2 - 2), giving one texel per FFT output
	/// value.
	/// </summary>
	private int spectrumTextureSize = 1024;
	private Texture2D spectrumTexture;
	private byte[] spectrumTextureBuffer;
	private AudioBuffer spectrumBuffer = new AudioBuffer(0, 48000, 1);

	// raw image targets
	public RawImage amplitudeRawImage;
	public RawImage waveRawImage;
	public RawImage spectrumRawImage;
	public float ampAmp = 1;
	public float waveAmp = 1;
	public float spectrumAmp = 100;
	public bool ampNormalize;
	public bool waveNormalize;
	public bool spectrumNormalize;
	public bool loopMode;
	/// <summary>
	/// Last write position in seconds, stored by Update; a smaller value on the next frame means
	/// the recording wrapped.
	/// </summary>
	float lastCheckpointCheck;

	// update stuff with current microphone audio
	void UpdateAmpPreview()
	{
		if (amplitudeRawImage != null && ampTexture != null && ampTextureBuffer != null)
		{
			// fill buffer
			if (ampScrolling)
			{
				// The window ends at the current write position and spans ampTextureSize ×
				// ampScrollingScaledown samples, and the loop wraps a negative start back from the
				// clip end. With 1024 × 32 = 32768 samples in a 48000-sample clip and the position
				// at 1000, the start is 1000 − 32768 = −31768, which wraps to 16232.
				int startPos = Microphone.GetPosition(micName) % audioClip.samples - ampTextureSize * ampScrollingScaledown;
				while (startPos < 0)
				{
					startPos += audioClip.samples;
				}
				ampBuffer.FillFromAudioClip(audioClip, startPos, ampTextureSize * ampScrollingScaledown);
			}
			else
			{
				// fill entire buffer, use all points
				ampBuffer.FillFromAudioClip(audioClip);
			}
			ampBuffer.DownMixToMono();
			// In scrolling mode each amplitude covers ampScrollingScaledown samples; otherwise the
			// whole clip is split over the texels, for example 48000 / 1024 = 46 samples each.
			float[] amplitudes = ampBuffer.GenerateAmplitudesFast(ampScrolling ? ampScrollingScaledown : ampBuffer.GetSampleCount() / ampTextureSize);
			float ampScale = ampAmp;
			// Normalization divides by the largest amplitude so that it maps to full brightness;
			// an all-zero maximum leaves ampAmp unchanged.
			if (ampNormalize)
			{
				float max = amplitudes[0];
				for (int i = 1; i < amplitudes.Length; i++)
				{
					max = Mathf.Max(max, amplitudes[i]);
				}
				if (max != 0)
				{
					ampScale /= max;
				}
			}
			// Copies only as many values as both arrays hold, scaling each one, clamping it to
			// 0..1 and storing it as 0..255.
			for (int i = ampTextureBuffer.Length < amplitudes.Length ? ampTextureBuffer.Length : amplitudes.Length, j = 0; i-- != 0; j++)
			{
				ampTextureBuffer[j] = (byte)(Mathf.Clamp01(amplitudes[j] * ampScale) * 255);
			}
			if (!ampScrolling && live)
			{
				// draw marker for current position
				int samplePos = (Microphone.GetPosition(micName) % audioClip.samples) / (ampBuffer.GetSampleCount() / ampTextureSize);

				// Marks the write position with up to four full-brightness texels and stops at the
				// texture end; the divisor is the same one used for the amplitudes, so the marker
				// lines up with them.
				for (int i = 4; samplePos < ampTextureBuffer.Length && i-- > 0; samplePos++)
				{
					ampTextureBuffer[samplePos] = 255;
				}
			}

			// update & apply
			ampTexture.LoadRawTextureData(ampTextureBuffer);
			ampTexture.Apply();
		}
	}
	void UpdateWavePreview()
	{
		if (waveRawImage != null && waveTexture != null && waveTextureBuffer != null)
		{
			int scanOffset = 0;
			float[] samples;
			if (waveScrolling)
			{
				// The window is the texel count, plus the trigger range when syncing, scaled by
				// clip rate over display rate and rounded up. At 48000 Hz for both and 512 + 128
				// texels, this is ceil(640 × 48000 / 48000) = 640 samples.
				int requiredSamples = (int)Math.Floor(((double)(waveTriggerSync ? waveTextureSize + waveTriggerRange : waveTextureSize) * audioClip.frequency + waveDisplayFrequency - 1) / waveDisplayFrequency);
				int startPos = Microphone.GetPosition(micName) % audioClip.samples - requiredSamples;
				while (startPos < 0)
				{
					startPos += audioClip.samples;
				}
				waveBuffer.FillFromAudioClip(audioClip, startPos, requiredSamples);
				waveBuffer.DownMixToMono();
				waveBuffer.QuickResample(waveDisplayFrequency);
				samples = waveBuffer.GetSamples();
				// Searches the first waveTriggerRange samples for a negative sample and then for
				// the next positive one, so drawing starts at a rising zero crossing and the trace
				// holds still between frames; the extra trigger-range samples were fetched for
				// this search. If either search runs out of range, the offset falls back to 0.
				if (waveTriggerSync)
				{
					while (scanOffset < waveTriggerRange)
					{
						if (samples[scanOffset++] < 0)
						{
							break;
						}
					}
					while (scanOffset < waveTriggerRange)
					{
						if (samples[scanOffset++] > 0)
						{
							// Steps back so that scanOffset points at the positive sample itself
							// rather than past it.
							scanOffset--;
							break;
						}
					}
					if (scanOffset == waveTriggerRange)
					{
						scanOffset = 0;
					}
				}
			}
			else
			{
				// Passed to QuickResample in the place that waveDisplayFrequency takes in the
				// scrolling branch: the texel count times clip rate over clip length, rounded up.
				// A 48000-sample clip at 48000 Hz with 512 texels gives 512.
				int requiredSamples = (int)Math.Floor(((double)waveTextureSize * audioClip.frequency + audioClip.samples - 1) / audioClip.samples);
				waveBuffer.FillFromAudioClip(audioClip);
				waveBuffer.DownMixToMono();
				waveBuffer.QuickResample(requiredSamples);
				samples = waveBuffer.GetSamples();
			}
			// Half gain plus the 0.5 offset below maps −1..1 to 0..1, so silence becomes texel 128
			// and, at waveAmp 1, a ±1 sample reaches 0 or 255.
			float ampScale = waveAmp * 0.5f;
			if (waveNormalize)
			{
				float max = samples[0];
				for (int i = 1; i < samples.Length; i++)
				{
					max = Mathf.Max(max, samples[i]);
				}
				if (max != 0)
				{
					ampScale /= max;
				}
			}
			// Reading starts at scanOffset so that the trigger point lands in texel 0.
			for (int i = waveTextureBuffer.Length < samples.Length ? waveTextureBuffer.Length : samples.Length, j = 0, s = scanOffset; i-- != 0; j++)
			{
				waveTextureBuffer[j] = (byte)(Mathf.Clamp01(samples[s++] * ampScale + 0.5f) * 255);
			}

			// update & apply
			waveTexture.LoadRawTextureData(waveTextureBuffer);
			waveTexture.Apply();
		}
	}
	void UpdateSpectrumPreview()
	{
		if (spectrumRawImage != null && spectrumTexture != null && spectrumTextureBuffer != null)
		{
			// fill buffer
			int startPos = Microphone.GetPosition(micName) % audioClip.samples - spectrumTextureSize * 4;
			while (startPos < 0)
			{
				startPos += audioClip.samples;
			}
			spectrumBuffer.FillFromAudioClip(audioClip, startPos, spectrumTextureSize * 4);
			spectrumBuffer.DownMixToMono();
			// A new transform, with new tables, is built on every call.
			FastFourierTransform fft = new FastFourierTransform(spectrumWindowSizePo2);
			float[] spectrum = fft.Calculate(spectrumBuffer.GetSamples(), 0);
			float ampScale = spectrumAmp;
			// Each bin is multiplied by sqrt(i / spectrum.Length), which raises higher bins and
			// zeroes bin 0; with 1024 bins, bin 256 is scaled by 16 / 32 = 0.5.
			float orthogonalizer = 1 / Mathf.Sqrt(spectrum.Length);
			for (int i = 0; i < spectrum.Length; i++)
			{
				spectrum[i] *= Mathf.Sqrt(i) * orthogonalizer;
			}
			if (spectrumNormalize)
			{
				float max = spectrum[0];
				for (int i = 1; i < spectrum.Length; i++)
				{
					max = Mathf.Max(max, spectrum[i]);
				}
				if (max != 0)
				{
					ampScale /= max;
				}
			}
			for (int i = spectrumTextureBuffer.Length < spectrum.Length ? spectrumTextureBuffer.Length : spectrum.Length, j = 0; i-- != 0; j++)
			{
				spectrumTextureBuffer[j] = (byte)(Mathf.Clamp01(spectrum[j] * ampScale) * 255);
			}

			// update & apply
			spectrumTexture.LoadRawTextureData(spectrumTextureBuffer);
			spectrumTexture.Apply();
		}
	}
	
	/// <summary>
	/// Uploads wave_data into a one-row R8 texture and binds it to a copy of the image's material.
	/// tex and mat are created on first use and handed back through ref, so callers keep them
	/// between calls; any exception is logged, not thrown.
	/// </summary>
	public static void DrawWave(RawImage raw_image, byte[] wave_data, ref Texture2D tex, ref Material mat)
	{
		try
		{
			if (raw_image == null)
			{
				return;
			}
			if (tex == null)
			{
				tex = new Texture2D(wave_data.Length, 1, TextureFormat.R8, false);
				tex.wrapMode = TextureWrapMode.Clamp;
			}
			tex.LoadRawTextureData(wave_data);
			tex.Apply();
			if (mat == null)
			{
				mat = Instantiate(raw_image.material);
				mat.mainTexture = tex;
				raw_image.material = mat;
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	// init/free buffers
	void InitBuffers()
	{
		// The window size is clamped to at least 2 so the shift below is never negative; 12 gives
		// 1 << 10 = 1024 texels.
		if (spectrumWindowSizePo2 < 2)
		{
			spectrumWindowSizePo2 = 2;
		}
		spectrumTextureSize = 1 << (spectrumWindowSizePo2 - 2);

		// A strip gets a texture only when its RawImage is set, otherwise its fields stay null and
		// its update method skips it. The material is instantiated so that setting mainTexture
		// changes a copy instead of the shared material asset.
		if (amplitudeRawImage != null)
		{
			ampTextureBuffer = new byte[ampTextureSize];
			ampTexture = new Texture2D(ampTextureSize, 1, TextureFormat.R8, false);
			ampTexture.wrapMode = TextureWrapMode.Clamp;
			ampTexture.LoadRawTextureData(ampTextureBuffer);
			ampTexture.Apply();
			amplitudeRawImage.material = Instantiate(amplitudeRawImage.material);
			amplitudeRawImage.material.mainTexture = ampTexture;
		}
		else
		{
			ampTextureBuffer = null;
			ampTexture = null;
		}

		if (waveRawImage != null)
		{
			waveTextureBuffer = new byte[waveTextureSize];
			// The waveform starts at 128, the mid level that stands for silence.
			for (int i = 0; i < waveTextureSize; i++)
			{
				waveTextureBuffer[i] = 128;
			}
			waveTexture = new Texture2D(waveTextureSize, 1, TextureFormat.R8, false);
			waveTexture.wrapMode = TextureWrapMode.Clamp;
			waveTexture.LoadRawTextureData(waveTextureBuffer);
			waveTexture.Apply();
			waveRawImage.material = Instantiate(waveRawImage.material);
			waveRawImage.material.mainTexture = waveTexture;
		}
		else
		{
			waveTextureBuffer = null;
			waveTexture = null;
		}

		if (spectrumRawImage != null)
		{
			spectrumTextureBuffer = new byte[spectrumTextureSize];
			spectrumTexture = new Texture2D(spectrumTextureSize, 1, TextureFormat.R8, false);
			spectrumTexture.wrapMode = TextureWrapMode.Clamp;
			spectrumTexture.LoadRawTextureData(spectrumTextureBuffer);
			spectrumTexture.Apply();
			spectrumRawImage.material = Instantiate(spectrumRawImage.material);
			spectrumRawImage.material.mainTexture = spectrumTexture;
		}
		else
		{
			spectrumTextureBuffer = null;
			spectrumTexture = null;
		}
	}
	void FreeBuffers()
	{
		// Once the fields are nulled, the update methods draw nothing until InitBuffers runs
		// again.
		Destroy(ampTexture);
		Destroy(waveTexture);
		Destroy(spectrumTexture);
		ampTextureBuffer = null;
		ampTexture = null;
		waveTextureBuffer = null;
		waveTexture = null;
		spectrumTextureBuffer = null;
		spectrumTexture = null;
	}

	// Use this for initialization
	public virtual void Start()
	{
	}

	public void GoLive()
	{
		// The live flag stops the microphone from being started twice; lastCheckpointCheck is
		// reset so the first Update does not see a wrap.
		if (!live)
		{
			lastCheckpointCheck = 0;
			// Microphone.Start returns the clip the device records into, bufferSeconds long at
			// sampleRate, looping when loopMode is set.
			audioClip = Microphone.Start(micName, loopMode, bufferSeconds, sampleRate);
			live = true;
		}
	}
	public void StopLive()
	{
		if (live)
		{
			Microphone.End(micName);
			live = false;
		}
	}

	public virtual void OnEnable()
	{
		// Textures must exist before any preview draws; live is cleared so that GoLive always
		// starts recording here.
		InitBuffers();
		live = false;
		if (goLiveOnEnable)
		{
			GoLive();
		}
		else
		{
			// A static clip is drawn only once, here, because Update redraws only while live.
			if (displayClip != null)
			{
				audioClip = displayClip;
				UpdateAmpPreview();
				UpdateWavePreview();
				UpdateSpectrumPreview();
			}
		}
	}
	public virtual void OnDisable()
	{
		FreeBuffers();
		StopLive();
	}

	/// <summary>
	/// Hook for subclasses, called by Update each time the recording position wraps or reaches the
	/// clip end; the argument is always 0.
	/// </summary>
	public virtual void OnBufferCheckpoint(float checkpoint)
	{
	}

	// Update is called once per frame
	public virtual void Update()
	{
		if (live && audioClip != null)
		{
			int mpos = Microphone.GetPosition(micName);
			float cp_check = (float)(mpos % audioClip.samples) / audioClip.frequency;
			// A position lower than the last frame's means the looping recording wrapped; at 48000
			// Hz, moving from 0.98 s to sample 960 (0.02 s) counts as a crossing. Without
			// loopMode, recording stops after the callback.
			if (cp_check < lastCheckpointCheck || mpos >= audioClip.samples)
			{
				// cross
				OnBufferCheckpoint(0);
				if (!loopMode)
				{
					StopLive();
				}
			}
			lastCheckpointCheck = cp_check;

			UpdateAmpPreview();
			UpdateWavePreview();
			UpdateSpectrumPreview();
		}
	}
}
