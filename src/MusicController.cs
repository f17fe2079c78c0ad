using UnityEngine;
using UnityEngine.Audio;

// The Singular Comprehensive Master that operates the entire music system in game.
// Listens to the global clock, configures the music circuits and manages volume levels.
// Orchestrates the playback of various songs: menu, combat, victory, rest and
// random songs. Each song sets its own tempo, keys and Turing Machine settings,
// and component volumes swell and fade over the duration of the song.
public class MusicController : MonoBehaviour
{
    /// <summary>
    /// Lerp fraction per second used by _fadeComponentUpdate; the glide is exponential, not linear.
    /// </summary>
    public float FadeSpeed = 0.1f;
    public AudioMixer CentralMixer;

    // Core music components
    public MusicClock MasterClock;

    public TuringMachine BeatRandomizer;
    public TuringMachine DroneRandomizer;
    public TuringMachine MelodyRandomizer;
    public VariableFrequencyOscillator DroneVFO;
    public VariableFrequencyOscillator MelodyVFO;

    public MatrixSequencer MatrixSynth;

    public AudioSource CombatStartChime;
    public AudioSource CombatWinChime;


    // Musical Variables
    public MusicControlState State;
    /// <summary>
    /// Incremented once per master clock tick; each song resets it to zero so its thresholds count
    /// from the song's start.
    /// </summary>
    public int BeatCount;

    // Static Mix settings //
    private const string MUSIC_VOL = "MusicVolume";
    private const string DRUM_VOL = "PercussionVolume";
    private const string DRONE_VOL = "DroneVolume";
    private const string MELODY_VOL = "MelodyVolume";
    private const string SEQ_VOL = "SequencerVolume";
    private const string KICK2_VOL = "Kick2Volume";

    /// <summary>
    /// Decibel value treated as silent by the mixer's exposed volume parameters.
    /// </summary>
    private const float MUTE_LEVEL = -79.0f;

    // Maximum component levels
    private const float DRUM_MAX = 0.0f;
    private const float DRONE_MAX = -6.0f;
    private const float MELODY_MAX = 0.0f;
    private const float SEQ_MAX = -12.5f;
    private const float KICK2_MAX = 0.0f;


    /// <summary>
    /// Per-frame fade targets; Update glides each mixer parameter toward these values.
    /// </summary>
    private float _targetDrumVol = 0.0f;
    private float _targetDroneVol = 0.0f;
    private float _targetMelodyVol = 0.0f;
    private float _targetSeqVol = 0.0f;
    private float _targetKick2Vol = 0.0f;

    private float _savedMusicVol = 0.0f;

    // Random Music Variables
    public int _randomSongLengthBeats;
    public int IntermissionBeats = 60;

    private SongComponent _firstRandomComponent;
    private SongComponent _secondRandomComponent;
    private SongComponent _thirdRandomComponent;

    #region "Music Components"
    /// <summary>
    /// Order must match the 0 to 3 selection in _activateRandomSongCompoent, which casts the
    /// integer to this enum.
    /// </summary>
    private enum SongComponent
    {
        Drone,
        Melody,
        Percussion,
        Sequencer
    }
    #endregion

    // Public state machine control
    #region "State Machine Commands"
    public void StartFirstSong()
    {
        State = MusicControlState.PlayingFirstSong;
        BeatCount = 0;
    }

    public void StartCombat()
    {
        State = MusicControlState.PlayingCombatIntro;
        _muteAllComponents();
        // The intro chime plays while everything is muted; _combatStartProgression waits for it to
        // finish before the combat loop begins.
        CombatStartChime.Play();
    }

    public void EndCombatWin()
    {
        Debug.Log("Combat win");
        // The chime object is reactivated here because a death ending deactivates it.
        CombatWinChime.gameObject.SetActive(true);
        State = MusicControlState.PlayingWinMusic;
        _muteAllComponents();
        CombatWinChime.Play();
    }

    public void EndCombatDeath()
    {
        Debug.Log("Combat loss");
        CombatWinChime.gameObject.SetActive(false);
        State = MusicControlState.PlayingDeathMusic;
        _muteAllComponents();
        StartSilence();
    }

