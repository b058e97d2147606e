// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener) and the microphone device. Nothing is
// heard: a source only keeps time while it plays, and the microphone records a silent clip.
using System;
using System.IO;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0 : (float)samples / frequency; } }

        /// <summary>
        /// The 3D and stream flags are ignored here, whereas Unity uses them to make a positional
        /// or a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        /// <summary>Reads a PCM WAV file (16-bit).</summary>
        internal static AudioClip FromWav(string path)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                reader.ReadBytes(12);
                int channels = 1, frequency = 44100, bits = 16;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        reader.ReadInt16();
                        channels = reader.ReadInt16();
                        frequency = reader.ReadInt32();
                        reader.ReadBytes(6);
                        bits = reader.ReadInt16();
                        reader.ReadBytes(size - 16);
                    }
                    else if (id == "data")
                    {
                        int count = size / (bits / 8);
                        var clip = Create(Path.GetFileNameWithoutExtension(path), count / channels, channels, frequency, false, false);
                        clip.data = new float[count];
                        for (int i = 0; i < count; i++) clip.data[i] = reader.ReadInt16() / 32768f;
                        return clip;
                    }
                    else reader.ReadBytes(size);
                }
            }
            return null;
        }

        public bool GetData(float[] target, int offsetSamples)
        {
            for (int i = 0; i < target.Length; i++)
            {
                int j = offsetSamples * channels + i;
                target[i] = data != null && j < data.Length ? data[j] : 0f;
            }
            return true;
        }

        public bool SetData(float[] source, int offsetSamples)
        {
            if (data == null) data = new float[samples * channels];
            Array.Copy(source, 0, data, offsetSamples * channels, Math.Min(source.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    /// <summary>Time runs while playing; a clip that is not looped stops at its length; a disabled source does not play.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool mute;
        public bool playOnAwake = true;
        public bool ignoreListenerVolume;
        private bool playing;
        private float startedAt;
        private float startTime;

        private float Elapsed { get { return startTime + (Time.realtimeSinceStartup - startedAt); } }

        public bool isPlaying
        {
            get
            {
                if (playing && clip != null && !loop && Elapsed >= clip.length) { playing = false; startTime = 0; }
                return playing;
            }
        }

        public float time
        {
            get
            {
                if (!isPlaying) return startTime;
                return loop && clip.length > 0 ? Elapsed % clip.length : Elapsed;
            }
            set
            {
                startTime = clip == null ? 0 : Math.Clamp(value, 0, clip.length);
                startedAt = Time.realtimeSinceStartup;
            }
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            if (isPlaying) startTime = 0;
            startedAt = Time.realtimeSinceStartup;
            playing = true;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            startTime = time;
            playing = false;
        }

        public void Stop()
        {
            playing = false;
            startTime = 0;
        }

        /// <summary>
        /// This only logs the clip's name, whereas Unity plays the clip once through this source
        /// alongside whatever it is already playing.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { Debug.Log("AudioSource.PlayOneShot " + oneShot.name); }

        /// <summary>Enabling a source set to play on awake plays its clip, as in Unity; disabling stops it.</summary>
        internal override void OnEnabledChanged()
        {
            if (!enabled) Stop();
            else if (playOnAwake) Play();
        }
    }

    /// <summary>The device stand-in: one microphone, which a null or empty name also picks (the default device);
    /// records a silent clip of the asked length. A name it does not have records nothing.</summary>
    public static class Microphone
    {
        private const string DeviceName = "Stand-in microphone";
        private static bool recording;

        private static bool IsDevice(string deviceName) { return string.IsNullOrEmpty(deviceName) || deviceName == DeviceName; }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!IsDevice(deviceName)) return null;
            recording = true;
            return AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false, false);
        }

        public static void End(string deviceName) { if (IsDevice(deviceName)) recording = false; }

        public static bool IsRecording(string deviceName) { return recording && IsDevice(deviceName); }
    }
}
