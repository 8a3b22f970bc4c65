using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This base class handles low level and common behavior of an audio controller. It includes
/// logic for toggling ambient and effects sound settings
/// </summary>
public class AudioController : MonoBehaviour
{
    /// Ambient Members
    /// <summary> The ambient audio source.</summary>
    protected AudioSource ambientSource;
    /// <summary> The ambient mute state.</summary>
    private bool ambientMuted = false;
    /// <summary> The effects mute state.</summary>
    private bool efxMuted = false;

    /// <summary> The ambient mute state.</summary>
    protected bool AmbientMuted
    {
        get { return ambientMuted; }
    }

    /// <summary> The effects mute state.</summary>
    protected bool EfxMuted
    {
        get { return efxMuted; }
    }

    [Header("Play Settings")]

    /// <summary> A lower range for pitch shifting audio source when playing.</summary>
    [SerializeField]
    protected float lowPitchRange = .92f;

    /// <summary> An upper range for pitch shifting audio source when playing.</summary>
    [SerializeField]
    protected float highPitchRange = 1.09f;

    [Header("EFX Pooling")]
    /// <summary> The starting size of the audio source pool.</summary>
    [SerializeField]
    private int startPoolSize = 5;         //The number of starting audio sources	

    /// <summary> The maximum size of the audio source pool.</summary>
    [SerializeField]
    private int maxPoolSize = 10;          //The max number of audio sources	

    /// <summary> The list of available audio sources.</summary>
    protected List<AudioSource> availableAudioSources = new List<AudioSource>();

    /// <summary> The list of active audio sources.</summary>
    protected List<AudioSource> activeAudioSources = new List<AudioSource>();

    /// <summary> The ambient volume.</summary>
    private float ambientVolume = 1.0f;

    /// <summary> The effects volume.</summary>
    private float efxVolume = 1.0f;

    /// <summary> Creates the ambient audio source and the starting audio source pool.</summary>
    public virtual void Awake()
	{
        // initialize ambient source
        ambientSource = gameObject.AddComponent<AudioSource>();
        // The ambient source is separate from the effects pool and is never handed out by
        // GetSource.
        ambientSource.loop = true;
        UpdateVolume();

        // initialize audio source pool
        InitPool();
	}

    /// <summary> Populates the starting audio source pool.</summary>
    private void InitPool()
    {
        // Pooled sources are components on this GameObject and start disabled. Effects volume is
        // applied to them when they are created.
        while(availableAudioSources.Count < startPoolSize)
        {
            AddSource(false);
        }
    }

    /// <summary>
    /// Adds a source to the list of active or available audio sources.
    /// </summary>
    /// <param name="_isActive">If true, add to active sources, otherwise add to available sources</param>
    private void AddSource(bool _isActive)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.enabled = false;
        source.playOnAwake = false;
        source.volume = efxVolume;