    public void StartRestMusic()
    {
        State = MusicControlState.PlayingRestMusic;

        // only play lead
        _muteAllComponents();

        BeatCount = 0;

        // very loose timing
        MasterClock.BPM = 40;

        // Make soft little harps
        MelodyVFO.Octave = 5;


        // set randomizers for much less change
        BeatRandomizer.Randomizer = 0.025f;
        BeatRandomizer.MeasureLength = 8;

        DroneRandomizer.Randomizer = 0.1f;
        DroneRandomizer.MeasureLength = 4;

        MelodyRandomizer.Randomizer = 0.05f;
        MelodyRandomizer.MeasureLength = 4;

        // Sets the melody to 0 dB at once instead of fading it in.
        _unmuteComponent(MELODY_VOL, MELODY_MAX, out _targetMelodyVol);
    }

    public void StartSilence()
    {
        State = MusicControlState.SilenceBetweenSongs;
        // Only sets fade targets; Update carries out the actual fade.
        _fadeOutAll();
        MasterClock.BPM = 60;
        BeatCount = 0;
    }
    #endregion

    #region "MonoBehavior Methods"
    void Start()
    {
        _init();
    }

    void Update()
    {
        // State changes run before the fades so new targets take effect in the same frame.
        _handleState();
     
        // Volume management
        _fadeComponentUpdate(DRUM_VOL, _targetDrumVol);
        _fadeComponentUpdate(DRONE_VOL, _targetDroneVol);
        _fadeComponentUpdate(MELODY_VOL, _targetMelodyVol);
        _fadeComponentUpdate(SEQ_VOL, _targetSeqVol);
        _fadeComponentUpdate(KICK2_VOL, _targetKick2Vol);
    }
    #endregion

    #region "Private Implementation"

    private void _init()
    {
        // The listener must be in place before StartClock, which fires its first tick immediately.
        MasterClock.TickEvent.AddListener(_onMasterBeat);
        MasterClock.StartClock();
    }

    private void _onMasterBeat()
    {
        BeatCount += 1;
    }

    /// <summary>
    /// Polls the menu, first song, intermission, random song, combat intro and victory
    /// progressions; each acts only in its own states.
    /// </summary>
    private void _handleState()
    {
        _startNewMenuMusicProgression();
        _firstGameMusicProgression();
        _intermissionProgression();
        _randomSongProgression();
        _combatStartProgression();
        _combatWinProgression();
    }

    // Conclude combat victory and play outro
    private void _combatWinProgression()
    {
        if (State != MusicControlState.PlayingWinMusic)
        {
            return;
        }

        // do not continue until victory music set is complete
        if (CombatWinChime.isPlaying)
        {
            return;
        }
        // Returning to InitialState lets _startNewMenuMusicProgression accept the transition on
        // this frame.
        State = MusicControlState.InitialState;
        _startNewMenuMusicProgression();
    }

    private void _combatStartProgression()
    {
        if (State != MusicControlState.PlayingCombatIntro)
        {
            return;
        }

        // do not continue until start music set is complete
        if (CombatStartChime.isPlaying)
        {
            return;
        }       
        _playCombatMusic();
    }

    private void _playCombatMusic()
    {
        if (State != MusicControlState.PlayingCombatIntro)
        {
            return;
        }

        // Transition to loop
        State = MusicControlState.PlayingCombatMusic;
        // BeatCount restarts so the combat song counts from its own first beat.
        BeatCount = 0;

        // restart synth and drum
        _muteAllComponents();


        // Configure components
        MasterClock.BPM = 200;

        DroneVFO.CurrentKey = NaturalNotes.E;

        DroneVFO.Octave = 1;
        MelodyVFO.Octave = 3;

        MatrixSynth.SetOctave(4);
        MatrixSynth.MaxNotesInChord = 5;
        MatrixSynth.MinimumDensity = 0.1f;
        MatrixSynth.MaximumDensity = 0.25f;

        // set randomizers for much less change
        BeatRandomizer.Randomizer = 0.025f;
        BeatRandomizer.MeasureLength = 8;

        DroneRandomizer.Randomizer = 0.1f;
        DroneRandomizer.MeasureLength = 4;

        DroneVFO.StartTone();

        MelodyRandomizer.Randomizer = 0.05f;
        MelodyRandomizer.MeasureLength = 16;

        // do before song starts, since randomizer will hit
        // on the first beat
        BeatRandomizer.PreLoadBits();

        // start back up
        _unmuteComponent(DRUM_VOL, DRUM_MAX, out _targetDrumVol);
    }

    private void _intermissionProgression()
    {
        if(State != MusicControlState.SilenceBetweenSongs)
        {
            return;
        }

        // With a 60 BPM default intermission, 60 beats is about one minute of silence.
        if (BeatCount < IntermissionBeats)
        {
            return;
        }

        _startRandomSongProgression();
    }

