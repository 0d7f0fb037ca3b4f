using UnityEngine;

/// <summary>
/// A widget that shows a 3D model of a city prefab (a building) fitted inside its rectangle.
/// </summary>
public class CityUI3DModelContainer : UIWidget
{
	public UI3DModel.FitType fitType = UI3DModel.FitType.WIDTH_AND_HEIGHT;
	public bool useClipFadeMaterial = true;

	/// <summary>
	/// The model shown, or null.
	/// </summary>
	public GameObject ui3DModelObject { get; private set; }

	private GameObject _fittedModel;
	private int _fittedWidth;
	private int _fittedHeight;

	public bool IsEmpty
	{
		get { return ui3DModelObject == null; }
	}

	/// <summary>
	/// Shows the model of that prefab instead of the current one; an empty name just clears.
	/// </summary>
	public void SetUI3DModelIcon(string prefabName)
	{
		Clear();
		if (string.IsNullOrEmpty(prefabName))
		{
			return;
		}
		ui3DModelObject = UI3DModel.GenerateModelForPrefabWithParent(prefabName, gameObject, useClipFadeMaterial);
		// Fitted now when shown; a hidden container (a card the market hides) fits once it shows.
		if (gameObject.activeInHierarchy)
		{
			Update();
		}
	}

	/// <summary>
	/// Shows the model of that record's prefab.
	/// </summary>
	public void SetUI3DModelIcon(IProtoCityPrefab proto)
	{
		SetUI3DModelIcon(proto != null ? proto.prefab : null);
	}

	public void Clear()
	{
		if (ui3DModelObject != null)
		{
			ui3DModelObject.transform.parent = null;
			Destroy(ui3DModelObject);
		}
		ui3DModelObject = null;
	}

	/// <summary>
	/// Fits the model to the widget's size when the model or the size has changed.
	/// </summary>
	public new void Update()
	{
		base.Update();
		if (ui3DModelObject == null || (ui3DModelObject == _fittedModel && width == _fittedWidth && height == _fittedHeight))
		{
			return;
		}
		UI3DModel model = ui3DModelObject.GetComponent<UI3DModel>();
		if (model != null)
		{
			UI3DModel.Scale3DModelToFit(model, width, height, fitType, this);
		}
		_fittedModel = ui3DModelObject;
		_fittedWidth = width;
		_fittedHeight = height;
	}
}
