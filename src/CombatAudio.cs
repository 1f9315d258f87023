/*
 * Plays gunfire through a fixed pool of 24 AudioSources, built once by Configure and reused. A
 * shot takes the first idle voice or is counted as dropped. Every playing voice's volume is its
 * base level times a shared gain. The gain keeps the summed levels near 0.65 or below, falls at
 * once when shots pile up and rises back gradually.
 */
using UnityEngine;
namespace SovereignStorm {
    public sealed class CombatAudio : MonoBehaviour {
        public const int Capacity = 24;
        private AudioSource[] voices; private float[] levels; private float mixGain = 1; private AudioClip rifle, cannon;
        public int Played { get; private set; }
        public int Dropped { get; private set; }
        public int Allocated => voices == null ? 0 : voices.Length;
        public int ActiveVoices {
            get { int n = 0; if (voices != null) foreach (AudioSource s in voices) if (s && s.isPlaying) n++; return n; }
        }
        public void Configure(AudioClip light, AudioClip heavy) {
            StopAll(); rifle = light; cannon = heavy; Played = Dropped = 0;
            // Later calls only swap clips and reset the counters, so the pool is allocated once.
            if (voices != null) return;
            voices = new AudioSource[Capacity]; levels = new float[Capacity];
            for (int i = 0; i < voices.Length; i++) {
                // Layer 2 is Unity's built-in Ignore Raycast layer.
                GameObject gunshot = new GameObject("Pooled gunfire / " + i); gunshot.layer = 2; gunshot.transform.SetParent(transform, false);
                AudioSource source = gunshot.AddComponent<AudioSource>();
                source.playOnAwake = false; source.loop = false; source.spatialBlend = .85f; source.dopplerLevel = 0;
                source.rolloffMode = AudioRolloffMode.Logarithmic; source.minDistance = 8; source.maxDistance = 90;
                voices[i] = source;
            }
        }
        public bool Play(bool heavy, Vector3 point) {
            AudioClip clip = heavy ? cannon : rifle;
            // No shot is played while audio is paused, while time is stopped or before Configure
            // has run.
            if (!isActiveAndEnabled || AudioListener.pause || Time.timeScale <= 0 || !clip || voices == null) return false;
            for (int i = 0; i < voices.Length; i++) {
                AudioSource source = voices[i]; if (source.isPlaying) continue;
                levels[i] = heavy ? 0.32f : 0.16f;
                // A lower priority value means more important to Unity, so cannon shots outrank
                // rifle shots. Volume starts at 0 until ApplyMix sets it.
                source.transform.position = point; source.clip = clip; source.volume = 0; source.priority = heavy ? 96 : 160; source.pitch = 1; source.Play();
                ApplyMix();
                Played++; return true;
            }
            Dropped++; return false;
        }
        public float ActiveVolumeSum {
            get { float sum = 0; if (voices != null) foreach (AudioSource source in voices) if (source && source.isPlaying) sum += source.volume; return sum; }
        }
        private void ApplyMix() {
            float used = 0;
            for (int i = 0; i < voices.Length; i++) if (voices[i].isPlaying) used += levels[i];
            // For example, five cannon voices sum to 1.6, giving a target of 0.65/1.6 ≈ 0.41, so
            // each plays at about 0.13. The 0.001 floor avoids dividing by zero when nothing is
            // playing.
            float target = Mathf.Min(1f, .65f / Mathf.Max(.001f, used));
            // Cuts apply at once to stop clipping, while recovery runs at 2 per second of unscaled
            // time.
            mixGain = target < mixGain ? target : Mathf.MoveTowards(mixGain, target, Time.unscaledDeltaTime * 2f);
            for (int i = 0; i < voices.Length; i++) voices[i].volume = levels[i] * mixGain;
        }
        private void Update() { if (voices != null && !AudioListener.pause && Time.timeScale > 0) ApplyMix(); }
        public void StopAll() { if (voices != null) foreach (AudioSource source in voices) if (source) { source.Stop(); source.clip = null; } mixGain = 1; }
        private void OnDisable() { StopAll(); }
    }
}
