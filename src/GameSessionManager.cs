/*
 * Awake publishes the instance in Current; the latest one to wake replaces any earlier one.
 */
using UnityEngine;

public class GameSessionManager : MonoBehaviour
{
	public static GameSessionManager Current;

	public float gameStartTime;

	private void Awake()
	{
		Current = this;
	}
}
