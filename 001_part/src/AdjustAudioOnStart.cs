using UnityEngine;

public class AdjustAudioOnStart : MonoBehaviour
{
	private void Start()
	{
		// Without a current profile no saved volumes exist, so every volume is left as it is.
		if (!WizardManager.HasCurrent)
		{
			Debug.LogWarning("WizardManager.Current is null ", this);
			return;
		}
		float musicVolume = WizardManager.Current.Profile.MusicVolume;
		float sfxVolume = WizardManager.Current.Profile.SFXVolume;
		// Music and SFX controls take their own saved value. Any other audio type is left
		// unchanged.
		ControlAudioVolume[] array = UnityEngine.Object.FindObjectsOfType(typeof(ControlAudioVolume)) as ControlAudioVolume[];
		if (array != null && array.Length > 0)
		{
			ControlAudioVolume[] array2 = array;
			foreach (ControlAudioVolume controlAudioVolume in array2)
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
		ControlAudioVolumeJava[] array3 = UnityEngine.Object.FindObjectsOfType(typeof(ControlAudioVolumeJava)) as ControlAudioVolumeJava[];
		if (array3 != null && array3.Length > 0)
		{
			ControlAudioVolumeJava[] array4 = array3;
			foreach (ControlAudioVolumeJava controlAudioVolumeJava in array4)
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
