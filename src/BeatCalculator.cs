/*
 * Turns one input clock into slower and faster clocks. Start subscribes _onBeat to InputClock, and
 * each input tick runs two steps. First, _calculateBeatFractions times the gap since the previous
 * tick and splits it into half, quarter and eighth durations. It also gives OneHalf, OneFourth and
 * OneEighth 2, 4 and 8 times the input BPM and restarts them. Then _countWholeBeats ticks Two,
 * Three, Four and Eight once every 2, 3, 4 and 8 input ticks. Any clock field left null is
 * skipped.
 */
using UnityEngine;

public class BeatCalculator : MonoBehaviour
{
    public MusicClock InputClock;
    public MusicClock OneEighth;
    public MusicClock OneFourth;
    public MusicClock OneHalf;
    public MusicClock Two;
    public MusicClock Three;
    public MusicClock Four;
    public MusicClock Eight;

    private float _eighthDuration = 0;
    private float _quarterDuration = 0;
    private float _halfDuration = 0;
    private float _eighthCount;
    private float _quarterCount;
    private float _halfCount;

    /// <summary>
    /// Each counter starts at its period and drops by one per input tick, so its clock first fires
    /// on that tick. For Three, ticks one and two leave 2 and 1, and tick three reaches 0, fires
    /// Three and resets the counter to 3.
    /// </summary>
    private int _twoCount = 2;
    private int _threeCount = 3;
    private int _fourCount = 4;
    private int _eightCount = 8;

    /// <summary>
    /// -1 marks that no input tick has been seen yet. The first tick only stores its time, so the
    /// fractional clocks are first configured on the second tick.
    /// </summary>
    private float _timeOfLastBeat = -1;

    void Start()
    {
        InputClock.TickEvent.AddListener(_onBeat);
    }
    void Update()
    {

    }

    private void _onBeat()
    {
        _calculateBeatFractions();
        _countWholeBeats();
    }

    private void _calculateBeatFractions()
    {
        // First check if this is the first beat
        if (_timeOfLastBeat == -1)
        {
            _timeOfLastBeat = Time.time;
            return; // This is inialization -- bail.
        }

        // Get the time that has passed since the lat tick
        float thisTick = Time.time - _timeOfLastBeat;
        _timeOfLastBeat = Time.time;

        // Divide by 2 for the half and work backwards
        _halfDuration = thisTick * 0.5f;
        _quarterDuration = _halfDuration * 0.5f;
        _eighthDuration = _quarterDuration * 0.5f;

        if (OneHalf != null)
        {
            // These multipliers match the halving above: an input of 120 BPM gives 240, 480 and
            // 960 BPM. StartClock is called again on every input tick after the first.
            OneHalf.BPM = InputClock.BPM * 2;
            OneHalf.StartClock();
        }

        if (OneFourth != null)
        {
            OneFourth.BPM = InputClock.BPM * 4;
            OneFourth.StartClock();
        }

        if (OneEighth != null)
        {
            OneEighth.BPM = InputClock.BPM * 8;
            OneEighth.StartClock();
        }
    }

    private void _countWholeBeats()
    {
        _twoCount -= 1;
        _threeCount -= 1;
        _fourCount -= 1;
        _eightCount -= 1;

        if (_twoCount <= 0)
        {
            _twoCount = 2;
            if (Two != null) 
            { 
                // The clock is ticked first, and only then is its BPM set to the input BPM divided
                // by its period, for example 120 / 4 = 30 for Four.
                Two.DoTick(); 
                Two.BPM = InputClock.BPM / 2;
            }
        }
        if (_threeCount <= 0)
        {
            _threeCount = 3;
            if (Three != null) 
            { 
                Three.DoTick(); 
                Three.BPM = InputClock.BPM / 3;
            }
        }
        if (_fourCount <= 0)
        {
            _fourCount = 4;
            if (Four != null) 
            { 
                Four.DoTick(); 
                Four.BPM = InputClock.BPM / 4;

            }
        }
        if (_eightCount <= 0)
        {
            _eightCount = 8;
            if (Eight != null) 
            { 
                Eight.DoTick(); 
                Eight.BPM = InputClock.BPM / 8;
            }
        }
    }

    private void _countBeatFractions()
    {
        _eighthCount += Time.deltaTime;
        _quarterCount += Time.deltaTime;
        _halfCount += Time.deltaTime;

        if (_eightCount >= _eighthDuration)
        {
            _eighthCount = 0f;
            if (OneEighth != null)
            {
                OneEighth.DoTick();
            }
        }

        if (_quarterCount >= _quarterDuration)
        {
            _quarterCount = 0f;
            if (OneFourth != null)
            {
                OneFourth.DoTick();
            }
        }

        if (_halfCount >= _halfDuration)
        {
            _halfCount = 0f;
            if (OneHalf != null)
            {
                OneHalf.DoTick();
            }
        }
    }
}
