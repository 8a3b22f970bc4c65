// Stand-in for Unity's audio and video: AudioClip holds real sample data, AudioSource plays on
// engine time (isPlaying until the clip has played at its pitch), Microphone fills its clip frame
// by frame from the signal the host supplies, and VideoPlayer plays a clip for its length. No
// sound is made. Only the members the scripts call, plus the host's setters.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0 : (float)samples / frequency; } }
        AudioClip() { }
        internal override void AfterCloneObject() { data = (float[])data.Clone(); }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        /// <summary>Reads data.Length values from frame offsetSamples, wrapping round the clip's end.</summary>
        public bool GetData(float[] values, int offsetSamples)
        {
            if (data.Length == 0) return false;
            int at = ((offsetSamples * channels) % data.Length + data.Length) % data.Length;
            for (int i = 0; i < values.Length; i++) values[i] = data[(at + i) % data.Length];
            return true;
        }
        public bool SetData(float[] values, int offsetSamples)
        {
            if (data.Length == 0) return false;
            int at = ((offsetSamples * channels) % data.Length + data.Length) % data.Length;
            for (int i = 0; i < values.Length && i < data.Length; i++) data[(at + i) % data.Length] = values[i];
            return true;
        }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        public bool playOnAwake = true;
        bool playing;
        float startedAt;

        /// <summary>From Play until the clip has played at its pitch, or until Stop when looping.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null || !isActiveAndEnabled) return false;
                if (loop) return true;
                return Time.time - startedAt < clip.length / Math.Max(1e-4f, Math.Abs(pitch));
            }
        }

        void OnEnable() { if (playOnAwake && clip != null && !playing) Play(); }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = clip != null;
            startedAt = Time.time;
        }
        public void Stop() { playing = false; }
    }

    /// <summary>The microphone hears the signal the host supplies (silence when none).</summary>
    public static class Microphone
    {
        static float[] signal;
        static int signalFrequency = 48000;
        static AudioClip recording;
        static bool looping;
        static double position;
        static int signalAt;

        /// <summary>The host's side: what the microphone hears from now on, mono, looped.</summary>
        public static void SetSignal(float[] mono, int frequency)
        {
            signal = mono;
            signalFrequency = frequency;
            signalAt = 0;
        }


        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            looping = loop;
            position = 0;
            return recording;
        }
        public static void End(string deviceName) { recording = null; }
        public static int GetPosition(string deviceName) { return recording == null ? 0 : (int)position; }

        static Microphone() { Engine.FrameEnded += Fill; Engine.Resetting += () => { recording = null; signal = null; }; }

        /// <summary>Each frame writes a frame's worth of the signal, resampled to the clip's rate.</summary>
        static void Fill()
        {
            if (recording == null) return;
            int count = (int)Math.Round(recording.frequency * Time.deltaTime);
            var chunk = new float[count];
            for (int i = 0; i < count; i++)
            {
                if (signal != null && signal.Length > 0)
                {
                    long src = (long)signalAt * signalFrequency / recording.frequency;
                    chunk[i] = signal[src % signal.Length];
                }
                signalAt++;
            }
            int at = (int)position;
            if (!looping)
            {
                count = Math.Min(count, recording.samples - at);
                if (count <= 0) { recording = null; return; }
                Array.Resize(ref chunk, count);
            }
            recording.SetData(chunk, at % recording.samples);
            position += count;
            if (looping) position %= recording.samples;
        }
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length;
        public VideoClip(string name, double length) { this.name = name; this.length = length; }
        VideoClip() { }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip;
        public string url = "";
        public RenderTexture targetTexture;
        float[] directVolume = { 1, 1, 1, 1, 1, 1, 1, 1 };
        AudioSource[] targetSources = new AudioSource[8];
        bool playing;
        float startedAt;
        internal override void AfterClone() { directVolume = (float[])directVolume.Clone(); targetSources = new AudioSource[8]; }

        /// <summary>From Play for the clip's length (a url plays until Stop).</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || !isActiveAndEnabled) return false;
                return clip == null || Time.time - startedAt < clip.length;
            }
        }
        public void Play() { playing = clip != null || !string.IsNullOrEmpty(url); startedAt = Time.time; }
        public void Stop() { playing = false; }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { targetSources[trackIndex] = source; }
        public AudioSource GetTargetAudioSource(ushort trackIndex) { return targetSources[trackIndex]; }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { directVolume[trackIndex] = volume; }
        public float GetDirectAudioVolume(ushort trackIndex) { return directVolume[trackIndex]; }
    }
}
