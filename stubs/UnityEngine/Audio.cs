// Stand-in for the Unity engine (not Unity's code): AudioClip, AudioSource playback, AudioListener mix, AudioSettings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public static class AudioSettings
    {
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        /// <summary>
        /// Fixed at 48000 here; Unity reports the rate of the actual output device.
        /// </summary>
        public static int outputSampleRate => 48000;
    }

    public sealed class AudioClip : Object
    {
        int sampleCount, channelCount, sampleRate; float[] data;
        AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels < 1 || frequency < 1) throw new ArgumentException("AudioClip.Create: bad length, channels or frequency");
            return new AudioClip { name = name, sampleCount = lengthSamples, channelCount = channels, sampleRate = frequency };
        }
        public float length => sampleCount / (float)sampleRate;
        public int samples => sampleCount;
        public int channels => channelCount;
        public int frequency => sampleRate;
        // Sample of the given channel at a position in seconds (0 outside the clip or for a blank clip).
        internal float EngineSample(double seconds, int channel)
        {
            if (data == null || seconds < 0) return 0;
            long i = (long)(seconds * sampleRate);
            return i < sampleCount ? data[i * channelCount + Math.Min(channel, channelCount - 1)] : 0;
        }
        internal bool EngineBlank => data == null;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
        const int Ring = 16384;
        static readonly float[][] ring = { new float[Ring], new float[Ring] };
        static long written;
        public static void GetOutputData(float[] samples, int channel)
        {
            if (samples == null) return;
            int n = samples.Length;
            for (int i = 0; i < n; i++)
            {
                long at = written - n + i;
                samples[i] = channel >= 0 && channel < 2 && at >= 0 && at > written - Ring ? ring[channel][at % Ring] : 0;
            }
        }
        internal static void EngineWrite(float[] left, float[] right, int n)
        {
            for (int i = 0; i < n; i++) { int at = (int)(written % Ring); ring[0][at] = left[i]; ring[1][at] = right[i]; written++; }
        }
    }

    public class AudioSource : Behaviour
    {
        class Voice { public AudioClip clip; public float volumeScale; public double elapsed; }
        AudioClip clipField;
        /// <summary>
        /// Here spatialBlend, dopplerLevel, minDistance, maxDistance, priority and rolloffMode are
        /// only stored. The mix ignores position, so sound never fades with distance as Unity's 3D
        /// sound does.
        /// </summary>
        public float volume = 1, pitch = 1, spatialBlend, dopplerLevel = 1, minDistance = 1, maxDistance = 500;
        public bool loop, playOnAwake = true;
        public int priority = 128;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        bool playing, paused; double playhead; List<Voice> oneShots = new List<Voice>();

        public AudioClip clip
        {
            get => clipField;
            set { if (!ReferenceEquals(value, clipField)) { playing = false; playhead = 0; } clipField = value; }
        }
        public bool isPlaying => !paused && ((playing && clipField) || oneShots.Count > 0);
        public float time
        {
            get => clipField ? (float)playhead : 0;
            set { playhead = clipField ? Math.Clamp(value, 0, clipField.length) : 0; }
        }
        public void Play()
        {
            if (!isActiveAndEnabled || !clipField) return;
            if (playing || paused) playhead = 0;
            playing = true; paused = false;
        }
        public void Stop() { playing = false; paused = false; playhead = 0; oneShots.Clear(); }
        public void Pause() { if (playing || oneShots.Count > 0) paused = true; }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1)
        {
            if (!isActiveAndEnabled || !clip) return;
            paused = false; oneShots.Add(new Voice { clip = clip, volumeScale = volumeScale });
        }

        internal override void EngineEnable() { if (playOnAwake && clipField) Play(); }
        internal override void EngineDisable() { Stop(); }

        static float[] mixLeft = new float[0], mixRight = new float[0];
        static double outputCarry;
        internal static void EngineTickAll()
        {
            float step = Time.unscaledDeltaTime;
            outputCarry += step * AudioSettings.outputSampleRate;
            int n = (int)outputCarry; outputCarry -= n;
            if (mixLeft.Length < n) { mixLeft = new float[n]; mixRight = new float[n]; }
            Array.Clear(mixLeft, 0, n); Array.Clear(mixRight, 0, n);
            var live = new List<AudioSource>(Engine.Live<AudioSource>());
            foreach (AudioSource s in live)
            {
                bool halted = s.paused || AudioListener.pause;
                if (halted) continue;
                double advance = step * s.pitch;
                float gain = s.volume * AudioListener.volume;
                if (s.playing && s.clipField)
                {
                    if (gain != 0 && !s.clipField.EngineBlank) Mix(s.clipField, s.playhead, s.pitch, gain, s.loop, n);
                    double len = s.clipField.length;
                    s.playhead += advance;
                    if (s.playhead >= len || s.playhead < 0)
                    {
                        if (s.loop && len > 0) s.playhead = ((s.playhead % len) + len) % len;
                        else { s.playing = false; s.playhead = 0; }
                    }
                }
                else s.playing = false;
                for (int i = s.oneShots.Count - 1; i >= 0; i--)
                {
                    Voice v = s.oneShots[i];
                    if (!v.clip) { s.oneShots.RemoveAt(i); continue; }
                    if (gain != 0 && !v.clip.EngineBlank) Mix(v.clip, v.elapsed, s.pitch, gain * v.volumeScale, false, n);
                    v.elapsed += advance;
                    if (v.elapsed >= v.clip.length || v.elapsed < 0) s.oneShots.RemoveAt(i);
                }
            }
            AudioListener.EngineWrite(mixLeft, mixRight, n);
        }
        static void Mix(AudioClip clip, double start, float pitch, float gain, bool loop, int n)
        {
            double len = clip.length, rate = AudioSettings.outputSampleRate;
            for (int k = 0; k < n; k++)
            {
                double at = start + k / rate * pitch;
                if (loop && len > 0) at = ((at % len) + len) % len;
                mixLeft[k] += clip.EngineSample(at, 0) * gain;
                mixRight[k] += clip.EngineSample(at, 1) * gain;
            }
        }
    }
}
