using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public static partial class GameScene
{
    /// <summary>
    /// The generative music rig. The master clock ticks the three Turing machines, the matrix
    /// sequencer and the second kick; the beat machine's pulses strike the drums, the drone and
    /// melody machines' cables set the oscillators' notes (the drone's step is the key of the
    /// melody and sequencer) and the melody machine's pulse strikes the melody.
    /// </summary>
    private static MusicController _buildMusic(Transform parent, AudioMixer mixer)
    {
        MusicController music = _add<MusicController>("Music", parent);
        Transform root = music.transform;
        music.CentralMixer = mixer;
        MusicClock master = _add<MusicClock>("Master Clock", root);
        music.MasterClock = master;

        TuringMachine beat = _add<TuringMachine>("Beat Randomizer", root);
        beat.ClockIn = master;
        beat.PulseOut = _add<MusicClock>("Beat Pulse", beat.transform);
        beat.Pulse2 = _add<MusicClock>("Pulse 2", beat.transform);
        beat.Pulse4 = _add<MusicClock>("Pulse 4", beat.transform);
        music.BeatRandomizer = beat;

        TuringMachine drone = _add<TuringMachine>("Drone Randomizer", root);
        drone.ClockIn = master;
        drone.FrequencyOut = _add<PatchCable>("Drone Cable", drone.transform);
        music.DroneRandomizer = drone;

        TuringMachine melody = _add<TuringMachine>("Melody Randomizer", root);
        melody.ClockIn = master;
        melody.FrequencyOut = _add<PatchCable>("Melody Cable", melody.transform);
        melody.PulseOut = _add<MusicClock>("Melody Pulse", melody.transform);
        music.MelodyRandomizer = melody;

        music.DroneVFO = _musicOscillator("Drone VFO", root);
        music.DroneVFO.FrequencyControl = drone.FrequencyOut;

        music.MelodyVFO = _musicOscillator("Melody VFO", root);
        music.MelodyVFO.FrequencyControl = melody.FrequencyOut;
        music.MelodyVFO.KeyControl = drone.FrequencyOut;
        music.MelodyVFO.TriggerControl = melody.PulseOut;
        music.MelodyVFO.TriggerNoteValue = 1.0f;

        MatrixSequencer synth = _add<MatrixSequencer>("Matrix Synth", root);
        synth.BeatClock = master;
        synth.Mixer = mixer;
        synth.KeyControl = drone.FrequencyOut;
        synth.PitchSource = new List<VariableFrequencyOscillator>();
        for (int i = 0; i < 16; i++)
        {
            VariableFrequencyOscillator voice = _musicOscillator("Voice " + i, synth.transform);
            voice.isManualTrigger = true;
            voice.TriggerNoteValue = 1.0f;
            synth.PitchSource.Add(voice);
        }
        music.MatrixSynth = synth;

        Transform drums = _make("Percussion", root).transform;
        _musicDrum("Kick", drums, beat.PulseOut);
        _musicDrum("Hi Hat", drums, beat.Pulse2);
        _musicDrum("Snare", drums, beat.Pulse4);
        _musicDrum("Kick 2", drums, master);

        music.CombatStartChime = _sound("Combat Start Chime", root, 2.0f);
        music.CombatWinChime = _sound("Combat Win Chime", root, 2.0f);
        return music;
    }

    /// <summary>An oscillator on its own AudioSource, which plays on awake.</summary>
    private static VariableFrequencyOscillator _musicOscillator(string name, Transform parent)
    {
        GameObject oscillator = _make(name, parent, typeof(AudioSource), typeof(VariableFrequencyOscillator));
        oscillator.GetComponent<AudioSource>().Play();
        return oscillator.GetComponent<VariableFrequencyOscillator>();
    }

    /// <summary>A drum that plays its blank clip on each tick of the clock.</summary>
    private static void _musicDrum(string name, Transform parent, MusicClock clock)
    {
        _sound(name, parent).gameObject.AddComponent<PercussionTrigger>().Clock = clock;
    }
}
