using UnityEngine;

public class CoreDialogView : MonoBehaviour
{
	private bool _viewActive = true; // by default, contents may toggle visible on

	[SerializeField]
	protected GameObject[] _toggleOn;


	public void SetViewActive(bool active)
	{
		// setting active state affects what visible state is allowed
		_viewActive = active;

		SetViewVisible(_viewActive);
	}

	/// <summary>
	/// The object and every _toggleOn entry are shown only when visible is true and the view is
	/// active. After SetViewActive(false), SetViewVisible(true) still hides them.
	/// </summary>
	public virtual void SetViewVisible(bool visible)
	{
		// only set this view active if the view has been marked active AND it passes the visible test in this function call.
		// reset whole block any way. This allows us to rely on SetViewActive() for all the information required to set visible state.
		bool visibleToggleValue = visible && _viewActive;

		gameObject.SetActive(visibleToggleValue);

		for (int i = 0; i < _toggleOn.Length; ++i)
		{
			_toggleOn[i].SetActive(visibleToggleValue);
		}
	}
		
}
