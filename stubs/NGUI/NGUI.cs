// Stand-in for the NGUI plug-in (UIWidget, UITweener, TweenColor, UICamera): only the members the scripts call.
// As NGUI does, the host sends OnPress(bool) and OnDrag(Vector2 delta) to the touched object with SendMessage.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
}

public class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

	public Method method;
}

// Fades the widget's color from its present value to the given one over the duration.
public class TweenColor : UITweener
{
	private UIWidget widget;
	private Color from;
	private Color to;
	private float duration;
	private float elapsed;

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor tween = go.GetComponent<TweenColor>();
		if (tween == null)
		{
			tween = go.AddComponent<TweenColor>();
		}
		tween.widget = go.GetComponent<UIWidget>();
		tween.from = tween.widget.color;
		tween.to = color;
		tween.duration = duration;
		tween.elapsed = 0f;
		tween.enabled = true;
		return tween;
	}

	private void Update()
	{
		elapsed += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp(elapsed / duration, 0f, 1f) : 1f;
		float eased = method == Method.EaseIn ? t * t : method == Method.EaseOut ? t * (2f - t) : method == Method.EaseInOut ? t * t * (3f - 2f * t) : t;
		widget.color = Color.Lerp(from, to, eased);
		enabled = t < 1f;
	}
}

public class UICamera : MonoBehaviour
{
	public static Camera currentCamera;

	public static Vector2 lastTouchPosition;
}
