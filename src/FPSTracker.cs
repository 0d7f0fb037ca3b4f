/*
 * Turns each frame's Time.deltaTime into a smoothed FPS reading and keeps a rolling sum of the
 * last 30 readings, so GetAverageFPS can return their average; a toggle starts or stops a
 * once-per-second coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FPSTracker : MonoBehaviour {
	private const int FRAMERATE_SAMPLE_SIZE = 30;
	private double _fps;
	private double _deltaTime;
	private Queue<double> _fpsQueue;
	private double _fpsSum;
	private double _averageFPS;
	private bool _pollingFPS;

	public static FPSTracker Instance
	{
		get
		{
			return SVSingleton<FPSTracker>.Get();
		}
	}

	public void Awake()
	{
		_fpsQueue = new Queue<double>();
	}

	public void Update()
	{
		this.CalculateFPS();
	}

	public void CalculateFPS()
	{
		this._deltaTime += Time.deltaTime;
		// Averaging with the new frame time halves older frames' weight: 0.02 then 0.016 gives
		// 0.018, about 55.6 fps.
		this._deltaTime /= 2.0;

		this._fps = 1.0 / this._deltaTime;
		this._fpsQueue.Enqueue(this._fps);
		this._fpsSum += this._fps;

		if (this._fpsQueue.Count > FRAMERATE_SAMPLE_SIZE)
		{
			// Subtracting the oldest reading before dequeuing keeps the sum equal to the queue's
			// at most 30 entries.
			this._fpsSum -= this._fpsQueue.Peek();
			this._fpsQueue.Dequeue();
		}

		this.CalculateAverageFPS();
	}

	public double GetAverageFPS()
	{
		return this._averageFPS;
	}

	private void CalculateAverageFPS()
	{
		// Always divides by 30, so while fewer readings are queued the result is below their mean.
		this._averageFPS = this._fpsSum / FRAMERATE_SAMPLE_SIZE;
	}

	public void TogglePollAverageFPS()
	{
		if (this._pollingFPS)
		{
			// Stops every coroutine on this component, not only the polling one.
			this.StopAllCoroutines();
		}
		else
		{
			this.StartCoroutine(this.PollAverageFPSCoroutine());
		}

		this._pollingFPS = !this._pollingFPS;
	}

	IEnumerator PollAverageFPSCoroutine() {
		int count = 0;

		while(true)
		{
			yield return new WaitForSeconds(1f);

			count++;
		}
	}
}
