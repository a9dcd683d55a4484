/*
 * Synthesizes all of the game's sound in memory at startup, with no audio assets: a set of short
 * cues built from overlapping tones, and a looping four-second ambience. Awake adds two
 * non-spatial AudioSources to the GameObject, builds one clip per Cue value, and starts the
 * ambience loop. Play then puts the chosen cue on the effects source. Muting is mirrored onto both
 * sources, and OnDestroy stops playback and destroys the generated clips.
 */
using UnityEngine;

namespace DomeShift
{
    [DisallowMultipleComponent]
    internal sealed class DomeAudio : MonoBehaviour
    {
        public enum Cue { Start, Pickup, Repair, Denied, Won, Lost }
        /// <summary>
        /// Setting this before Awake only stores the flag; CreateSource applies it later when the
        /// sources are built.
        /// </summary>
        public bool Muted
        {
            get { return muted; }
            set
            {
                muted = value;
                if (effects != null) effects.mute = muted;
                if (ambience != null) ambience.mute = muted;
            }
        }

        private const int SampleRate = 24000;
        private const float FullTurn = (float)(System.Math.PI * 2);
        /// <summary>
        /// Indexed by (int)Cue, so its length must match the six Cue values.
        /// </summary>
        private readonly AudioClip[] cues = new AudioClip[6];
        private AudioSource effects, ambience;
        private bool muted;

        private void Awake()
        {
            effects = CreateSource(0.65f);
            ambience = CreateSource(0.25f);
            cues[(int)Cue.Start] = MakeCue("Shift start", new Tone(0, .25f, 261.63f, .35f), new Tone(.12f, .3f, 392, .32f), new Tone(.24f, .48f, 523.25f, .29f));
            cues[(int)Cue.Pickup] = MakeCue("Supply pickup", new Tone(0, .11f, 392, .35f, .025f), new Tone(.055f, .18f, 587.33f, .3f));
            cues[(int)Cue.Repair] = MakeCue("Station repaired", new Tone(0, .18f, 293.66f, .32f, .035f), new Tone(.09f, .23f, 440, .31f), new Tone(.18f, .39f, 587.33f, .29f), new Tone(.18f, .33f, 739.99f, .12f));
            cues[(int)Cue.Denied] = MakeCue("Access denied", new Tone(0, .095f, 146.83f, .37f, .03f), new Tone(.095f, .17f, 110f, .35f));
            cues[(int)Cue.Won] = MakeCue("Airlock released", new Tone(0, .24f, 329.63f, .3f), new Tone(.13f, .23f, 440, .31f), new Tone(.26f, .37f, 554.37f, .28f), new Tone(.39f, .59f, 659.25f, .26f), new Tone(.39f, .58f, 440, .15f));
            cues[(int)Cue.Lost] = MakeCue("Shift timeout", new Tone(0, .26f, 246.94f, .31f), new Tone(.15f, .3f, 185, .29f), new Tone(.30f, .61f, 123.47f, .34f));
            ambience.clip = MakeAmbience(); ambience.loop = true; ambience.Play();
        }
        public void Play(Cue cue)
        {
            // Assigning the clip and calling Play restarts the source, so a new cue cuts off one
            // still sounding. While muted the call does nothing.
            if (!muted && effects != null) { effects.clip = cues[(int)cue]; effects.Play(); }
        }
        private AudioSource CreateSource(float volume)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false; source.spatialBlend = 0; source.volume = volume; source.mute = muted;
            return source;
        }
        private static AudioClip MakeCue(string name, params Tone[] tones)
        {
            float length = 0;
            // The clip ends where the latest tone ends. For example, the Start cue ends at .24 +
            // .48 = .72 s, which gives 17280 samples.
            foreach (Tone tone in tones) length = Mathf.Max(length, tone.Start + tone.Duration);
            float[] samples = new float[Mathf.CeilToInt(length * SampleRate)];
            // A fixed seed makes the click noise the same on every run. One generator is shared by
            // all tones of a cue.
            System.Random random = new System.Random(47);
            foreach (Tone tone in tones)
            {
                int start = Mathf.RoundToInt(tone.Start * SampleRate);
                // Clamping keeps a rounded start plus a floored duration from writing past the
                // buffer.
                int count = Mathf.Min(samples.Length - start, Mathf.FloorToInt(tone.Duration * SampleRate));
                float grit = 0;
                for (int index = 0; index < count; index++)
                {
                    float time = index / (float)SampleRate, phase = FullTurn * tone.Frequency * time;
                    // A 12 ms attack ramp and a 65 ms release ramp, while decay falls to e^-3
                    // (about 5%) by the tone's end.
                    float fade = Mathf.Clamp01(time / .012f), release = Mathf.Clamp01((tone.Duration - time) / .065f);
                    float decay = Mathf.Exp(-3f * time / tone.Duration);
                    float body = .76f * Mathf.Sin(phase) + .19f * Mathf.Sin(phase * 2) + .05f * Mathf.Sin(phase * 3);
                    // A one-pole low-pass on white noise. It is heard only when Click is nonzero,
                    // and it dies out quickly through exp(-65t).
                    grit += ((float)(random.NextDouble() * 2 - 1) - grit) * .16f;
                    float click = grit * tone.Click * Mathf.Exp(-65f * time);
                    // Overlapping tones mix by addition into the shared buffer.
                    samples[start + index] += (body * tone.Volume + click) * fade * release * decay;
                }
            }
            return CreateClip(name, samples);
        }
        private static AudioClip MakeAmbience()
        {
            // 4 s at 24000 Hz gives 96000 frames.
            const int loopFrames = SampleRate * 4;
            float[] samples = new float[loopFrames];
            System.Random random = new System.Random(103);
            float smooth = 0;
            for (int index = 0; index < loopFrames; index++)
            {
                float time = index / (float)SampleRate;
                // The phase makes one turn per loop, so phase*176 is 44 Hz and phase*352 is 88 Hz.
                // Because these are whole cycles within 4 s, the hum joins seamlessly at the loop
                // point.
                float phase = FullTurn * time / 4;
                float hum = .08f * Mathf.Sin(phase * 176) + .025f * Mathf.Sin(phase * 352);
                float pulse = .72f + .28f * Mathf.Cos(phase);
                smooth += ((float)(random.NextDouble() * 2 - 1) - smooth) * .04f;
                // The noise is not periodic, so it fades over 120 ms at both ends to hide the loop
                // seam.
                float ease = Mathf.Clamp01(Mathf.Min(time, 4 - time) / .12f);
                samples[index] = hum * pulse + smooth * .115f * ease;
            }
            return CreateClip("Dome ventilation", samples);
        }
        private static AudioClip CreateClip(string name, float[] samples)
        {
            // Mono and not streamed; the length in frames equals the sample count.
            AudioClip clip = AudioClip.Create(name, samples.Length, 1, SampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
        private void OnDestroy()
        {
            if (effects != null) effects.Stop();
            // Clips created at runtime are destroyed explicitly here.
            foreach (AudioClip clip in cues) if (clip != null) Destroy(clip);
            if (ambience == null) return;
            ambience.Stop(); if (ambience.clip != null) Destroy(ambience.clip);
        }
        /// <summary>
        /// Start and Duration are in seconds from the start of the cue, and Frequency is in Hz.
        /// Click scales the noise burst and defaults to none.
        /// </summary>
        private readonly struct Tone
        {
            public readonly float Start, Duration, Frequency, Volume, Click;
            public Tone(float start, float duration, float frequency, float volume, float click = 0)
            {
                Start = start; Duration = duration; Frequency = frequency; Volume = volume; Click = click;
            }
        }
    }
}
