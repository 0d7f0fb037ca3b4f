using System.Collections.Generic;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

/// <summary>
/// Shows the resources a building (or, without one, the game) hands out as doobers: each queued
/// resource rises as a "+N item" text from where it comes from, one after another, flyupInterval
/// seconds apart. The inventory has already been credited; this is only what the player sees.
/// </summary>
public class ResourceSpawner : MonoBehaviour
{
	private class QueuedResource
	{
		public ProtoItemAmount Item;
		public SVDooberPath Path;
		public bool ShowFlyoffText;
		public DooberParamsContextName Context;
		public float UiOffset;
		public float FlyupInterval;
	}

	private static ResourceSpawner _globalSpawner;

	/// <summary>
	/// The spawner for resources that come from no building.
	/// </summary>
	public static ResourceSpawner GlobalSpawner
	{
		get
		{
			if (_globalSpawner == null)
			{
				GameObject go = new GameObject("GlobalResourceSpawner");
				DontDestroyOnLoad(go);
				_globalSpawner = go.AddComponent<ResourceSpawner>();
			}
			return _globalSpawner;
		}
	}

	private readonly Queue<QueuedResource> _queue = new Queue<QueuedResource>();
	private float _nextSpawnTime;

	/// <summary>
	/// Queues a resource rising from this spawner's object.
	/// </summary>
	public void EnqueueResource(ProtoItemAmount item, bool showFlyoffText, DooberParamsContextName context)
	{
		EnqueueResource(item, new SVDooberPath(SVDooberPath.GetDooberPathStart(gameObject)), showFlyoffText, context);
	}

	/// <summary>
	/// Queues a resource rising from the start of the given path, uiOffset higher on the screen,
	/// flyupInterval seconds after the one before.
	/// </summary>
	public void EnqueueResource(ProtoItemAmount item, SVDooberPath path, bool showFlyoffText, DooberParamsContextName context, float uiOffset = 0f, float flyupInterval = 0f)
	{
		if (item == null)
		{
			return;
		}
		QueuedResource queued = new QueuedResource();
		queued.Item = item;
		queued.Path = path ?? new SVDooberPath(SVDooberPath.GetDooberPathStart(gameObject));
		queued.ShowFlyoffText = showFlyoffText;
		queued.Context = context;
		queued.UiOffset = uiOffset;
		queued.FlyupInterval = Mathf.Max(0f, flyupInterval);
		_queue.Enqueue(queued);
	}

	void Update()
	{
		while (_queue.Count > 0 && Time.time >= _nextSpawnTime)
		{
			QueuedResource queued = _queue.Dequeue();
			Spawn(queued);
			_nextSpawnTime = Time.time + queued.FlyupInterval;
			if (queued.FlyupInterval > 0f)
			{
				break;
			}
		}
	}

	private void Spawn(QueuedResource queued)
	{
		if (!queued.ShowFlyoffText || SVFlyOffTextManager.Instance == null || SVUIManager.Instance == null || SVUIManager.Instance.HudCamera == null)
		{
			return;
		}
		Vector3 viewport = queued.Path.GetViewportStart();
		viewport.y += queued.UiOffset;
		Vector3 textPosition = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(viewport);
		textPosition.z = SVUIManager.Instance.HudCamera.farClipPlane;

		int amount = queued.Item.amount;
		string text = ZLoc.T2("App", amount >= 0 ? "doober_positive" : "doober_negative", new object[] { "count", Mathf.Abs(amount), "thing", ZLoc.TK("Item", queued.Item.item + "_name", string.Empty, amount) });
		SVFlyOffTextManager.Instance.SpawnText(text, textPosition, 1f, Color.white, true, true, false, 0.1f);
	}
}
