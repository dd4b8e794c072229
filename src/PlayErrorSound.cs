/*
 * Plays the error clip as a one-shot on the audio source.
 */
using UnityEngine;

public class PlayErrorSound : MonoBehaviour
{
  public AudioSource audioSource;
  public AudioClip errorClip;
  public void PlaySound()
  {
    audioSource.PlayOneShot(errorClip);
  }
}
