/*
 * Single-instance audio controller that swaps the ambient track, crossfading to a second source
 * when the current one is playing. Awake keeps the first instance and destroys any later
 * GameObject before base setup, and OnDestroy clears the static reference.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_AudioController : AudioController
{
	public static UI_AudioController instance;
	internal static UI_AudioController Instance { get { return instance; } }

	public override void Awake()
	{
		if(instance != null)
		{
			DestroyImmediate(gameObject);
			return;
		}
		instance = this;
		base.Awake();
	}

	private void OnDestroy()
	{
		if(instance == this)
			instance = null;
	}

	public void SwapAmbient(AudioClip _clip, bool oneShot = false)
	{
		// A request for the clip already set is ignored, so a playing track is not restarted.
		if(ambientSource.clip != _clip)
		{
			StartCoroutine(SwapAmbientRoutine(_clip, oneShot));
		}
	}
	public void SetAmbient(AudioClip _clip)
	{
		ambientSource.Stop();
		ambientSource.clip = _clip;
		ambientSource.Play();
	}
	IEnumerator SwapAmbientRoutine(AudioClip _clip, bool oneShot)
	{
		if (!AmbientMuted)
		{
			if (ambientSource.isPlaying)
			{
				AudioSource newAmbient = GetSource();
				if (newAmbient != null)
				{
					newAmbient.clip = _clip;
					newAmbient.loop = true;
					newAmbient.enabled = true;
					newAmbient.volume = 0;
					newAmbient.Play();

					// The fade runs about one second: count falls by deltaTime each frame, the old
					// volume follows count and the new one 1 − count, about 60 frames at 60 fps.
					float count = 1;
					while (count > 0)
					{

						ambientSource.volume = count;
						newAmbient.volume = 1 - count;

						count -= Time.deltaTime;
						yield return null;
					}
					newAmbient.volume = 1;
					ambientSource.volume = 1;
					ambientSource.loop = false;

					// The new source takes the old one's place in activeAudioSources before the
					// old source goes to ReturnSource and the field switches over.
					activeAudioSources.Remove(newAmbient);
					activeAudioSources.Add(ambientSource);
					ReturnSource(ambientSource);

					ambientSource = newAmbient;
				}
				else
				{
					ambientSource.clip = _clip;
					ambientSource.Play();
				}

			}
			else
			{
				ambientSource.clip = _clip;
				ambientSource.Play();
			}
			ambientSource.loop = !oneShot;
		}
		else
		{
			// While muted, the clip is only stored, not played.
			ambientSource.clip = _clip;
		}
		yield return null;
	}
}
