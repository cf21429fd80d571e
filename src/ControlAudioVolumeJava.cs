/*
 * Works like ControlAudioVolume, but its Music or SFX tag is a top-level enum.
 */
using UnityEngine;

public enum AudioTypeJava
{
	Music,
	SFX
}

public class ControlAudioVolumeJava : MonoBehaviour
{
	public AudioTypeJava audioType;

	public void SetVolume(float volume)
	{
		audio.volume = volume;
	}
}
