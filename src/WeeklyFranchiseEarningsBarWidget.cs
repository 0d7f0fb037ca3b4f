using UnityEngine;

/// <summary>
/// One week's bar in the franchise earnings graph: the bar's height is the week's earnings over
/// the graph's maximum, growing in after a delay. Week -1 is labelled "this week"; earnings
/// below 0 make the graph's header (labels only, no bar).
/// </summary>
public class WeeklyFranchiseEarningsBarWidget : UIWidget
{
	[SerializeField] protected UILabel _weekLabel;
	[SerializeField] protected UILabel _earningsLabel;
	[SerializeField] protected UIWidget _bar;
	[SerializeField] protected int _maxBarHeight = 200;
	[SerializeField] protected float _growSeconds = 0.3f;


	public void Setup(int week, int earnings, int maxEarnings, float delay = 0f)
	{
		if (_weekLabel != null)
		{
			_weekLabel.text = week < 0 ? LocHelper.TDialog("FranchiseHQ_ThisWeek") : LocHelper.T2Dialog("FranchiseHQ_Week", "week", week);
		}
		bool isHeader = earnings < 0;
		if (_earningsLabel != null)
		{
			_earningsLabel.gameObject.SetActive(!isHeader);
			_earningsLabel.text = isHeader ? string.Empty : WellezoConvert.ToStringInvariant(earnings);
		}
		if (_bar == null)
		{
			return;
		}
		StopAllCoroutines();
		_bar.gameObject.SetActive(!isHeader);
		if (isHeader)
		{
			return;
		}
		float ratio = maxEarnings > 0 ? Mathf.Clamp01((float)earnings / maxEarnings) : 0f;
		int targetHeight = Mathf.RoundToInt(ratio * _maxBarHeight);
		_bar.height = 0;
		StartCoroutine(Grow(targetHeight, Mathf.Max(0f, delay)));
	}

	private System.Collections.IEnumerator Grow(int targetHeight, float delay)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		float start = Time.time;
		while (true)
		{
			float t = _growSeconds > 0f ? Mathf.Clamp01((Time.time - start) / _growSeconds) : 1f;
			_bar.height = Mathf.RoundToInt(Mathf.Lerp(0f, targetHeight, t));
			if (t >= 1f)
			{
				yield break;
			}
			yield return null;
		}
	}
}
