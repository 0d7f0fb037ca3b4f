using UnityEngine;

/// <summary>
/// A floating "+N" label with the bonus icon, shown over a source when it gives its bonus. It
/// keeps to the screen position of the building it was started on, rises a little over its
/// lifetime and then removes itself.
/// </summary>
public class AreaOfEffectBonusIndicator : MonoBehaviour
{
	[SerializeField]
	protected UILabel _label;

	[SerializeField]
	protected UISprite _sprite;

	[SerializeField]
	protected float _lifetime = 2f;

	[SerializeField]
	protected float _risePixels = 40f;

	private Transform _target;
	private float _elapsed;

	public void Init(string bonusText, AreaOfEffectType aoeType, Transform target)
	{
		_target = target;
		_elapsed = 0f;
		if (_label != null)
		{
			_label.text = bonusText;
		}
		if (_sprite != null)
		{
			AreaOfEffectView.SetSpriteWithAreaOfEffectType(_sprite, aoeType);
		}
		UpdatePosition();
	}

	void Update()
	{
		_elapsed += Time.deltaTime;
		if (_target == null || _elapsed >= _lifetime)
		{
			Destroy(gameObject);
			return;
		}
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		if (_target == null)
		{
			return;
		}
		Camera worldCamera = Camera.main;
		Camera uiCamera = UICamera.mainCamera;
		if (worldCamera == null || uiCamera == null)
		{
			return;
		}
		Vector3 screen = worldCamera.WorldToScreenPoint(_target.position);
		screen.y += _risePixels * Mathf.Clamp01(_elapsed / _lifetime);
		Vector3 world = uiCamera.ScreenToWorldPoint(screen);
		world.z = transform.position.z;
		transform.position = world;
	}
}
