/*
 * Synthesizes a tone in code. OnAudioFilterRead fills each audio buffer with a sine, square,
 * sawtooth or triangle wave at Frequency, chosen by WavType, while Update starts or stops the
 * AudioSource from IsPlaying and then reads the patch cable inputs. IsPlaying can be set every
 * frame by a gate cable, by StartTone and StopTone, or by StrikeNote, which a MusicClock tick or
 * the context menu calls and which holds the note for a timed length. TimeIndex is the sample
 * counter the generators share, and it restarts at 0 whenever the source starts or stops.
 */
using UnityEngine;

public class VariableFrequencyOscillator : MonoBehaviour
{
    /// <summary>
    /// 1 gives sine, 2 square and 3 sawtooth; 4, or any other value, gives triangle.
    /// </summary>
    [Range(1, 4)]
    public int WavType = 1;

    [Range(0.01f, 5000.0f)]
    public float Frequency = 261.63f;

    [Range(0,8)]
    public int Octave = 4;
    public PatchCable FrequencyControl;
    public PatchCable OctaveControl;
    [Header("For gate controlled play")]
    public PatchCable GateControl;
    [Header("For trigger controlled play")]
    public MusicClock TriggerControl;
    /// <summary>
    /// This is used when no TriggerControl is set, and StrikeNote takes it directly as seconds per
    /// beat, without the conversion applied to the clock's BPM.
    /// </summary>
    public float ManualTriggerBPS;
    public bool isManualTrigger;
    [Header("Trigger gate: 1 for whole note, 0.5 for half, etc.")]
    public float TriggerNoteValue;
    [Header("Uses Step Value: 0 for C, 1 for D, etc.")]
    public PatchCable KeyControl;
    public NaturalNotes CurrentKey;
    public bool IsPlaying;


    private float SampleRate = 44100.0f;
    /// <summary>
    /// At a 44100 sample rate, TimeIndex wraps to 0 after 2,646,000 steps.
    /// </summary>
    private float WaveLengthInSeconds = 60.0f;
    private AudioSource Source;
    private int TimeIndex;
    private float _noteTimeRemaining;


    void Start()
    {
        // An AudioSource on the same object is needed, since _updateSound dereferences it every
        // frame.
        Source = GetComponent<AudioSource>();
        if (TriggerControl != null)
        {
            TriggerControl.TickEvent.AddListener(StrikeNote);
        }
    }
    /// <summary>
    /// _updateSound runs first, so a change to IsPlaying from the controls or the note timer
    /// reaches the AudioSource on the next frame.
    /// </summary>
    void Update()
    {
        _updateSound();
        _updateFromInputControlls();
        _updateStrikeNote();
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        switch(WavType)
        {
            case 1:
                _getSineData(data, channels);
                break;
            case 2:
                _getSquareData(data);
                break;
            case 3:
                _getSawtoothData(data, channels);
                break;
            default:
                _getTriangleData(data, channels);
                break;
        }

    }

    /// <summary>
    /// For example, frequency 441, sample rate 44100 and timeIndex 25 give sin(2π × 0.25) = 1.
    /// </summary>
    public static float CreateSine(int timeIndex, float frequency, float sampleRate)
    {
        return Mathf.Sin(2.0f * Mathf.PI * timeIndex * frequency/sampleRate);
    }

    public static float CreateSquareWave(int timeIndex, float frequency, float sampleRate)
    {
        // The phase uses π rather than 2π and is then scaled by 0.91, so at the same frequency the
        // square's period is 2 / 0.91 ≈ 2.2 times a sine's. Mathf.Sign returns 1 at zero, so the
        // output is only ever ±1.
        float sinInput = Mathf.PI * timeIndex * frequency / sampleRate;
        float alteration = 0.09f;
        return 1.0f * Mathf.Sign(Mathf.Sin(sinInput - sinInput * alteration));
    }

    public void StartTone()
    {
        IsPlaying = true;
    }

    public void StopTone()
    {
        IsPlaying = false;
    }

    [ContextMenu("Strike Note")]
    public void StrikeNote()
    {
        float secondsPerBeat;
        if (TriggerControl != null)
        {
            // For example, 120 BPM gives 0.5 s per beat, and with TriggerNoteValue 0.5 that makes
            // a 0.25 s note.
            secondsPerBeat = 60.0f / TriggerControl.BPM;
        }
        else
        {
            secondsPerBeat = ManualTriggerBPS;
        }
        _noteTimeRemaining = secondsPerBeat * TriggerNoteValue;

        StartTone();
    }

    private void _updateStrikeNote()
    {
        // The timer counts down only in trigger modes; if a GateControl is also set, the gate
        // resets IsPlaying every frame.
        if (TriggerControl == null && !isManualTrigger) { return; }
        if (!IsPlaying) { return; }

        _noteTimeRemaining -= Time.deltaTime;
        if (_noteTimeRemaining <= 0.0f)
        {
            StopTone();
        }
    }

