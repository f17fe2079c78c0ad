/*
 * Plays the attached AudioSource's clip as one-shots from Inspector context menu commands,
 * including a three-pitch test chord.
 */
using UnityEngine;

public class SamplePlayer : MonoBehaviour
{
    public NaturalNotes Note;
    public int Octave = 4;

    AudioSource _source;

    void Start()
    {
        // The context menu commands use this reference, so they rely on Start having run.
        _source = GetComponent<AudioSource>();
    }

    void Update()
    {
        
    }

    [ContextMenu("Play Sample")]
    public void PlayRawSample()
    {
        _source.PlayOneShot(_source.clip);
    }

    [ContextMenu("Play Configured")]
    public void PlayConfiguredSample()
    {
        
    }

    [ContextMenu("Play Test Chord")]
    public void PlayTestChord()
    {
        _source.PlayOneShot(_source.clip);
        // Pitch 0.5 halves playback speed, an octave down; pitch 2 doubles it, an octave up, and
        // remains set on the source afterwards.
        _source.pitch = 0.5f;
        _source.PlayOneShot(_source.clip);
        _source.pitch = 2f;
        _source.PlayOneShot(_source.clip);
    }
}
