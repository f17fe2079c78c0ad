using System.Collections.Generic;
using UnityEngine;

// Generates rhythm and tone patterns from scratch.
// Provides random timings for various tones and beats as a generative system.
//
// Based of the design of a turing machine synth module.
// ADDITIONAL SOFTWARE PATCH: tones are constrained to major notes simply by random
// selection from only those 7 notes in the frequency list. Notes are picked by adding
// or subtracting from the previous note if no directly configurable range is specified.
// Notes and frequencies are kept in parallel

public class TuringMachine : MonoBehaviour
{
    [UnityEngine.Header("Set on Instance")]
    // Relies on instance control of clock ties
    public MusicClock ClockIn;

    // Clock and Logic State
    [UnityEngine.Header("Clock Outputs for Use, Clocks go on own object")]
    public MusicClock PulseOut;

    [UnityEngine.Header("Pulses Output Clocks")]
    // Outputs are fully programmable bit 7, but bits are re-ordered by Pulse NUMBER
    // for logic simplicity
    public MusicClock Pulse1; 
    public MusicClock Pulse2; 
    public MusicClock Pulse3; 
    public MusicClock Pulse4; 
    public MusicClock Pulse5; 
    public MusicClock Pulse6; 
    public MusicClock Pulse7; 
    public MusicClock Pulse12; // Set as 1 + 2
    public MusicClock Pulse24; // Set as 2 + 4
    public MusicClock Pulse47; // Set as 4 + 7
    public MusicClock Pulse1247; // Set as 1 + 2 + 4 + 7

    public PatchCable FrequencyOut;

    // Runtime State
    [UnityEngine.Header("Generated Data")]
    public List<bool> BeatList = new List<bool>();
    public List<float> FrequencyList = new List<float>();
    public List<NaturalNotes> NoteList = new List<NaturalNotes>();

    /// <summary>
    /// Also sets the length of the beat, frequency and note lists; each tick and
    /// _fillInFrequencyList raise it to at least 2.
    /// </summary>
    public int MeasureLength = 12;

    [UnityEngine.Header("Settings")]
    public float Randomizer = 0.0f;

