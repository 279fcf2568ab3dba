// Stand-in for NGUI (Tasharen UI toolkit, 3.x): plain widgets that hold their values, tweens and springs that jump to
// their end value, and UIEventListener, whose OnClick/OnPress messages call its delegates.
using System.Collections.Generic;
using UnityEngine;

// Unscaled: it runs on while Time.timeScale is (nearly) 0.
public static class RealTime { public static float time { get { return (float)Time.real; } } }

public static class NGUITools
{
	static AudioSource source;

	// Plays the clip on one kept sound object and returns its AudioSource.
	public static AudioSource PlaySound(AudioClip clip)
	{
		if (source == null)
		{
			var go = new GameObject("NGUI Sound");
			Object.DontDestroyOnLoad(go);
			source = go.AddComponent<AudioSource>();
		}
		source.clip = clip;
		source.Play();
		return source;
	}

	public static GameObject AddChild(GameObject parent) { return Attach(parent, new GameObject()); }
	public static GameObject AddChild(GameObject parent, GameObject prefab) { return Attach(parent, Object.Instantiate(prefab)); }

	static GameObject Attach(GameObject parent, GameObject go)
	{
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	/// <summary>
	/// Only adds a collider of default size in this stub; NGUI also fits the box to the widget's
	/// bounds.
	/// </summary>
	public static void AddWidgetCollider(GameObject go) { if (go.GetComponent<BoxCollider>() == null) go.AddComponent<BoxCollider>(); }
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void FloatDelegate(GameObject go, float delta);

	public VoidDelegate onClick;
	public BoolDelegate onPress;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

	public static UIEventListener Get(GameObject go) { return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>(); }
}

public class UICamera : MonoBehaviour
{
	public static Camera currentCamera;
	public static Vector2 lastTouchPosition;
}

/// <summary>
/// Fixed at 1 in this stub, unlike NGUI, where it follows the root's scaling settings and the
/// screen height.
/// </summary>
public class UIRoot : MonoBehaviour { public float pixelSizeAdjustment { get { return 1f; } } }

public class UIWidget : MonoBehaviour
{
	public enum Pivot { Center }
	public Color color { get; set; } = Color.white;
	public Pivot pivot { get; set; }
	public int depth { get; set; }
	public int width { get; set; } = 100;
	public int height { get; set; } = 100;
}

public class UIBasicSprite : UIWidget { public float fillAmount { get; set; } = 1f; }
public class UISprite : UIBasicSprite { public string spriteName { get; set; } }
public class UI2DSprite : UIBasicSprite { public Sprite sprite2D { get; set; } }

public class UILabel : UIWidget
{
	public string text { get; set; } = "";
	public int fontSize { get; set; } = 16;
	public int spacingX { get; set; }
	public int spacingY { get; set; }
	public bool applyGradient { get; set; }
}

public class UIPanel : MonoBehaviour
{
	public int depth { get; set; }
	// No clipping region is kept, so nothing is ever out of bounds.
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max) { return Vector3.zero; }
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();
	public OnDragNotification onDragStarted, onDragFinished, onStoppedMoving;
	public bool restrictWithinPanel = true;
	/// <summary>
	/// A zero-size box at the view's own position in this stub, whereas NGUI's bounds enclose the
	/// scroll view's widgets.
	/// </summary>
	public Bounds bounds { get { return new Bounds(transform.localPosition, Vector3.zero); } }
	public void MoveRelative(Vector3 relative) { transform.localPosition = transform.localPosition + relative; }
	/// <summary>
	/// Does nothing in this stub, unlike NGUI, which moves the content back to its starting
	/// position.
	/// </summary>
	public void ResetPosition() { }
}

/// <summary>
/// Reposition only clears the flag in these stubs, whereas NGUI's grid and table also lay out their
/// children.
/// </summary>
public class UIGrid : MonoBehaviour { public bool repositionNow { get; set; } public void Reposition() { repositionNow = false; } }
public class UITable : MonoBehaviour { public bool repositionNow { get; set; } public void Reposition() { repositionNow = false; } }

// A new value (what the player typed) calls onChange, as NGUI's input does on each change.
public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string text = "";
	public string value { get { return text; } set { if (text == value) return; text = value; EventDelegate.Execute(onChange); } }
}
public class UIPopupList : MonoBehaviour { public string value { get; set; } = ""; }
public class UISpriteAnimation : MonoBehaviour { public string namePrefix { get; set; } }

public class UISlider : MonoBehaviour { public float value { get; set; } }
public class UIScrollBar : UISlider { public float barSize { get; set; } = 1f; }

public class UIButton : MonoBehaviour
{
	public Color disabledColor = Color.white;
	public string disabledSprite;
	string normal;
	bool on = true;

	// The sprite shown follows the state, as NGUI's button swaps its sprite.
	public string normalSprite { get { return normal; } set { normal = value; if (on) Show(value); } }
	public bool isEnabled
	{
		get { return enabled && on; }
		set { on = value; Show(value ? normal : disabledSprite); }
	}

	/// <summary>
	/// Empty in this stub, unlike NGUI, which sets the button's colour for its current state.
	/// </summary>
	public void UpdateColor(bool instant) { }

	void Show(string sprite)
	{
		UISprite s = GetComponent<UISprite>();
		if (!string.IsNullOrEmpty(sprite) && s != null) s.spriteName = sprite;
	}
}

// A method of a component, called by name: what a scene sets as a tween's "On Finished" or an input's "On Change" notification.
public class EventDelegate
{
	public MonoBehaviour target;
	public string methodName;
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }
	public static void Execute(List<EventDelegate> list) { foreach (EventDelegate d in list.ToArray()) if (d.target != null) Engine.Call(d.target, d.methodName); }
}

// Tweens jump straight to their end: PlayForward shows "to", PlayReverse and ResetToBeginning show "from"; having
// played, they call onFinished.
public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn }
	public enum Style { Once, PingPong }
	public Method method;
	public Style style;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	protected abstract void Show(bool atEnd);
	public void PlayForward() { enabled = true; Show(true); EventDelegate.Execute(onFinished); }
	public void PlayReverse() { enabled = true; Show(false); EventDelegate.Execute(onFinished); }
	public void ResetToBeginning() { Show(false); }
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;
	protected override void Show(bool atEnd) { transform.localPosition = atEnd ? to : from; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition tp = go.GetComponent<TweenPosition>() ?? go.AddComponent<TweenPosition>();
		tp.from = go.transform.localPosition;
		tp.to = pos;
		tp.duration = duration;
		tp.PlayForward();
		return tp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;
	protected override void Show(bool atEnd) { transform.localScale = atEnd ? to : from; }
}

public class TweenColor : UITweener
{
	public Color from = Color.white, to = Color.white;
	protected override void Show(bool atEnd) { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = atEnd ? to : from; }
}

public class TweenHeight : UITweener
{
	public int from = 100, to = 100;
	protected override void Show(bool atEnd) { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.height = atEnd ? to : from; }
}

public class SpringPanel : MonoBehaviour
{
	public float strength = 10f;

	// Moves the panel to its target at once.
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
		sp.strength = strength;
		go.transform.localPosition = pos;
		return sp;
	}
}
