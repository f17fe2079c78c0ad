using UnityEngine;
using UnityEngine.Events;

// Generates regular musical beats with pulses tied to musical timing.
// Many other music circuits tie back to this as an input (for tempo and rhythm)
// or an output (on which reactions are triggered).
// Supports external clock control (if set on instance) or autonomous clock
// if on its own GameObject with BPM measure
public class MusicClock : MonoBehaviour
{
    // Relies on instance control of clock ties 
    [UnityEngine.Header("Set on Instance (optional)")]
    public MusicClock ClockControl;
    /// <summary>
    /// When true, this clock never advances on its own time and only fires through DoTick or the
    /// control clock's events.
    /// </summary>
    public bool UseClockControl = false;

    // Clock Settings
    [UnityEngine.Header("Clock Outputs for use")]
    public UnityEvent TickEvent = new UnityEvent();

    [UnityEngine.Header("Settings")]
    public int BPM = 120;

    // Clock Indicator (compare with external hardware)
    [UnityEngine.Header("Flashes on tick")]
    public Color Indicator = Color.black;
    /// <summary>
    /// Seconds the indicator stays green after each tick before returning to black.
    /// </summary>
    private float _indicatorTimeSec = 0.2f;

    // Runtime Variables
    private float _timeRemaining = 0.0f;
    private bool _isRunning = false;
    private float _indicatorActiveTime = 0.0f;
    /// <summary>
    /// Counts down one minute of frame time for the BPM measurement in _debugCountBPM.
    /// </summary>
    private float _minuteCountRemaining = 60.0f;


    // DEBUGGING VARS
    private int _debugNumBeats = 0;
    private int _debugActualBpm = 0;
    private bool _debugCountComplete = false;

    // Start is called before the first frame update
    void Start()
    {
           
    }

    // Update is called once per frame
    void Update()
    {
        _autoTick();
        _manageIndicator();
    }

    // A relaying clock leaves its control clock when destroyed
    void OnDestroy()
    {
        StopClock();
    }

    /// <summary>
    /// With a control clock set, ticks are relayed from its TickEvent; otherwise the first tick
    /// fires immediately and the countdown starts.
    /// </summary>
    public void StartClock()
    {
        _isRunning = true;
        if(this.ClockControl != null)
        {
            // Removing first keeps a single listener however often the clock is started.
            ClockControl.TickEvent.RemoveListener(_announceTick);
            ClockControl.TickEvent.AddListener(_announceTick);
            return;
        }
        _setNextTimeout();   
        _announceTick();
    }
    public void StopClock() 
    {
        _isRunning = false;
        if (this.ClockControl != null)
        {
            ClockControl.TickEvent.RemoveListener(_announceTick);
        }
    }

    [UnityEngine.ContextMenu("Do Tick")]
    public void DoTick()
    {
        _announceTick();
    }
    
    private void _autoTick()
    {
        // Driven by the clock control instead
        if (this.ClockControl != null)
        {
            return;
        }

        // Clock is not autonomous here
        if (this.UseClockControl) 
        {
            return;
        }

        // Turn clock off
        if(!_isRunning)
        {
            // Forces the indicator dark while stopped so a stale flash does not linger.
            Indicator = Color.black;
            return;
        }

        // Clock is iff no clock control set and is ready to fire
        if (_isNextTrigger())
        {
            // Tick first, then start the next countdown from the leftover negative time, and let
            // this frame's time count toward it, so late frames do not slow the tempo.
            float overshoot = _timeRemaining;
            _announceTick();
            _setNextTimeout();
            _timeRemaining += overshoot;
        }

        // Count down toward the next beat
        _advanceClock();
    }

    private bool _isNextTrigger()
    {
        return (_timeRemaining <= 0.0f);
    }

    private void _advanceClock()
    {
        _timeRemaining -= Time.deltaTime;
    }

    private void _announceTick()
    {
        TickEvent.Invoke();
        Indicator = Color.green;
        _indicatorActiveTime = 0.0f;
    }

    private void _setNextTimeout()
    {
        // Seconds per beat, e.g. 120 BPM gives 0.5 s and 40 BPM gives 1.5 s. BPM of zero would
        // divide to infinity.
        float timeout = 60.0f / BPM;

        _timeRemaining = timeout;
    }

    private void _manageIndicator()
    {
        // The timer stops growing once it passes the limit, and _announceTick resets it to zero.
        if(_indicatorActiveTime >= _indicatorTimeSec)
        {
            Indicator = Color.black;
            return;
        }
        
        _indicatorActiveTime += Time.deltaTime;
    }

    private void _debugCountTicks()
    {
        _debugNumBeats++;
    }

    private void _debugCountBPM()
    {
        // debug count complete
        if(_debugCountComplete)
        {
            return;
        }

        // minute complete
        if(_minuteCountRemaining <= 0.0f)
        {
            _debugActualBpm = _debugNumBeats;
            _debugCountComplete = true;
            return;
        }

        // still counting
        _minuteCountRemaining -= Time.deltaTime;
    }

}
