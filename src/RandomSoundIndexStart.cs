/*
 * Each time the object is enabled, moves the audio source's playback position to a random point
 * within its clip, which must be assigned.
 */
using System;
using UnityEngine;

public class RandomSoundIndexStart : MonoBehaviour
{
  public AudioSource MyAudio;

  void Start()
  {
    
  }

  void Update()
  {
    
  }

  void OnEnable()
  {
    SetRandomIndex();
  }

  public void SetRandomIndex()
  {
    MyAudio.time = UnityEngine.Random.Range(0.0f, MyAudio.clip.length);
  }
}
