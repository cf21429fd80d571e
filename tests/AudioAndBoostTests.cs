/*
 * Checks AdjustAudioOnStart and ApplyBoosteffect in a fresh scene. Sources tagged by either
 * volume-control class take the music or SFX volume of the WizardManager profile once a frame runs
 * Start. With no WizardManager they stay as they were and a warning goes to the console. A
 * camera's NosEffect clip starts with Boost and stops with Booststop.
 */
using System;
using System.IO;
using UnityEngine;
using static Program;
using Xunit;

public class AudioAndBoostTests : Level
{
	/// <summary>
	/// Builds a GameObject that holds an AudioSource and a T, lets setType pick T's audio type, and
	/// returns the source whose volume the test reads.
	/// </summary>
	private static AudioSource Sound<T>(Action<T> setType) where T : MonoBehaviour
	{
		GameObject sound = new GameObject("sound");
		AudioSource source = sound.AddComponent<AudioSource>();
		setType(sound.AddComponent<T>());
		return source;
	}

	[Fact]
	public void VolumesAreSetByTypeForBothControlClasses()
	{
		WizardManager.UserProfile profile = new GameObject("Wizard").AddComponent<WizardManager>().Profile;
		profile.MusicVolume = 0.25f;
		profile.SFXVolume = 0.75f;
		AudioSource music = Sound<ControlAudioVolume>(c => c.audioType = ControlAudioVolume.AudioType.Music);
		AudioSource sfx = Sound<ControlAudioVolume>(c => c.audioType = ControlAudioVolume.AudioType.SFX);
		AudioSource musicJava = Sound<ControlAudioVolumeJava>(c => c.audioType = AudioTypeJava.Music);
		AudioSource sfxJava = Sound<ControlAudioVolumeJava>(c => c.audioType = AudioTypeJava.SFX);
		new GameObject("Adjust").AddComponent<AdjustAudioOnStart>();
		PlayerLoop.Frame(Step);

		Assert.Equal(new[] { 0.25f, 0.75f, 0.25f, 0.75f }, new[] { music.volume, sfx.volume, musicJava.volume, sfxJava.volume });
	}

	[Fact]
	public void WithoutAProfileNothingChangesAndAWarningIsLogged()
	{
		AudioSource music = Sound<ControlAudioVolume>(c => c.audioType = ControlAudioVolume.AudioType.Music);
		music.volume = 0.5f;
		new GameObject("Adjust").AddComponent<AdjustAudioOnStart>();
		// Console output is captured to read the warning and restored in finally, so a failing
		// frame still leaves later output alone.
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			PlayerLoop.Frame(Step);
		}
		finally
		{
			Console.SetOut(console);
		}

		Assert.Equal(0.5f, music.volume);
		Assert.Contains("Warning: WizardManager.Current is null", output.ToString());
	}

	[Fact]
	public void BoostPlaysNosEffectAndBooststopStopsIt()
	{
		Camera camera = new GameObject("Camera").AddComponent<Camera>();
		Animation animation = camera.gameObject.AddComponent<Animation>();
		animation.AddClip(new AnimationClip(), "NosEffect");
		ApplyBoosteffect boost = new GameObject("Boost").AddComponent<ApplyBoosteffect>();

		boost.Boost(camera);
		Assert.True(animation.IsPlaying("NosEffect"));
		boost.Booststop();
		Assert.False(animation.IsPlaying("NosEffect"));

		Camera plain = new GameObject("Plain").AddComponent<Camera>();
		Animation other = plain.gameObject.AddComponent<Animation>();
		other.AddClip(new AnimationClip(), "Idle");
		// A camera without a NosEffect clip gets no other clip played.
		boost.Boost(plain);
		Assert.False(other.IsPlaying("Idle"));
	}
}
