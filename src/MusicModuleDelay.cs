using System.Collections.Generic;
using UnityEngine;

// Generic utility class used to delay instance objects until on the 
// specified cycle.
public class MusicModuleDelay : MonoBehaviour
{
    // Control (set in prefab on group component or per instance)
    public MusicClock BeatClock;
    /// <summary>
    /// Ticks to wait before enabling the objects, and ticks to keep them enabled; a duration of
    /// zero or less keeps them on forever.
    /// </summary>
    public int BeatsToDelay;
    public int BeatDuration;

    // In scene targets
    public List<GameObject> ObjectsToDelayList;

    // Runtime State
    /// <summary>
    /// _numBeatsWaited counts every tick, even when not waiting, so call ResetDelay before
    /// StartWait for a clean count.
    /// </summary>
    private int _numBeatsWaited = 0;
    private bool _isWaiting = false;
    private bool _isRunning = false;
    private bool _isStopped = false;

    // Start is called before the first frame update
    void Start()
    {
        // BeatClock must be set, or Start throws.
        BeatClock.TickEvent.AddListener(_onBeat);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ResetDelay()
    {
        _numBeatsWaited = 0;

        _disableObjectList();
    }

    public void StartWait()
    {
        _isWaiting = true;
        _isStopped = false;
    }

    public void StopBeatCount()
    {
        _isWaiting = false;
        _isStopped = true;
    }

    // Event Handlers
    private void _onBeat()
    {
        _numBeatsWaited += 1;

        // The +1 means BeatsToDelay 0 still enables on the first tick after StartWait.
        bool turnOn = (_numBeatsWaited >= (BeatsToDelay + 1));
        if (_isWaiting && turnOn)
        {
            _enableObjectList();
            _numBeatsWaited = 0;
            _isWaiting = false;
            _isRunning = true;
            return;
        }

        // Only turn off if duration is specified as positive.
        if(BeatDuration <= 0)
        {
            return;
        }

        // Wait until duration is complete to turn off
        bool turnOff = (_numBeatsWaited >= (BeatDuration + 1));
        if (_isRunning && turnOff)
        {
            _disableObjectList();
            _numBeatsWaited = 0;
            // Switching back to waiting repeats the delay and duration cycle until StopBeatCount.
            _isWaiting = !_isStopped;
            _isRunning = false;
            return;
        }
    }

    // Helpers
    private void _disableObjectList()
    {
        foreach (GameObject obj in ObjectsToDelayList)
        {
            obj.SetActive(false);
        }
    }

    private void _enableObjectList()
    {
        foreach (GameObject obj in ObjectsToDelayList)
        {
            obj.SetActive(true);
        }
    }
}