    private void _startRandomSongProgression()
    {
        // Transition to loop
        State = MusicControlState.PlayingRandomSong;

        // only play lead
        _muteAllComponents();

        DroneVFO.StartTone();

        BeatCount = 0;

        // Initialize Timing
        MasterClock.BPM = 10 * Random.Range(3, 9); // 30 - 80 bpm, in multiples of 10 for less chaos

        // Set drone
        DroneVFO.CurrentKey = (NaturalNotes)Random.Range(0, 7); // A-G
        // Excludes the maximum: the drone octave is 1 or 2 and the melody octave is always 3.
        DroneVFO.Octave = Random.Range(1, 3);
        MelodyVFO.Octave = Random.Range(3, 4); // High Octave for soft overblown effect

        // Set synth
        MatrixSynth.SetOctave(Random.Range(1, 5));
        MatrixSynth.MaxNotesInChord = Random.Range(1, 6);
        // Minimum density is 0.10 to 0.40 and maximum is drawn from the minimum up to 0.60, so the
        // maximum never falls below the minimum.
        int minPercent = Random.Range(10, 41);
        float minDensity = minPercent / 100.0f;
        float maxDensity = Random.Range(minPercent, 61) / 100.0f;

        MatrixSynth.MinimumDensity = minDensity;
        MatrixSynth.MaximumDensity = maxDensity;

        // set randomizers for length and degree of randomness in beats
        BeatRandomizer.Randomizer = Random.Range(0, 11) / 100.0f; // From none to 10 percent
        BeatRandomizer.MeasureLength = Random.Range(2, 9) * 2; // 4 to 16 in multiples of 2

        DroneRandomizer.Randomizer = Random.Range(0, 26) / 100.0f; // From none to 25 percent
        DroneRandomizer.MeasureLength = Random.Range(2, 5) * 2; // 4 to 8 in multiples of 2

        MelodyRandomizer.Randomizer = Random.Range(1, 16) / 100.0f; // 1 to 15 percent
        MelodyRandomizer.MeasureLength = Random.Range(2, 9) * 2; //4 to 16 in multiples of 2

        // Song length in beats, 240 to 360 inclusive, used later by _randomSongProgression for its
        // fade and end thresholds.
        _randomSongLengthBeats = Random.Range(240, 361); // song is 240 to 360 beats

        MatrixSynth.InitializeMatrix();

        // do before song starts, since randomizer will hit
        // on the first beat
        BeatRandomizer.PreLoadBits();
        DroneRandomizer.PreLoadBits();

        _firstRandomComponent = _activateRandomSongCompoent();
    }




    /// <summary>
    /// Randomly brings up one of the four components and returns which one, so it can be faded out
    /// later. Drums switch on at full level immediately; the others fade in.
    /// </summary>
    private SongComponent _activateRandomSongCompoent()
    {
        // Returns 0 to 3, matching the SongComponent order.
        int selection = Random.Range(0, 4);

        if(selection == 0)
        {
            _startComponentFade(DRONE_MAX, out _targetDroneVol);
        }

        if(selection == 1)
        {
            _startComponentFade(MELODY_MAX, out _targetMelodyVol);
        }

        if(selection == 2)
        {
            _unmuteComponent(DRUM_VOL, DRUM_MAX, out _targetDrumVol);
        }

        if(selection == 3)
        {
            _startComponentFade(SEQ_MAX, out _targetSeqVol);
        }

        return (SongComponent)selection;
    }

    private void _startMenuMusicProgression()
    {
        if (State != MusicControlState.InitialState)
        {
            return;
        }

        // Transition to loop
        State = MusicControlState.PlayingStartMenuMusic;
        BeatCount = 0;

        // Only the drums (less annoying apparently)
        _muteAllComponents();

        // Loose timing
        MasterClock.BPM = 60;

        DroneVFO.CurrentKey = NaturalNotes.E;

        DroneVFO.Octave = 1;
        MelodyVFO.Octave = 3;

        MatrixSynth.SetOctave(4);
        MatrixSynth.MaxNotesInChord = 5;
        MatrixSynth.MinimumDensity = 0.1f;
        MatrixSynth.MaximumDensity = 0.25f;

        // set randomizers for much less change in patterns
        BeatRandomizer.Randomizer = 0.025f;
        BeatRandomizer.MeasureLength = 8;

        DroneRandomizer.Randomizer = 0.1f;
        DroneRandomizer.MeasureLength = 4;

        // Start drone progression
        DroneVFO.StartTone();

        MelodyRandomizer.Randomizer = 0.05f;
        MelodyRandomizer.MeasureLength = 16;

        // initialize matrix randomizer
        MatrixSynth.InitializeMatrix();

        // do before song starts, since randomizer will hit
        // on the first beat
        BeatRandomizer.PreLoadBits();
        DroneRandomizer.PreLoadBits(); //Plays on start, so play here

        // unmute drums
        _unmuteComponent(DRUM_VOL, DRUM_MAX, out _targetDrumVol);
    }