        if(_isActive)
        {
            activeAudioSources.Add(source);
        }
        else
        {
            availableAudioSources.Add(source);
        }
    }

    /// <summary>
    /// Retrieves an available source and returns it to the game object requesting it. Also
    /// adds the source to a list of active sources.
    /// </summary>
    /// <returns> The source requested. AudioController will retrieve new sources on an as-needed basis.</returns>
    public virtual AudioSource GetSource()
    {
        // Reuses a free source first. New sources are added only while the total stays under
        // maxPoolSize, and after that callers get null.
        if(availableAudioSources.Count > 0)
        {
            activeAudioSources.Add(availableAudioSources[0]);
            availableAudioSources.RemoveAt(0);
            return activeAudioSources[activeAudioSources.Count - 1];
        }
        else
        {
            if(availableAudioSources.Count + activeAudioSources.Count < maxPoolSize)
            {
                AddSource(true);
                return activeAudioSources[activeAudioSources.Count - 1];
            }
        }

        return null;
    }

    /// <summary>
    /// Stops the source, resets it and moves it from the list of active sources back to the available sources.
    /// </summary>
    /// <param name="source"> The AudioSource instance to return.</param>
    public virtual void ReturnSource(AudioSource source)
    {
        // Ignores sources not in the active list, so calling it twice or passing an outside source
        // does nothing.
        if(activeAudioSources.Contains(source))
        {
            source.Stop();
            source.enabled = false;
            source.pitch = 1.0f;
            activeAudioSources.Remove(source);
            availableAudioSources.Add(source);
        }
    }

    /// <summary>
    /// Returns a currently active audio source once it is finished playing.
    /// </summary>
    /// <param name="source"></param>
    protected virtual void ReturnOnComplete(AudioSource source)
    {
        // Must be called after Play, because a source that is not playing is never scheduled for
        // return and stays active.
        if(activeAudioSources.Contains(source) && source.isPlaying)
        {
            StartCoroutine(ReturnOnCompleteRoutine(source));
        }
    }

    /// <summary>
    /// Routine for returning an active audio source on complete.
    /// </summary>
    /// <param name="source"></param>
    /// <returns></returns>
    private IEnumerator ReturnOnCompleteRoutine(AudioSource source)
    {
        // Counts down clip.length with scaled frame time. Pitch shifts and time scale change real
        // playback time, so the return can come before or after the sound ends.
        float duration = source.clip.length;
        while(duration > 0)
        {
            // Stops waiting if StopClip or ReturnSource already returned the source, so it is not
            // returned twice.
            if(!activeAudioSources.Contains(source))
            {
                // sound was stopped early
                break;
            }

            duration -= Time.deltaTime;
            yield return null;
        }
        if(activeAudioSources.Contains(source))
        {
            ReturnSource(source);
        }
    }

    /// <summary> Ambient enabled callback.</summary>
    private void OnAmbientEnabledUpdated(bool enabled)
    {
        // Map booleans
        MuteAmbient(!enabled);
    }

    /// <summary> EFX enabled callback.</summary>
    private void OnEffectsEnabledUpdated(bool enabled)
    {
        // Map booleans 
        MuteEfx(!enabled);
    }

    /// <summary> Toggles ambient sound mute.</summary>
    /// <param name="_mute"> True to mute.</param>
    public void MuteAmbient(bool _mute)
    {
        Debug.LogFormat("Setting ambient mute to {0}", _mute);
        if(ambientSource != null)
        {
            ambientMuted = _mute;

            // Mute writes volume 0. Unmute restores ambientVolume, which SetAmbientVolume can
            // change while muted.
            if(_mute)
            {
                ambientSource.volume = 0;
            }
            else
            {
                ambientSource.volume = ambientVolume;
            }
        }
    }

    /// <summary> Toggles audio effect mute.</summary>
    /// <param name="_mute"> True to mute.</param>
    public void MuteEfx(bool _mute)
    {
        Debug.LogFormat("Setting efx mute to {0}", _mute);
        // Effects mute only blocks new plays. Sounds already playing keep their volume.
        efxMuted = _mute;
    }

    /// <summary>
    /// Updates the audio source volumes based on member variables. This is for internal use only.
    /// </summary>
    public void UpdateVolume()
    {
        if (ambientSource != null)
        {
            ambientSource.volume = ambientVolume;
        }

        for (int i = 0; i < availableAudioSources.Count; ++i)
        {
            availableAudioSources[i].volume = efxVolume;
        }

        for (int i = 0; i < activeAudioSources.Count; ++i)
        {
            activeAudioSources[i].volume = efxVolume;
        }
    }

    /// <summary>
    /// Stops the current ambient audio source from playing and starts a new audio source with the provided clip.
    /// </summary>
    /// <param name="clip"> The audio clip to assign to the ambient audio source</param>
	public virtual void SetAmbientClip(AudioClip clip)
    {
        if(ambientSource != null)
        {
            ambientSource.Stop();
            ambientSource.clip = clip;
            ambientSource.enabled = true;
            ambientSource.Play();
            ambientSource.loop = true;
        }
    }

    /// <summary>
    /// Plays an audio clip selected at random from the provided set of clips without pitch shifting.
    /// </summary>
    /// <param name="clips"> An array of AudioClip objects to randomly select and play.</param>
    public virtual void PlayStrait(params AudioClip[] clips)
    {
        if(!efxMuted)
        {
            AudioSource source = GetSource();
            if(source != null)
            {
                // clips must be non-empty. The int overload of Random.Range excludes its upper
                // bound, so every index is valid.
                source.clip = clips[Random.Range(0, clips.Length)];
                source.enabled = true;
                source.Play();
                source.loop = false;
                ReturnOnComplete(source);
            }
        }
    }

    /// <summary>
    /// Plays an audio source at random from the provided set of clips and adds a random pitch shift to the 
    /// clip based on range settings on the AudioController component.
    /// </summary>
    /// <param name="clips"> An arraw of AudioClip objects to randomly select and play.</param>
    public virtual void PlayRandom(params AudioClip[] clips)
    {
        if (!efxMuted)
        {
            AudioSource source = GetSource();
            if (source != null)
            {
                // The pitch stays set until ReturnSource resets it to 1.
                source.pitch = Random.Range(lowPitchRange, highPitchRange);
                source.clip = clips[Random.Range(0, clips.Length)];
                source.enabled = true;
                source.Play();
                source.loop = false;
                ReturnOnComplete(source);
            }
        }
    }

    /// <summary>
    /// Immediately stops any audio sources playing the matching clip.
    /// </summary>
    /// <param name="clip"> The AudioClip to stop.</param>
    public virtual void StopClip(AudioClip clip)
    {
        // Return all sources with the matching clip
        List<AudioSource> toReturn = new List<AudioSource>();
        // Matching sources are collected first because ReturnSource removes items from
        // activeAudioSources, and removing during the foreach would throw.
        foreach(AudioSource source in activeAudioSources)
        {
            if(source.clip == clip)
            {
                toReturn.Add(source);
            }
        }

        foreach(AudioSource source in toReturn)
        {
            ReturnSource(source);
        }
    }

    /// <summary>
    /// Sets the volume of all effect audio sources.
    /// </summary>
    /// <param name="volume"> The new volume</param>
    public virtual void SetEffectsVolume(float volume)
    {
        efxVolume = volume;

        foreach(AudioSource source in activeAudioSources)
        {
            source.volume = volume;
        }
        foreach(AudioSource source in availableAudioSources)
        {
            source.volume = volume;
        }
    }

    /// <summary>
    /// Sets the volume of the ambient sound audio source.
    /// </summary>
    /// <param name="volume"> The new volume</param>
    public virtual void SetAmbientVolume(float volume)
    {
        ambientVolume = volume;
        if(ambientSource && !ambientMuted)
        {
            ambientSource.volume = volume;
        }
    }
}
