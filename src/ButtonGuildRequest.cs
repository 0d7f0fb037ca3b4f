using System;
using UnityEngine;

/// <summary>
/// The guild chat's "ask for help" button: asks the guild for an amount of an item through the
/// player's request of a category. It can be pressed while the request allows a new one;
/// otherwise it shows the time until it does. onRequested runs once a request has gone out.
/// </summary>
public class ButtonGuildRequest : MonoBehaviour
{
	[SerializeField] protected SVButtonCallDelegate _button;
	[SerializeField] protected UILabel _timerLabel;
	[SerializeField] protected UISprite _itemIcon;

	private GuildRequestsManager.RequestCategory _category;
	private ProtoItemAmount _amount;
	private Action _onRequested;
	private bool _initialized;

	private void Awake()
	{
		if (_button == null)
		{
			_button = GetComponent<SVButtonCallDelegate>();
		}
		if (_button != null)
		{
			_button.Clicked += OnClicked;
		}
	}

	private void OnDestroy()
	{
		if (_button != null)
		{
			_button.Clicked -= OnClicked;
		}
	}

	public void Init(GuildRequestsManager.RequestCategory category, ProtoItemAmount amount, Action onRequested)
	{
		_category = category;
		_amount = amount;
		_onRequested = onRequested;
		_initialized = true;
		if (_itemIcon != null && amount != null)
		{
			UIHelper.SetIconForProtoItem(_itemIcon, amount.item);
		}
		UpdateState();
	}

	private void Update()
	{
		if (_initialized)
		{
			UpdateState();
		}
	}

	private void UpdateState()
	{
		GuildRequestsManager.Request request = GuildRequestsManager.Instance != null ? GuildRequestsManager.GetRequest(_category) : null;
		bool canRequest = request != null && request.CanRequest();
		if (_button != null && _button.ButtonCollider != null)
		{
			_button.ButtonCollider.enabled = canRequest;
		}
		if (_timerLabel != null)
		{
			long wait = request != null ? request.GetNextRequestTimestamp() - SVTime.CurrentUnix() : 0;
			_timerLabel.gameObject.SetActive(!canRequest && wait > 0);
			if (wait > 0)
			{
				_timerLabel.text = SVTime.SecondsAsFormattedString((int)wait);
			}
		}
	}

	private void OnClicked(object sender, EventArgs e)
	{
		if (!_initialized || _amount == null || GuildRequestsManager.Instance == null)
		{
			return;
		}
		GuildRequestsManager.Request request = GuildRequestsManager.GetRequest(_category);
		if (!request.CanRequest())
		{
			return;
		}
		request.IssueRequest(_amount.item, _amount.amount, delegate(bool sent)
		{
			if (sent && _onRequested != null)
			{
				_onRequested();
			}
		});
	}
}