    // Start is called before the first frame update
    void Start()
    {
        if(this.ClockIn == null)
        {
            return;
        }

        this.ClockIn.TickEvent.AddListener(_onTick);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnDestroy()
    {
        if (this.ClockIn != null)
        {
            this.ClockIn.TickEvent.RemoveListener(_onTick);
        }
    }

    // Utility static methods
    public static float GetBaseFrequency(NaturalNotes note)
    {
        // Frequencies in Hz for octave zero; the default returns C.
        switch (note)
        {
            case NaturalNotes.C:
                return 16.35f;
            case NaturalNotes.D:
                return 18.35f;
            case NaturalNotes.E:
                return 20.6f;
            case NaturalNotes.F:
                return 21.83f;
            case NaturalNotes.G:
                return 24.5f;
            case NaturalNotes.A:
                return 27.5f;
            case NaturalNotes.B:
                return 30.87f;
            default:
                return 16.35f; // Base octave notes, use 16.35 <= f <= 30.87
        }
    }

    public static float NoteToFrequency(NaturalNotes note, int octave)
    {
        float frequency = GetBaseFrequency(note);

        // Each octave doubles, e.g. A at octave 4 gives 27.5 * 16 = 440 Hz.
        for(int i = 0; i < octave; i++)
        {
            frequency *= 2.0f; // upshift octave
        }

        return frequency;
    }

    public static NaturalNotes FrequencyToNote(float frequency)
    {
        // Normalize frequency to base octave
        while (frequency > 30.87f)
        {
            frequency /= 2.0f; // downshift octave
        }

        // Boundaries fall between adjacent note frequencies in the base octave, e.g. 20.6 Hz maps
        // to E.
        if (frequency <= 18.00f) { return NaturalNotes.C; }
        if (frequency <= 20.00f) { return NaturalNotes.D; }
        if (frequency <= 21.00f) { return NaturalNotes.E; }
        if (frequency <= 24.00f) { return NaturalNotes.F; }
        if (frequency <= 27.00f) { return NaturalNotes.G; }
        if (frequency <= 30.00f) { return NaturalNotes.A; }

        return NaturalNotes.B;
    }

    public static int GetOctave(float frequency)
    {
        int octaveCount = 0;
        while (frequency > 30.87f)
        {
            octaveCount++;
            frequency /= 2.0f; // downshift octave
        }
        return octaveCount;
    }

    public static float AdjustNotesByKey(float frequency, NaturalNotes key)
    {
        // Upshift Octave
        int octave = GetOctave(frequency);

        // Linear movement assumes your root is at C (even though it's strange to base a key in C D E F G A B but whatever
        
        //Grab root of treble
        int trebleRoot = (int)FrequencyToNote(frequency);

        // Add relative offsets
        int keyValue = (int)key; // A <= k <= B
        int increment = keyValue - (int)NaturalNotes.C;
        // Shifts by the key's index from C and wraps past B into the next octave, e.g. A shifted
        // by 2 wraps to C one octave up.
        int sumNote = trebleRoot + increment;

        // upshift when neeeded
        if(sumNote > 6)
        {
            sumNote -= 7; // B is effectively a 7 for adjustment
            octave += 1;
        }

        return NoteToFrequency((NaturalNotes)sumNote, octave);
    }

    // Public state machine controls
    public void PreLoadBits()
    {
        BeatList.Clear();

        for(int beat = 0; beat < MeasureLength; beat++)
        {
            bool selectSound = Random.value <= 0.5f;

            BeatList.Add(selectSound);
        }

        FrequencyList.Clear();
        // Clearing only FrequencyList leaves old notes in NoteList; _fillInNoteList then rebuilds
        // NoteList from the frequencies.
        _fillInFrequencyList();
        _fillInNoteList();
    }

    // Private Event Handlers
    private void _onTick()
    {
        // The trims below would empty the lists before _fillInFrequencyList could raise the length.
        MeasureLength = Mathf.Max(2, MeasureLength);

        // Trimming, refilling, then pulsing keeps BeatList[0] valid when MeasureLength changes
        // between songs.
        _trimBeatList();
        _trimFrequencyList();
        _trimNoteList();


        // Refil lists as needed
        if (BeatList.Count < MeasureLength)
        {
            _fillInBeatList();
        }

        if (FrequencyList.Count < MeasureLength)
        {
            _fillInFrequencyList();
        }

        if (NoteList.Count < MeasureLength)
        {
            _fillInNoteList();
        }

        // Sound Pulse enacts a tick like every other clock
        if (BeatList[0] && this.PulseOut != null)
        {
            PulseOut.TickEvent.Invoke();
        }

        _invokePulses();
        _nextBeat();
        // The beat and note lists rotate left by one, so index 0 holds the next tick's values.
        _nextFrequency();

        // For obvious downstream music circuits, compose current
        // frequency and note step as convenience so that they don't
        // all need to parallel tune periodicities
        if (this.FrequencyOut != null)
        {
            FrequencyOut.Frequency = FrequencyList[0];
            FrequencyOut.Step = (int)NoteList[0];
        }
    }

    private void _trimBeatList()
    {
        // Good
        if (BeatList.Count <= MeasureLength)
        {
            return;
        }

        if (BeatList.Count == 0)
        {
            return;
        }

        // Trim removes just enough to get back to good size on one beat
        int trimIndex = Mathf.Max(0, MeasureLength - 1);
        int trimCount = Mathf.Max(0, BeatList.Count - MeasureLength);

        BeatList.RemoveRange(trimIndex ,trimCount);
    }

    private void _trimFrequencyList()
    {
        // Good
        if (FrequencyList.Count  <= MeasureLength)
        {
            return;
        }

        if (FrequencyList.Count == 0)
        {
            return;
        }

        // Trim removes just enough to get back to good size on one beat
        int trimIndex = Mathf.Max(0, MeasureLength - 1);
        int trimCount = Mathf.Max(0, FrequencyList.Count - MeasureLength);

        FrequencyList.RemoveRange(trimIndex, trimCount);
    }

    private void _trimNoteList()
    {
        // Good
        if (NoteList.Count <= MeasureLength)
        {
            return;
        }

        if (NoteList.Count == 0)
        {
            return;
        }

        // Trim removes just enough to get back to good size on one beat
        int trimIndex = Mathf.Max(0, MeasureLength - 1);
        int trimCount = Mathf.Max(0, NoteList.Count - MeasureLength);

        NoteList.RemoveRange(trimIndex, trimCount);
    }

    private void _fillInBeatList()
    {
        // Good
        if(BeatList.Count >= MeasureLength)
        {
            return;
        }
        
        // In most cases this shoudl only fill a few new beats
        // when the next beat is about to be displaced
        int numBeatsToFill = MeasureLength - BeatList.Count;
        for(int i = 0; i < numBeatsToFill; i++)
        {
            BeatList.Add(false);
        }
    }

    private void _fillInFrequencyList()
    {
        // At least two notes are needed so one can step from the previous.
        if(MeasureLength <= 2)
        {
            MeasureLength = 2; // Need more than 1 beat to generate a step    
        }

        // Good
        if (FrequencyList.Count >= MeasureLength)
        {
            return;
        }

        // In most cases this shoudl only fill a few new beats
        // when the next beat is about to be displaced
        int numBeatsToFill = MeasureLength - FrequencyList.Count;
        for (int i = 0; i < numBeatsToFill; i++)
        {
            NaturalNotes note = NaturalNotes.C;
            // The first note is random and each later note is one step from the previous note.
            if(i == 0)
            {
                // Start fresh so that final note follows next previous note
                note = _selectRandomNote();
            }
            else
            {
                // random walk previosu note to get next one
                int prevIndex = NoteList.Count - 1;
                note = _selectStepNote(NoteList[prevIndex]);
            }
            NoteList.Add(note);
            FrequencyList.Add(GetBaseFrequency(note));


        }
        // For obvious downstream music circuits, compose current
        // frequency and note step as convenience so that they don't
        // all need to parallel tune periodicities
        if (this.FrequencyOut != null)                 
        {

            FrequencyOut.Frequency = FrequencyList[0];
            FrequencyOut.Step = (int)NoteList[0];
        }
    }

    private void _fillInNoteList()
    {
        _fillInFrequencyList();

        NoteList.Clear();
        foreach(float frequency in FrequencyList)
        { 
            // assumes base: 16.35 <= f <= 30.87
            NaturalNotes note = FrequencyToNote(frequency);
            NoteList.Add(note);
        }
    }

    private NaturalNotes _selectRandomNote()
    {
        // Generate C D E F G A B which ar ein order and have representative
        // values
        return (NaturalNotes)(Random.Range((int)NaturalNotes.C, (int)NaturalNotes.B +1));
    }

    private NaturalNotes _selectStepNote(NaturalNotes root)
    {
        bool goDown = Random.value <= 0.5;

        // Clip off range, C must go up, B must go down
        if(root == NaturalNotes.C)
        {
            goDown = false;
        }

        if(root == NaturalNotes.B)
        {
            goDown = true;
        }


        if(goDown)
        {
            return (NaturalNotes)((int)root - 1);
        }
        
        return (NaturalNotes)((int)root + 1);
    }

    private void _invokePulses()
    {
        // Order pulse beats by fixed bit index
        List<bool> pulseList = new List<bool>();

        foreach(bool beat in BeatList)
        {
            pulseList.Add(beat);
            // Keeps only the first seven beats of the measure.
            if(pulseList.Count > 7)
            {
                pulseList.RemoveRange(7, pulseList.Count - 7);
            }
        }

        // Fill out to length 7
        while(pulseList.Count < 7)
        {
            foreach(bool beat in BeatList)
            {
                if(pulseList.Count == 7)
                {
                    break;
                }

                pulseList.Add(beat);
            }
        }

        // Publish to available pulses (allow control so
        // that musician can decide which and how many are
        // available)
        bool p1, p2, p3, p4, p5, p6, p7, p12, p24, p47, p1247;
        p1 = (this.Pulse1 != null);
        p2 = (this.Pulse2 != null);
        p3 = (this.Pulse3 != null);
        p4 = (this.Pulse4 != null);
        p5 = (this.Pulse5 != null);
        p6 = (this.Pulse6 != null);
        p7 = (this.Pulse7 != null);
        p12 = (this.Pulse12 != null);
        p24 = (this.Pulse24 != null);
        p47 = (this.Pulse47 != null);
        p1247 = (this.Pulse1247 != null);

        // Do the pulsing
        if(p1 && pulseList[0])
        {
            Pulse1.TickEvent.Invoke();
        }

        if (p2 && pulseList[1])
        {
            Pulse2.TickEvent.Invoke();
        }

        if (p3 && pulseList[2])
        {
            Pulse3.TickEvent.Invoke();
        }

        if (p4 && pulseList[3])
        {
            Pulse4.TickEvent.Invoke();
        }

        if (p5 && pulseList[4])
        {
            Pulse5.TickEvent.Invoke();
        }

        if (p6 && pulseList[5])
        {
            Pulse6.TickEvent.Invoke();
        }

        if (p7 && pulseList[6])
        {
            Pulse7.TickEvent.Invoke();
        }

        if(p12 && pulseList[0] && pulseList[1])
        {
            Pulse12.TickEvent.Invoke();
        }

        if(p24 && pulseList[1] && pulseList[3])
        {
            Pulse24.TickEvent.Invoke();
        }

        if(p47 && pulseList[3] && pulseList[6])
        {
            Pulse47.TickEvent.Invoke();
        }

        if(p1247 && pulseList[0] && pulseList[1] && pulseList[3] && pulseList[6])
        {
            Pulse1247.TickEvent.Invoke();
        }
    }

    private void _nextBeat()
    {
        // Remove first beat
        bool beat = BeatList[0];
        BeatList.RemoveAt(0);

        // Randomize incoming beat
        if(Random.value <= Randomizer)
        {
            beat = !beat;
        }

        // Set new beat on the end
        BeatList.Add(beat);
    }

    private void _nextFrequency()
    {
        // Remove first beat
        NaturalNotes note = NoteList[0];

        FrequencyList.RemoveAt(0);
        NoteList.RemoveAt(0);

        // Randomize next note ont he end to be max one step from
        // the end (eliminating need for ugly octave correcions)
        bool goUp = Random.value <= Randomizer;

        int lastIndex = NoteList.Count - 1;

        NaturalNotes lastNote = NoteList[lastIndex];
        // When the note matches the last note, it is always stepped, so equal neighbors do not
        // repeat at the seam.
        if(lastNote == note)
        {
            goUp = true;
        }

        // Set new note on the end
        if(goUp)
        {
            // Increment wave
            note = _selectStepNote(note);
        }

        NoteList.Add(note);
        FrequencyList.Add(GetBaseFrequency(note));
    }
}
