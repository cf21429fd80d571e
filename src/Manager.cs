using System;
using System.Collections;
using UnityEngine;

public class Manager : MonoBehaviour
{
	public static bool Release;

	/// <summary>
	/// Runs the routine as a coroutine, then calls done when it is given.
	/// </summary>
	public Coroutine StartCoroutine(IEnumerator routine, Action done)
	{
		return StartCoroutine(RunThenCall(routine, done));
	}

	private IEnumerator RunThenCall(IEnumerator routine, Action done)
	{
		while (routine.MoveNext())
		{
			yield return routine.Current;
		}
		done?.Invoke();
	}
}