    /// <summary>
    /// Checked every frame, but only acts from InitialState, so it runs once per entry.
    /// </summary>
    private void _startNewMenuMusicProgression()
    {
        // Only in valid states (and single shot step into title music)
        if (State != MusicControlState.InitialState)
        {
            return;
        }

        // Transition to loop
        State = MusicControlState.PlayingStartMenuMusic;

        Dice dice = Dice.Instance;

        // Random elaborations
        bool doRest = dice.Roll(1, 6) <= 3;
        bool doKick = dice.Roll(1, 6) <= 3;

        BeatCount = 0;

        // Only drum and synth
        _muteAllComponents();

        // Configure components
        MasterClock.BPM = 60; // god tier menu music

        // Configure drone
        DroneVFO.CurrentKey = NaturalNotes.E;
        DroneVFO.Octave = 2;

        // Configure melody
        MelodyVFO.Octave = 3;

        // Configure Sequencer
        MatrixSynth.SetOctave(4);
        MatrixSynth.MaxNotesInChord = 8;
        MatrixSynth.MinimumDensity = 0.15f;
        MatrixSynth.MaximumDensity = 0.5f;
        MatrixSynth.RestOnEight = doRest;

        // set randomizers for much less change
        BeatRandomizer.Randomizer = 0.025f;
        BeatRandomizer.MeasureLength = 8;

        DroneRandomizer.Randomizer = 0.1f;
        DroneRandomizer.MeasureLength = 4;

        DroneVFO.StartTone();

        MelodyRandomizer.Randomizer = 0.05f;
        MelodyRandomizer.MeasureLength = 16;

        // Set up volumes for start music set
        _startComponentFade(DRONE_MAX, out _targetDroneVol);
        _startComponentFade(SEQ_MAX, out _targetSeqVol);

        if(doKick)
        {
            _startComponentFade(KICK2_MAX, out _targetKick2Vol);
        }
        
    }

    // Utility Method for control
    private void _muteAllComponents()
    {
        _muteComponent(DRUM_VOL, out _targetDrumVol);
        _muteComponent(DRONE_VOL, out _targetDroneVol);
        _muteComponent(MELODY_VOL, out _targetMelodyVol);
        _muteComponent(SEQ_VOL, out _targetSeqVol);
        _muteComponent(KICK2_VOL, out _targetKick2Vol);
    }

    /// <summary>
    /// Sets the mixer immediately and also resets the fade target, so no fade-back follows.
    /// </summary>
    private void _muteComponent(string name, out float targetVolStorage)
    {
        targetVolStorage = MUTE_LEVEL;

        CentralMixer.SetFloat(name, MUTE_LEVEL);
    }

    private void _unmuteComponent(string name, float savedVolume, out float targetVolStorage)
    {
        targetVolStorage = savedVolume;

        CentralMixer.SetFloat(name, savedVolume);
    }


    // Other random state control
    private void _randomSongProgression()
    {
        // Measures elapsed, e.g. 20 beats over an 8-beat measure gives 2.5.
        float measureProgression = (float)BeatCount / BeatRandomizer.MeasureLength;

        // The song should last some measure progression so that the last
        // layers of components may ring before the silence period (so there
        // is not an immediate sharp cut to the song's end.

        // Kick in a second component around measure 2
        bool doSecondComponent = measureProgression >= 2.0f;
        // Each stage requires the previous state, so every transition fires only once even though
        // the condition stays true.
        bool nextState = doSecondComponent && (State == MusicControlState.PlayingRandomSong);
        if (nextState)
        {
            State = MusicControlState.PlayingRandomSongSecondComp;
            _secondRandomComponent = _activateRandomSongCompoent();
        }

        // Fade one component back 4 measures before the end. Give things time to ring off.
        float threshold = ((float)_randomSongLengthBeats / BeatRandomizer.MeasureLength) - 4.0f;
        bool closeFirstComponent = measureProgression >= threshold;
        nextState = closeFirstComponent && (State == MusicControlState.PlayingRandomSongSecondComp);
        if (nextState)
        {
            State = MusicControlState.ClosingFirstRandomSongComponent;
            if (Random.value <= 0.5f)
            {
                _stopComponent(_firstRandomComponent);
            } else
            {
                _stopComponent(_secondRandomComponent);
            }
            
        }

        // Set up closing sequence
        bool doClosingProgression = BeatCount >= _randomSongLengthBeats;
        nextState = doClosingProgression && State == MusicControlState.ClosingFirstRandomSongComponent;
        if (nextState)
        {
            State = MusicControlState.EndingSong;
            _fadeOutAll();
        }

        // Buffer time to let things ring out (like a large reverb sent)
        int lateBuffer = _randomSongLengthBeats + 20;
        bool intermissionTime = BeatCount > lateBuffer;
        if (intermissionTime && State == MusicControlState.EndingSong)
        {
            StartSilence();
        }

    }

