using UnityEngine;

/// <summary>
/// Names a dialog (by its dialog id) for sequence effects. CreateInstance opens it, or takes it
/// when it is already open, and keeps it as cachedAsset; HideInstance and DestroyInstance close
/// it again.
/// </summary>
public class SVSequenceDialogIdentifier : SVSequenceObjectIdentifier
{
	[System.NonSerialized]
	public GameObject cachedAsset;

	/// <summary>True when the named dialog is open now.</summary>
	public bool IsOpenDialog()
	{
		return SVUIManager.Instance != null && SVUIManager.Instance.IsDialogOpen(id);
	}

	public override GameObject CreateInstance()
	{
		SVDialog openDialog = SVUIManager.Instance.GetOpenDialog(id);
		cachedAsset = openDialog != null ? openDialog.gameObject : SVUIManager.Instance.OpenDialogByProtoId(id);
		return cachedAsset;
	}

	public override void DestroyInstance(GameObject instance)
	{
		HideInstance(instance, false);
	}

	/// <summary>
	/// Closes the given dialog, or the cached one when instance is null.
	/// </summary>
	public void HideInstance(GameObject instance, bool immediately)
	{
		GameObject target = instance != null ? instance : cachedAsset;
		if (target != null)
		{
			SVDialog dialog = target.GetComponent<SVDialog>();
			if (dialog != null)
			{
				dialog.CloseDialog(false, immediately);
			}
		}
		if (target == cachedAsset)
		{
			cachedAsset = null;
		}
	}
}
