/*
 * Tags an audio source as Music or SFX; SetVolume writes that source's volume.
 */
using UnityEngine;

public class ControlAudioVolume : MonoBehaviour
{
	public enum AudioType
	{
		Music,
		SFX
	}

	public AudioType audioType;

	public void SetVolume(float volume)
	{
		audio.volume = volume;
	}
}