    private void _stopComponent(SongComponent comp)
    {
        if(comp == SongComponent.Drone)
        {
            _startComponentFade(MUTE_LEVEL, out _targetDroneVol);
        }

        if(comp == SongComponent.Melody)
        {
            _startComponentFade(MUTE_LEVEL, out _targetMelodyVol);
        }

        if(comp == SongComponent.Percussion)
        {
            _startComponentFade(MUTE_LEVEL, out _targetDrumVol);
        }

        if(comp == SongComponent.Sequencer)
        {
            _startComponentFade(MUTE_LEVEL, out _targetSeqVol);
        }
    }

    /// <summary>
    /// Fixed beat schedule: drone at 30, synth at 119, synth fades at 290, drums at 300, all fade
    /// at 320, silence at 330.
    /// </summary>
    private void _firstGameMusicProgression()
    {
        // Bring drone over first
        if(BeatCount >= 30 && State == MusicControlState.PlayingFirstSong)
        {
            State = MusicControlState.PlayingFirstSongDrone;
            _startComponentFade(DRONE_MAX, out _targetDroneVol);
        }

        // then bring up synth
        if (BeatCount >= 119 && State == MusicControlState.PlayingFirstSongDrone)
        {
            State = MusicControlState.PlayingFirstSongSynth;
            // The matrix is cleared right before the sequencer fades in.
            MatrixSynth.ClearMatrix();
            _startComponentFade(SEQ_MAX, out _targetSeqVol);
        }

        if(BeatCount >= 290 && State == MusicControlState.PlayingFirstSongSynth)
        {
            State = MusicControlState.ClosingFirstSongSynth;
            _startComponentFade(MUTE_LEVEL, out _targetSeqVol);
        }

        if(BeatCount >= 300 && State == MusicControlState.ClosingFirstSongSynth)
        {
            State = MusicControlState.ClosingFirstSongDrums;
            _startComponentFade(MUTE_LEVEL, out _targetDrumVol);
        }

        if(BeatCount >= 320 && State == MusicControlState.ClosingFirstSongDrums)
        {
            State = MusicControlState.EndingSong;
            _fadeOutAll(); // Keep this even though nominally redundant (so low vols in instances)
        }

        // Buffer time to let things ring out (like a large reverb sent)
        if(BeatCount >= 330 && State == MusicControlState.EndingSong)
        {
            StartSilence();
        }
    }

    private void _fadeOutAll()
    {
        _startComponentFade(MUTE_LEVEL, out _targetDroneVol);
        _startComponentFade(MUTE_LEVEL, out _targetDrumVol);
        _startComponentFade(MUTE_LEVEL, out _targetMelodyVol);
        _startComponentFade(MUTE_LEVEL, out _targetSeqVol);
        _startComponentFade(MUTE_LEVEL, out _targetKick2Vol);
    }

    /// <summary>
    /// Only records the target; Update moves the mixer toward it each frame.
    /// </summary>
    private void _startComponentFade(float targetVolume, out float setTargetStorage)
    {
        setTargetStorage = targetVolume;
    }

    private void _fadeComponentUpdate(string volumeName, float targetVolume)
    {
        // Reads the current mixer level; the fade continues from whatever level it is at now.
        CentralMixer.GetFloat(volumeName, out float curVol);
        
        // Closehood assign no fade
        float vicinityTolerance = 0.0f;
        bool isUnderVolume = (curVol < targetVolume - vicinityTolerance);
        bool isOverVolume = (curVol > targetVolume + vicinityTolerance);
        if(isOverVolume || isUnderVolume)
        {
            // gentle glide
            float fadeFraction = FadeSpeed * Time.deltaTime;
            float nextVol = Mathf.Lerp(curVol, targetVolume, fadeFraction);

            CentralMixer.SetFloat(volumeName, nextVol);
        }
    }

    #endregion
}
