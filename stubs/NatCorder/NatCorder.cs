// Stand-in for the video recorder (NatCorderU). There is no renderer or encoder here: a recording
// counts the frames it would take from the camera, and StopRecording writes a file in
// persistentDataPath holding that count and the frame size, then calls back with "file://" + its
// path. Only the members the scripts call.
using System;
using System.IO;
using UnityEngine;

namespace NatCorderU.Core
{
    public delegate void VideoCallback(string path);

    public struct Configuration
    {
        public int width, height;
        public Configuration(int width, int height) { this.width = width; this.height = height; }
        /// <summary>The screen's size.</summary>
        public static Configuration Screen { get { return new Configuration(UnityEngine.Screen.width, UnityEngine.Screen.height); } }
    }

    public static class Replay
    {
        static VideoCallback callback;
        static Configuration config;
        static int frames;
        static Camera source;

        static Replay() { Engine.FrameEnded += () => { if (IsRecording && source != null && source.isActiveAndEnabled) frames++; }; }

        public static bool IsRecording { get; private set; }

        public static void StartRecording(Camera camera, Configuration configuration, VideoCallback videoCallback, AudioListener audioSource = null)
        {
            if (IsRecording) { Debug.LogError("NatCorder: already recording"); return; }
            source = camera; config = configuration; callback = videoCallback; frames = 0;
            IsRecording = true;
        }

        public static void StopRecording()
        {
            if (!IsRecording) return;
            IsRecording = false;
            var path = Path.Combine(Application.persistentDataPath, "recording_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") + ".mp4");
            File.WriteAllText(path, string.Format("frames={0}\nwidth={1}\nheight={2}\n", frames, config.width, config.height));
            callback?.Invoke("file://" + path);
        }
    }
}
