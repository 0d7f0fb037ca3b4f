using UnityEngine;

/// <summary>
/// A collected resource flying on the UI from where it was collected to its display on the HUD.
/// Whatever is put in _childContainer flies along. On arrival it raises
/// LocalDooberToHUDTweenComplete and is removed with what it carries.
/// </summary>
public class SVDoober : MonoBehaviour
{
	public delegate void DooberHandler(SVDoober doober);

	public GameObject _childContainer;

	public event DooberHandler LocalDooberToHUDTweenComplete;

	public string ResourceName { get; private set; }
	public int Amount { get; private set; }

	private bool _childAttached;

	/// <summary>
	/// Starts the flight from start to end (HUD camera space) after delay.
	/// </summary>
	public void Fly(string resourceName, int amount, Vector3 start, Vector3 end, float delay, DooberManager.DooberParams parameters)
	{
		ResourceName = resourceName;
		Amount = amount;
		transform.position = start;
		Vector3 local = transform.localPosition;
		local.z = 0f;
		transform.localPosition = local;
		Vector3 endLocal = transform.parent != null ? transform.parent.InverseTransformPoint(end) : end;
		endLocal.z = 0f;

		ZTween.Sequence sequence = ZTween.CreateSequence();
		ZTween.Group group = sequence.AddGroup();
		group.LocalMoveTo(gameObject, endLocal, parameters.flightSeconds, parameters.ease, delay);
		group.ScaleTo(gameObject, transform.localScale * parameters.endScale, parameters.flightSeconds, parameters.ease, delay);
		sequence.WaitFor(0f, data => Arrive());
	}

	private void LateUpdate()
	{
		if (!_childAttached && _childContainer != null)
		{
			_childAttached = true;
			_childContainer.transform.parent = transform;
			_childContainer.transform.localPosition = Vector3.zero;
		}
	}

	private void Arrive()
	{
		if (this == null)
		{
			return;
		}
		if (LocalDooberToHUDTweenComplete != null)
		{
			LocalDooberToHUDTweenComplete(this);
		}
		Destroy(gameObject);
	}
}
