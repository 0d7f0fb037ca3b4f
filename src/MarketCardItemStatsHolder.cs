/// <summary>
/// Fills a fixed set of pre-placed item slots from a sequence of items, showing an icon per item
/// and, optionally, its name and a building tooltip, then switches between a singular and a plural
/// caption and re-lays out the grid. The number of slots comes from the sprite array; the name and
/// tooltip arrays may be shorter or hold nulls and are bounds-checked per slot. Items beyond the
/// slot count are ignored.
/// </summary>
public class MarketCardItemStatsHolder : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    protected CityUIGrid _itemGrid;

    [UnityEngine.SerializeField]
    protected UISprite[] _itemSprites;

    [UnityEngine.SerializeField]
    protected UILabel[] _itemNames;

    [UnityEngine.SerializeField]
    protected BuildingIconTextTooltipSpawner[] _buildingTooltipSpawners;

    [UnityEngine.SerializeField]
    protected UnityEngine.GameObject _pluralLabel;

    [UnityEngine.SerializeField]
    protected UnityEngine.GameObject _singleLabel;

    public int MaxSupportedItems()
    {
        return _itemSprites.Length;
    }

    public void PopulateItems(System.Collections.Generic.IEnumerable<ProtoItem> items, SimpleTextTooltipSpawner.TooltipType tooltipType, string buildingSourceId = null, bool showTooltips = true, bool showItemNames = false)
    {
        if (_itemGrid != null)
        {
            // With hideInactive set, the Reposition call at the end skips the slots deactivated
            // below, so the shown items pack together.
            _itemGrid.hideInactive = true;
        }

        int itemsAdded = 0;
        var itemEnumerator = items.GetEnumerator();

        // Every slot is hidden first so slots left from an earlier, longer population don't stay
        // visible.
        for (int i = 0; i < MaxSupportedItems(); ++i)
        {
            _itemSprites[i].gameObject.SetActive(false);
            if (i < _itemNames.Length && _itemNames[i] != null)
            {
                _itemNames[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < MaxSupportedItems(); ++i)
        {
            if (itemEnumerator.MoveNext())
            {
                _itemSprites[i].gameObject.SetActive(true);
                UIHelper.SetIcon(_itemSprites[i], itemEnumerator.Current.icon);

                if (showItemNames && i < _itemNames.Length && _itemNames[i] != null)
                {
                    _itemNames[i].text = itemEnumerator.Current.GetItemName();
                    _itemNames[i].gameObject.SetActive(true);
                }

                itemsAdded++;

                //Setup tooltips
                if ((i < _buildingTooltipSpawners.Length) && (_buildingTooltipSpawners[i] != null) && showTooltips)
                {
                    // An explicit building source takes priority; otherwise the tooltip uses the
                    // building that drops the item, and if none is found the spawner is left
                    // unchanged.
                    if (!string.IsNullOrEmpty(buildingSourceId))
                    {
                        _buildingTooltipSpawners[i].SetItemIdAndContext(itemEnumerator.Current.id, tooltipType, buildingSourceId);
                        _buildingTooltipSpawners[i].SetPrefabDisplay(buildingSourceId);
                    }
                    else
                    {
                        string dropperBuildingId = HarvestableBuilding.GetBuildingIdForItemDrop(itemEnumerator.Current.id);
                        if (!string.IsNullOrEmpty(dropperBuildingId))
                        {
                            _buildingTooltipSpawners[i].SetItemIdAndContext(itemEnumerator.Current.id, tooltipType);
                            _buildingTooltipSpawners[i].SetPrefabDisplay(dropperBuildingId);
                        }
                    }
                }
            }
            else
            {
                break;
            }
        }

        if (_singleLabel != null && _pluralLabel != null)
        {
            // Zero or one item shows the singular caption; three items, for example, show only the
            // plural one.
            _singleLabel.SetActive(itemsAdded <= 1);
            _pluralLabel.SetActive(itemsAdded > 1);
        }

        if (_itemGrid != null)
        {
            _itemGrid.Reposition();
        }
    }
}
