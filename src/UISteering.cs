/*
 * A touch steering wheel for NGUI. Pressing records where the drag is measured from, and dragging
 * turns the touch's angle around the target into a wheel angle. Update rotates the target toward
 * that angle and publishes it as position.x, from -1 to 1. Releasing resets the wheel and fades
 * the widgets out again. A press within doubleTapTimeWindow of the previous one sends
 * doubleTabMethodeName to doubleTapMessageTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Drag Object")]
public class UISteering : MonoBehaviour
{
	public Transform target;
	private Vector3 userInitTouchPos;
	public int tapCount;
	public bool normalize;
	public Vector2 position;
	public UIWidget[] widgetsToFade;
	public Transform[] widgetsToCenter;
	private float lastTapTime;
	public GameObject doubleTapMessageTarget;
	public string doubleTabMethodeName;
	private float tempAngle;
	private float oldTempAngle;
	public Vector3 scale = Vector3.one;
	public float radius = 40f;
	public bool centerOnPress = true;
	public float deadZone = 2f;
	public float fadeOutAlpha = 0.2f;
	public float fadeOutDelay = 1f;
	public float doubleTapTimeWindow = 0.5f;
	/// <summary>
	/// In mode 0 the touch angle is followed directly. Modes 1 and 2 add angle changes to the
	/// current angle, and mode 2 also starts from the angle at the moment of pressing.
	/// </summary>
	private int selModeInt = 2;
	private static bool enumeratedSteerings;

	private void Awake()
	{
		userInitTouchPos = Vector3.zero;
	}

	private void Start()
	{
		StartCoroutine(fadeOutJoystick());
	}

	private IEnumerator fadeOutJoystick()
	{
		yield return new WaitForSeconds(fadeOutDelay);
		foreach (UIWidget widget in widgetsToFade)
		{
			Color lastColor = widget.color;
			Color newColor = lastColor;
			newColor.a = fadeOutAlpha;
			TweenColor.Begin(widget.gameObject, 0.5f, newColor).method = UITweener.Method.EaseOut;
		}
	}

	public void OnPress(bool pressed)
	{
		if (target != null)
		{
			if (pressed)
			{
				// Stopping coroutines cancels a pending fade-out, so the widgets stay visible
				// while steering.
				StopAllCoroutines();
				if (Time.time < lastTapTime + doubleTapTimeWindow)
				{
					if (doubleTapMessageTarget != null && doubleTabMethodeName != string.Empty)
					{
						doubleTapMessageTarget.SendMessage(doubleTabMethodeName, SendMessageOptions.DontRequireReceiver);
						tapCount++;
					}
					else
					{
						Debug.LogWarning("Double Tab on Joystick but no Reciever or Methodename available");
					}
				}
				else
				{
					tapCount = 1;
				}
				lastTapTime = Time.time;
				Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition);
				// Distance 0 gives the ray's origin, the touch point on the UI camera, with z then
				// flattened.
				Vector3 pointWorldCamscreen = ray.GetPoint(0f);
				pointWorldCamscreen.z = 0f;
				if (centerOnPress)
				{
					userInitTouchPos = pointWorldCamscreen;
					foreach (UIWidget widget in widgetsToFade)
					{
						TweenColor.Begin(widget.gameObject, 0.1f, Color.white).method = UITweener.Method.EaseIn;
					}
					foreach (Transform widget in widgetsToCenter)
					{
						widget.position = userInitTouchPos;
					}
				}
				else
				{
					if (selModeInt == 0 || selModeInt == 2)
					{
						userInitTouchPos = target.position;
					}
					else
					{
						userInitTouchPos = pointWorldCamscreen;
					}
					foreach (UIWidget widget in widgetsToFade)
					{
						TweenColor.Begin(widget.gameObject, 0.1f, Color.white).method = UITweener.Method.EaseIn;
					}
					// A zero delta makes OnDrag take the current angle as its reference instead of
					// adding a change.
					OnDrag(Vector2.zero);
				}
			}
			else
			{
				ResetJoystick();
			}
		}
	}

	private void OnDrag(Vector2 delta)
	{
		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.lastTouchPosition);
		Vector3 point = ray.GetPoint(0f);
		Vector3 offset = point - userInitTouchPos;
		if (offset.x != 0f || offset.y != 0f)
		{
			offset = target.InverseTransformDirection(offset);
			offset.Scale(scale);
			offset = target.TransformDirection(offset);
			offset.z = 0f;
		}
		point.z = 0f;
		Vector3 fromCenter = point - target.position;
		// Atan2(x, y) measures clockwise from up: a touch directly right of the target gives 90
		// degrees, and directly left gives -90.
		float angle = Mathf.Atan2(fromCenter.x, fromCenter.y) * 180f / (float)Math.PI;
		if (delta == Vector2.zero)
		{
			oldTempAngle = angle;
			if (selModeInt == 2)
			{
				tempAngle = angle;
			}
		}
		else if (Mathf.Abs(angle - oldTempAngle) >= 30f)
		{
			if (selModeInt == 1 || selModeInt == 2)
			{
				oldTempAngle = angle;
			}
			return;
		}
		if (selModeInt == 0)
		{
			tempAngle = angle;
		}
		else if (selModeInt == 1 || selModeInt == 2)
		{
			// For example, with tempAngle 40 and the angle moving from 10 to 25, tempAngle becomes
			// 55.
			tempAngle = Mathf.Clamp(tempAngle + (angle - oldTempAngle), -180f, 180f);
		}
		oldTempAngle = angle;
		Vector3 position = target.position;
		position.z = 0f;
		target.position = position;
	}

	private void Update()
	{
		if (!enumeratedSteerings)
		{
			enumeratedSteerings = true;
		}
		// At exactly ±180, neither the rotation nor position is updated.
		if (tempAngle > -180f && tempAngle < 180f)
		{
			// The angle is negated so that a rightward touch turns clockwise about Z. position.x
			// is the angle scaled to ±1; for example, 90 degrees gives 0.5.
			target.rotation = Quaternion.Slerp(target.rotation, Quaternion.Euler(0f, 0f, tempAngle * -1f), Time.deltaTime * 25f);
			position.x = tempAngle / 180f;
			position.y = 0f;
		}
	}

	public void ResetJoystick()
	{
		tapCount = 0;
		position = Vector2.zero;
		tempAngle = 0f;
		target.rotation = Quaternion.Euler(Vector3.zero);
		if (gameObject.activeSelf)
		{
			StartCoroutine(fadeOutJoystick());
		}
	}

	public void Disable()
	{
		gameObject.SetActive(false);
		enumeratedSteerings = false;
	}
}
