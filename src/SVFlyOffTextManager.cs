using UnityEngine;

/// <summary>
/// Floating texts on the UI ("+5 Coins", "Out of space!"): a label appears at a position in the
/// HUD camera's space (or the middle of the screen), after a delay rises and fades out over its
/// duration, and is removed. It lives on the UI root and is added there on first use.
/// </summary>
public class SVFlyOffTextManager : MonoBehaviour
{
	public const string FLY_OFF_TEXT_PREFAB = "UIPrefabs/FlyOffText";

	/// <summary>
	/// How far (UI units) a text rises over its life.
	/// </summary>
	public float riseDistance = 80f;

	private static SVFlyOffTextManager _instance;

	public static SVFlyOffTextManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<SVFlyOffTextManager>();
				if (_instance == null && SVUIManager.Instance != null)
				{
					_instance = SVUIManager.Instance.gameObject.AddComponent<SVFlyOffTextManager>();
				}
			}
			return _instance;
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public UILabel SpawnText(string text, Vector3 position, float duration, Color color, bool rise = true, bool fadeOut = true, bool keepOnTop = false, float delay = 0f)
	{
		return SpawnText(text, position, duration, color, 1f, rise, fadeOut, keepOnTop, delay);
	}

	/// <summary>
	/// Shows text at position (HUD camera space), scaled by scale. It waits delay seconds, then
	/// over duration rises (with rise) and fades out (with fadeOut), and is then removed. With
	/// keepOnTop it is drawn above the dialogs.
	/// </summary>
	public UILabel SpawnText(string text, Vector3 position, float duration, Color color, float scale, bool rise, bool fadeOut, bool keepOnTop, float delay)
	{
		SVUIManager ui = SVUIManager.Instance;
		if (ui == null)
		{
			return null;
		}
		GameObject prefab = SVAssetManager.Load<GameObject>(FLY_OFF_TEXT_PREFAB);
		UILabel label = prefab != null ? ui.CreateUIElement<UILabel>(prefab) : null;
		if (label == null)
		{
			label = NGUITools.AddChild<UILabel>(ui.Root.gameObject);
			label.gameObject.layer = SVUIManager.UI_LAYER;
		}
		label.name = "FlyOffText";
		label.text = text;
		label.color = color;
		label.depth = keepOnTop ? 1000 : 100;
		Transform t = label.transform;
		t.position = position;
		Vector3 local = t.localPosition;
		local.z = 0f;
		t.localPosition = local;
		t.localScale = Vector3.one * scale;

		ZTween.Sequence sequence = ZTween.CreateSequence();
		ZTween.Group group = sequence.AddGroup();
		if (rise)
		{
			group.LocalMoveTo(label.gameObject, local + new Vector3(0f, riseDistance, 0f), duration, ZTween.Ease.EaseOutQuad, delay);
		}
		if (fadeOut)
		{
			// Fully visible for the first half, then fading.
			group.FadeTo(label.gameObject, 0f, duration * 0.5f, ZTween.Ease.Linear, delay + duration * 0.5f);
		}
		group.WaitFor(delay + duration);
		sequence.WaitFor(0f, data =>
		{
			if (label != null)
			{
				Destroy(label.gameObject);
			}
		});
		return label;
	}

	public UILabel SpawnTextScreenCenter(string text, float duration)
	{
		return SpawnTextScreenCenter(text, duration, Color.white);
	}

	/// <summary>
	/// As SpawnText, in the middle of the screen.
	/// </summary>
	public UILabel SpawnTextScreenCenter(string text, float duration, Color color, bool rise = true, bool fadeOut = true, bool keepOnTop = false, float delay = 0f)
	{
		SVUIManager ui = SVUIManager.Instance;
		if (ui == null || ui.HudCamera == null)
		{
			return null;
		}
		Vector3 center = ui.HudCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0f));
		return SpawnText(text, center, duration, color, rise, fadeOut, keepOnTop, delay);
	}
}
