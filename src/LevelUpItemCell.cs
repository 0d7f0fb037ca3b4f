/*
 * Fills one level-up reward cell with a 3D model or a 2D sprite, chosen by the cell data's type,
 * and can fly the model to a HUD anchor. For types 0 and 1, Setup loads the ProtoBuilding's
 * display model and stores an idle animation that Update runs once the model container is no
 * longer empty. Other types, or no cell data, swap the icon anchor's first child for a sprite, and
 * type 3 takes the sprite name from a ProtoItem.
 */
using System;
using UnityEngine;

public class LevelUpItemCell : MonoBehaviour
{
	public SimpleTextTooltipSpawner TooltipAnchor
	{
		get
		{
			return this._tooltipAnchor;
		}
	}

	public string ItemId { get; private set; }

	/// <summary>
	/// The icon argument is also the item id and the proto lookup key. With no IconAnchor, only the
	/// id and the name label are set.
	/// </summary>
	public void Setup(string icon, string text, float scale = 1f, LevelUpCellData cellData = null)
	{
		this.ItemId = icon;

		if (this.NameLabel != null)
		{
			this.NameLabel.text = text;
		}

		if (this.IconAnchor != null)
		{
			if (cellData != null && (cellData.type == 0 || cellData.type == 1))
			{
				ProtoBuilding dataByTypeAndId = SVProtoDatabase.GetDataByTypeAndId<ProtoBuilding>(icon);
				if (dataByTypeAndId != null && this._buildingIconContainer != null && !string.IsNullOrEmpty(dataByTypeAndId.prefabDisplay))
				{
					this._buildingIconContainer.SetUI3DModelIcon(dataByTypeAndId.prefabDisplay);
					UnityEngine.Transform containerTransform = this._buildingIconContainer.transform;
					// The shift is relative to the current local z, so it adds up each time this
					// branch runs on the same cell.
					containerTransform.localPosition += new Vector3(0f, 0f, -500f);
					this.buildingContainerAction = delegate
					{
						MarketBoughtBuildingAnimation.StartIdleAnimation(dataByTypeAndId.prefabDisplay, this._buildingIconContainer.ui3DModelObject, dataByTypeAndId);
					};
					this.CellTypeIcon.enabled = false;
					this.CellTypeLabel.enabled = true;
					this.CellTypeLabel.text = cellData.label;
				}

				if (this._tooltipAnchor != null)
				{
					this._tooltipAnchor.SetItemIdAndContext(icon, SimpleTextTooltipSpawner.TooltipType.BUILDING, new string[0]);
					this._tooltipAnchor.AllowDuringFTUE(true);
				}
			}
			else
			{
				string spriteName = icon;
				bool isCraftItem = cellData != null && cellData.type == 3;
				if (isCraftItem)
				{
					ProtoItem protoItem = SVProtoDatabase.GetDataByTypeAndId<ProtoItem>(icon);
					spriteName = protoItem.icon;
				}
				UIAtlas uIAtlas = SVUIManager.Instance.GetAtlasForSpriteName(spriteName);
				if (uIAtlas != null && this.IconAnchor != null)
				{
					// Removing the first child lets a cell that is set up again replace its
					// earlier sprite instead of stacking another.
					if (this.IconAnchor.transform.childCount > 0)
					{
						Transform child = this.IconAnchor.transform.GetChild(0);
						if (child != null)
						{
							NGUITools.Destroy(child.gameObject);
						}
					}
					UISprite uISprite = NGUITools.AddSprite(this.IconAnchor, uIAtlas, spriteName, 2147483647);
					// Sizing to native pixels first means scale multiplies the native size, so a
					// scale of 0.5 halves it.
					uISprite.MakePixelPerfect();
					uISprite.transform.localScale *= scale;
					uISprite.depth = 51;
				}
				if (isCraftItem && this._tooltipAnchor != null)
				{
					this._tooltipAnchor.SetItemIdAndContext(icon, SimpleTextTooltipSpawner.TooltipType.CRAFT_SPECIALIST, new string[0]);
				}
			}
		}
	}

	private void Update()
	{
		// Clearing the action before running it makes the animation start once, on the first frame
		// the container holds a model.
		if (this.buildingContainerAction != null && !this._buildingIconContainer.IsEmpty)
		{
			Action action = this.buildingContainerAction;
			this.buildingContainerAction = null;
			action();
		}
	}

	private void OnDestroy()
	{
		if (this._tooltipAnchor != null)
		{
			this._tooltipAnchor.CloseTooltip();
		}
	}

	public void FlyToMarket(int index, float delay)
	{
		SVHudResourceDisplay hudDisplayForResourceName = SVUIManager.Instance.CurrentHud.GetHudDisplayForResourceName("BuildingStorage");
		if (hudDisplayForResourceName != null && hudDisplayForResourceName.DooberAnchor != null)
		{
			if (this._tooltipAnchor != null)
			{
				this._tooltipAnchor.CloseTooltip();
			}
			if (this.NameLabel != null)
			{
				this.NameLabel.gameObject.SetActive(false);
			}
			this.FlyToMarket(this._buildingIconContainer.gameObject, index, hudDisplayForResourceName.DooberAnchor.transform.position, delay);
		}
	}

	private void FlyToMarket(GameObject item, int index, Vector3 destination, float delay)
	{
		Vector3 position = item.transform.position;
		Vector3 horizontalCorner = new Vector3(destination.x, position.y, position.z);
		Vector3 verticalCorner = new Vector3(position.x, destination.y, position.z);
		// Bend places the middle path point between the two rectangle corners. It grows by 0.025
		// per index and caps at 0.45, so index 0 gives 0.25 and index 8 or more gives 0.45.
		float bend = Mathf.Min(0.45f, 0.25f + (float)index * 0.025f);
		destination.z = position.z;
		Vector3[] path = new Vector3[]
		{
			position,
			Vector3.Lerp(horizontalCorner, verticalCorner, bend),
			destination
		};
		ZTween.Group group = ZTween.CreateGroup(true);
		group.PathTo(item, path, delay, ZTween.Ease.EaseInOutCubic, 0f, null, null);
		// The shrink to one hundredth size uses three tenths of the delay value, offset by seven
		// tenths.
		group.ScaleTo(item, Vector3.one * 0.01f, delay * 0.3f, ZTween.Ease.Linear, delay * 0.7f, null, null);
	}

	public UILabel NameLabel;

	public UnityEngine.Animation IconAnimation;

	public GameObject IconAnchor;

	[SerializeField]
	protected SimpleTextTooltipSpawner _tooltipAnchor;

	public UISprite CellTypeIcon;

	public UILabel CellTypeLabel;

	[SerializeField]
	protected CityUI3DModelContainer _buildingIconContainer;

	private Action buildingContainerAction;
}
