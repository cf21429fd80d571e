/*
 * Shares the last awoken instance as Current; its profile's music and SFX volumes start at 1.
 */
using UnityEngine;

public class WizardManager : MonoBehaviour
{
	public class UserProfile
	{
		public float MusicVolume = 1f;

		public float SFXVolume = 1f;
	}

	public static WizardManager Current;

	public UserProfile Profile = new UserProfile();

	public static bool HasCurrent => Current != null;

	private void Awake()
	{
		Current = this;
	}
}
