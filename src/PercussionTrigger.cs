using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plays the AudioSource's own clip once per clock tick; overlapping hits are allowed by
/// PlayOneShot.
/// </summary>
public class PercussionTrigger : MonoBehaviour
{
    // Control Settings
    public MusicClock Clock;

    // Audio Source
    private AudioSource _source;

    // Start is called before the first frame update
    void Start()
    {
        if(Clock != null)
        {
            Clock.TickEvent.AddListener(Strike);    
        }
        // Expects an AudioSource on the same GameObject.
        _source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Strike()
    {
        _source.PlayOneShot(_source.clip);
    }
}