    private void _updateFromInputControlls()
    { 
        if (GateControl != null)
        {
            // Any nonzero cable frequency counts as an open gate.
            IsPlaying = (GateControl.Frequency != 0.0f);
        }
        if (OctaveControl != null)
        {
            Octave = OctaveControl.Step;
        }
        if (FrequencyControl != null)
        {
            // CurrentKey is read here before KeyControl updates it below, so a key change reaches
            // Frequency one frame later.
            _setFrequency(FrequencyControl.Frequency, Octave);
        }
        if (KeyControl != null)
        {
            CurrentKey = (NaturalNotes)KeyControl.Step;
        }
    }

    private void _setFrequency(float baseNoteFrequency, int octave)
    {
        float noteFrequency = baseNoteFrequency;
        // The frequency doubles once per octave: base 100 at octave 3 gives 800, and octave 0
        // leaves it unchanged.
        for (int i = 0; i < octave; i++)
        {
            noteFrequency *= 2.0f;
        }
        Frequency = TuringMachine.AdjustNotesByKey(noteFrequency, CurrentKey);
    }

    private void _getTriangleData(float[] data, int channels)
    {
        float upperBound = 1.85f;
        float lowerBound = 1.0f;

        // The samples-per-cycle value counts frames. For example, 44100 / (440 × 1.85 / 2) ≈ 108.4
        // in stereo, so the inner loop emits 109 frames per cycle with slope ≈ 0.0185.
        float samples = SampleRate / (Frequency * upperBound/channels);
        float slope = 2.0f / samples;
        float signal = -lowerBound;
        for (int i = 0; i < data.Length; )
        {
            // Each cycle restarts at -1, and the slope keeps the sign it had when the previous
            // cycle ended. The flip test and step run per written value, so the channels of one
            // frame get different values.
            signal = -lowerBound;
            for (int j = 0; j < samples && i < data.Length; j++)
            {
                for (int k = 0; k < channels; k++)
                {
                    if (Mathf.Abs(signal) > lowerBound)
                    {
                        slope = -slope;
                    }
                    signal += slope;
                    data[i] = signal;
 
                    i++;
                }
            }
            // Here TimeIndex advances once per cycle, not once per sample.
            TimeIndex++;

            if (TimeIndex >= SampleRate * WaveLengthInSeconds)
            {
                TimeIndex = 0;
            }
        }
    }

    private void _getSawtoothData(float[] data, int channels)
    {
        float upperBound = 1.85f;
        float lowerBound = 1.0f;

        float samples = SampleRate / (Frequency * upperBound / channels);
        float slope = 2.0f / samples;
        float signal = -lowerBound;

        for (int i = 0; i < data.Length; )
        {
            // The signal rises from -1 by slope each frame and drops back at the start of each
            // cycle, ending near +1 (−1 + 109 × 0.0185 ≈ 1.01 in the 440 Hz stereo example).
            signal = -lowerBound;
            for (int j = 0; j < samples && i < data.Length; j++)
            {
                // One step per frame; every channel of the frame gets the same sample.
                signal += slope;
                for (int k = 0; k < channels; k++)
                {
                    data[i] = signal;

                    i++;
                }
            }
            TimeIndex++;

            if (TimeIndex >= SampleRate * WaveLengthInSeconds)
            {
                TimeIndex = 0;
            }
        }
    }

    private void _getSineData(float[] data, int channels)
    {
        for (int i = 0; i < data.Length; i += channels)
        {
            data[i] = CreateSine(TimeIndex, Frequency, SampleRate);

            // Only the first two channels are written; with more than two channels, the rest keep
            // the values the buffer already held.
            if (channels == 2)
            {
                data[i + 1] = CreateSine(TimeIndex, Frequency, SampleRate);
            }

            TimeIndex++;

            //if timeIndex gets too big, reset it to 0
            if (TimeIndex >= SampleRate * WaveLengthInSeconds)
            {
                TimeIndex = 0;
            }
        }
    }

    private void _getSquareData(float[] data)
    {
        // Each value gets its own TimeIndex, so interleaved channels do not share a sample and the
        // counter advances per value, not per frame.
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = CreateSquareWave(TimeIndex, Frequency, SampleRate);
            TimeIndex++;

            //if timeIndex gets too big, reset it to 0
            if (TimeIndex >= SampleRate * WaveLengthInSeconds)
            {
                TimeIndex = 0;
            }
        }
    }

    private void _updateSound()
    { 
        if (IsPlaying)
        {
            if (!Source.isPlaying)
            {
                // Resetting to 0 makes each newly started tone begin at phase zero.
                TimeIndex = 0;
                Source.Play();
            }
        }
        else
        {
            if (Source.isPlaying)
            {
                TimeIndex = 0;
                Source.Stop();
            }
        }
    }
}
