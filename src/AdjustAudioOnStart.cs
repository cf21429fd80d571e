/*
 * On start, applies the current profile's music and SFX volumes to every ControlAudioVolume and
 * ControlAudioVolumeJava in the scene, choosing the volume by each control's audio type. Controls
 * of any other type keep their own volume. Without a current WizardManager it only logs a warning
 * and changes nothing.
 */
using UnityEngine;

public class AdjustAudioOnStart : MonoBehaviour
{
	private void Start()
	{
		if (!WizardManager.HasCurrent)
		{
			Debug.LogWarning("WizardManager.Current is null ", this);
			return;
		}
		float musicVolume = WizardManager.Current.Profile.MusicVolume;
		float sfxVolume = WizardManager.Current.Profile.SFXVolume;
		// Controls are searched for only once, at Start, so controls created later are not
		// adjusted.
		ControlAudioVolume[] controls = UnityEngine.Object.FindObjectsOfType(typeof(ControlAudioVolume)) as ControlAudioVolume[];
		if (controls != null && controls.Length > 0)
		{
			foreach (ControlAudioVolume controlAudioVolume in controls)
			{
				if (controlAudioVolume.audioType == ControlAudioVolume.AudioType.Music)
				{
					controlAudioVolume.SetVolume(musicVolume);
				}
				else if (controlAudioVolume.audioType == ControlAudioVolume.AudioType.SFX)
				{
					controlAudioVolume.SetVolume(sfxVolume);
				}
			}
		}
		ControlAudioVolumeJava[] javaControls = UnityEngine.Object.FindObjectsOfType(typeof(ControlAudioVolumeJava)) as ControlAudioVolumeJava[];
		if (javaControls != null && javaControls.Length > 0)
		{
			foreach (ControlAudioVolumeJava controlAudioVolumeJava in javaControls)
			{
				if (controlAudioVolumeJava.audioType == AudioTypeJava.Music)
				{
					controlAudioVolumeJava.SetVolume(musicVolume);
				}
				else if (controlAudioVolumeJava.audioType == AudioTypeJava.SFX)
				{
					controlAudioVolumeJava.SetVolume(sfxVolume);
				}
			}
		}
	}
}
