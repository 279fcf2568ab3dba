using UnityEngine;

/// <summary>
/// The full-screen black mask of scene changes, one object kept across scene loads. Start fades it in, End fades it
/// out and then removes it; both return the seconds the fade takes. Hold shows it at once, HoldTransparent keeps it up
/// but clear, DestroyMe removes it. The loading sign shows while a scene change is covered.
/// </summary>
public class TransitionMaskController : MonoBehaviour
{
	private const float defaultTime = 0.5f;

	private static TransitionMaskController instance;

	private UISprite mask;
	private GameObject loading;
	private float alpha;
	private float target;
	private float fadeTime;
	private bool isEnding;

	private static TransitionMaskController GetMask()
	{
		if (instance == null)
		{
			GameObject go = new GameObject("TransitionMask");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<TransitionMaskController>();
			instance.mask = go.AddComponent<UISprite>();
			instance.loading = new GameObject("Loading");
			instance.loading.transform.parent = go.transform;
		}
		return instance;
	}

	public static float TransitionStart(bool isTransitionScene = true)
	{
		return TransitionStart(defaultTime, isTransitionScene);
	}

	public static float TransitionStart(float time, bool isTransitionScene)
	{
		GetMask().Fade(1f, time, isTransitionScene);
		return time;
	}

	public static float TransitionEnd(float time = defaultTime)
	{
		if (instance == null)
		{
			return 0f;
		}
		instance.Fade(0f, time, false);
		instance.isEnding = true;
		return time;
	}

	public static void TransitionHold(bool isTransitionScene = true)
	{
		GetMask().Fade(1f, 0f, isTransitionScene);
	}

	public static void TransitionHoldTransparent()
	{
		GetMask().Fade(0f, 0f, false);
	}

	public static void DestroyMe()
	{
		if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
	}

	private void Fade(float to, float time, bool showLoading)
	{
		target = to;
		fadeTime = time;
		isEnding = false;
		loading.SetActive(showLoading);
		if (time <= 0f)
		{
			alpha = to;
		}
		mask.color = new Color(0f, 0f, 0f, alpha);
	}

	private void Update()
	{
		float step = fadeTime > 0f ? Time.deltaTime / fadeTime : 1f;
		alpha = Mathf.Clamp(target, alpha - step, alpha + step);
		mask.color = new Color(0f, 0f, 0f, alpha);
		if (isEnding && alpha <= 0f)
		{
			DestroyMe();
		}
	}
}
