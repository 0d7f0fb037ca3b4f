/*
 * Shows one queued message of the day at a time on a HUD icon, rotating through the queue and
 * showing a countdown when a message has an expiry. AddMotd and RemoveMotd change the list and can
 * pull the next poll forward to now. Update then advances to the next message and schedules the
 * following poll. While the object is active, a coroutine refreshes the countdown label every
 * second. The icon hides itself when the list empties or a runtime flag turns HUD icons off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MotdHudIcon : MonoBehaviour
{
	private void OnEnable()
	{
		// Stopping first keeps a single timer loop running after the object is enabled again.
		base.StopAllCoroutines();
		base.StartCoroutine(this.CheckTimers());
	}

	private void OnDisable()
	{
		base.StopAllCoroutines();
	}

	private IEnumerator CheckTimers()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);
			this.UpdateTimerLabel();
		}
	}

	public void AddMotd(ProtoMotd motd, bool immediate = false)
	{
		if (motd == null || this._currentMotd == motd)
		{
			return;
		}
		if (!this._motds.Contains(motd))
		{
			this._motds.Add(motd);
		}
		// Polling now makes Update show a message on its next allowed frame instead of waiting out
		// the current interval.
		if (this._currentMotd == null || immediate)
		{
			this.nextPoll = SVDateTime.Now;
		}
		if (!base.gameObject.activeSelf && !SVZRuntime.GetOrDefault("MotdDisableHudIcons", false) && motd.CanShowHudIcon())
		{
			base.gameObject.SetActive(true);
		}
	}

	public void RemoveMotd(ProtoMotd motd)
	{
		int index = this._motds.IndexOf(motd);
		if (index < 0)
		{
			return;
		}
		this._motds.RemoveAt(index);
		// Removing a message that is not shown leaves the icon unchanged until the next regular
		// cycle.
		if (this._currentMotd == motd)
		{
			if (this._motds.Count > 0)
			{
				this.nextPoll = SVDateTime.Now;
			}
			else
			{
				this.SetMotd(null);
			}
		}
	}

	private void SetMotd(ProtoMotd motd)
	{
		if (motd == null)
		{
			this._cycling = true;
			this._currentMotd = null;
			this._cycling = false;
			if (this._motds.Count == 0)
			{
				base.gameObject.SetActive(false);
			}
			return;
		}
		// A message that can no longer show an icon is dropped from the list, and an immediate
		// poll moves on to the next one.
		if (!motd.CanShowHudIcon())
		{
			this.RemoveMotd(motd);
			this.nextPoll = SVDateTime.Now;
			return;
		}
		if (motd == this._currentMotd)
		{
			return;
		}
		// With no icon name, the current message stays in place.
		if (string.IsNullOrEmpty(motd.hudIcon))
		{
			return;
		}
		this._cycling = true;
		if (this._icon != null)
		{
			UIHelper.SetIcon(this._icon, motd.hudIcon, 0f);
		}
		this._currentMotd = motd;
		this.UpdateTimerLabel();
		this._cycling = false;
	}

	private void Update()
	{
		if (!SVEntityChunkManager.AllEntitiesLoaded || SVVisitModeManager.VisitMode)
		{
			return;
		}
		if (SVDateTime.Now < this.nextPoll)
		{
			return;
		}
		// While a swap is marked in progress, polling backs off for two seconds.
		if (this._cycling)
		{
			this.nextPoll = SVDateTime.Now.AddSeconds(2.0);
			return;
		}
		int pollSeconds = 60;
		if (SVZRuntime.GetOrDefault("MotdDisableHudIcons", false))
		{
			if (base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(false);
			}
		}
		else
		{
			if (!base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(true);
			}
			this.CycleHud();
			// long.MaxValue means no countdown. Otherwise the poll lands just after expiry when that
			// is sooner than 60 seconds; for example, 30 seconds left gives a poll in 31 seconds instead of 60.
			if (this._currentMotd != null && this._currentMotd.AutopopExpirationTime != 9223372036854775807L)
			{
				pollSeconds = Math.Min(pollSeconds, 1 + (int)SVTime.SecondsUntil(this._currentMotd.AutopopExpirationTime));
			}
		}
		this.nextPoll = SVDateTime.Now.AddSeconds((double)pollSeconds);
	}

	private void CycleHud()
	{
		if (this._cycling)
		{
			return;
		}
		// Picks the message after the current one, wrapping to the start. With A, B and C queued
		// and C shown, the index resets to 0 and A comes next. An empty list yields null, which
		// hides the icon.
		int index = 0;
		if (this._currentMotd != null && this._motds.Count > 1)
		{
			index = this._motds.IndexOf(this._currentMotd);
			if (index < 0 || index + 1 >= this._motds.Count)
			{
				index = 0;
			}
			else
			{
				index++;
			}
		}
		ProtoMotd protoMotd = this._motds.ElementAtOrDefault(index);
		this.SetMotd(protoMotd);
	}

	private void OnHudClick()
	{
		if (this._currentMotd == null)
		{
			return;
		}
		if (MotdManager.Instance != null)
		{
			MotdManager.Instance.ShowMotdFromHud(this._currentMotd);
		}
	}

	private void UpdateTimerLabel()
	{
		if (this._currentMotd != null)
		{
			if (this._currentMotd.AutopopExpirationTime == 9223372036854775807L)
			{
				if (this._timerGroup != null)
				{
					this._timerGroup.SetActive(false);
				}
			}
			else
			{
				if (this._timerGroup != null)
				{
					this._timerGroup.SetActive(true);
				}
				if (this._label != null)
				{
					int secondsLeft = (int)SVTime.SecondsUntil(this._currentMotd.AutopopExpirationTime);
					this._label.text = SVTime.SecondsAsFormattedString(secondsLeft, 3);
				}
			}
		}
	}

	private const float kFadeTime = 2f;

	[SerializeField]
	protected UISprite _icon;

	[SerializeField]
	protected UILabel _label;

	[SerializeField]
	protected GameObject _timerGroup;

	private List<ProtoMotd> _motds = new List<ProtoMotd>(0);

	private ProtoMotd _currentMotd;

	private bool _cycling;

	private DateTime nextPoll;
}
