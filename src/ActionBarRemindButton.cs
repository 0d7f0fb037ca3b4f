using System.Collections;
using UnityEngine;

/// <summary>
/// The action bar button that reminds a franchise partner: ready to remind, or counting down
/// until the next reminder may be sent (disabled meanwhile).
/// </summary>
public class ActionBarRemindButton : ActionBarButton
{
	public GameObject remindContainer;
	public GameObject cooldownContainer;
	public UILabel cooldownLabel;

	/// <summary>
	/// The partner to remind.
	/// </summary>
	public string PlayerId { get; private set; }

	private long _cooldownEnd;

	/// <summary>
	/// Shows the time left until endTime (unix seconds) and disables the button until then; then
	/// it turns back to remind. With showRemindAtEnd false it stays on the countdown's end state
	/// (disabled) until ShowRemind is called.
	/// </summary>
	public void ShowCooldown(long endTime, string playerId, bool showRemindAtEnd)
	{
		PlayerId = playerId;
		_cooldownEnd = endTime;
		SetColliderEnabled(false);
		if (remindContainer != null)
		{
			remindContainer.SetActive(false);
		}
		if (cooldownContainer != null)
		{
			cooldownContainer.SetActive(true);
		}
		StopAllCoroutines();
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(CountDown(showRemindAtEnd));
		}
		UpdateCooldownLabel();
	}

	/// <summary>
	/// Shows the button ready to remind that player.
	/// </summary>
	public void ShowRemind(string playerId)
	{
		PlayerId = playerId;
		StopAllCoroutines();
		SetColliderEnabled(true);
		if (remindContainer != null)
		{
			remindContainer.SetActive(true);
		}
		if (cooldownContainer != null)
		{
			cooldownContainer.SetActive(false);
		}
	}

	private IEnumerator CountDown(bool showRemindAtEnd)
	{
		while (SVTime.SecondsUntil(_cooldownEnd) > 0)
		{
			UpdateCooldownLabel();
			yield return new WaitForSeconds(1f);
		}
		UpdateCooldownLabel();
		if (showRemindAtEnd)
		{
			ShowRemind(PlayerId);
		}
	}

	private void UpdateCooldownLabel()
	{
		if (cooldownLabel != null)
		{
			long left = SVTime.SecondsUntil(_cooldownEnd);
			cooldownLabel.text = SVTime.SecondsAsFormattedString((int)(left > 0 ? left : 0));
		}
	}
}
