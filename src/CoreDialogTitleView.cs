/*
 * Fills the title strip of a core dialog with a title, a level line and a sub-header, and shows a
 * help button that opens a help dialog. InitWithBuildingData derives these values from a building
 * proto and then calls Init, which reads the help dialog id stored just before.
 */
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;
using Wellezo.CoreModel;

public class CoreDialogTitleView : CoreDialogView
{
	private const string UPGRADE_TITLE_LOC_KEY = "ToLevelX";
	private const string LEVEL_LOC_KEY = "LevelX";
	private const string LEVEL_LOC_REPLACEMENT_KEY = "levelNumber";
	private const string TITLE_MAX_LOC_KEY = "TitleMax";

	private ProtoBuilding _protoBuilding;
	private string _helpDialog;

	[SerializeField]
	protected UILabel _titleLabel;
	
	[SerializeField]
	protected UILabel _levelLabel;

	[SerializeField]
	protected UILabel _subHeaderLabel;

	[SerializeField]
	protected SVButtonCallDelegate _helpButton;

	public void Init(string title, string level = "", string subHeader = "")
	{
		SetViewVisible(true);
		SetTitle(title);
		SetLevel(level);
		SetSubheader(subHeader);

		if (_helpButton != null)
		{
			// The help dialog id is kept from the last InitWithBuildingData, so calling Init alone
			// reuses it; an empty or null id hides the button.
			bool isHelpButtonActive = !string.IsNullOrEmpty(_helpDialog);

			_helpButton.gameObject.SetActive(isHelpButtonActive);

			if (isHelpButtonActive)
			{
				// Removing the handler before adding it keeps a single subscription when Init runs
				// more than once.
				_helpButton.Clicked -= HandleClicked;
				_helpButton.Clicked += HandleClicked;
			}
		}
	}

	private void HandleClicked(object sender, System.EventArgs e)
	{
		if (_protoBuilding != null)
		{
			SVUIManager.Instance.OpenDialogByProtoId(_helpDialog);
		}
	}

	public void InitWithBuildingData(ProtoBuilding protoBuilding, string helpDialog = null)
	{
		_protoBuilding = protoBuilding;
		// An explicit helpDialog takes precedence over the building's own.
		_helpDialog = helpDialog ?? _protoBuilding.helpDialog;

		// show level if possible
		if (protoBuilding is IProtoUpgradeable)
		{
			IProtoUpgradeable upgradeableCastVersion = protoBuilding as IProtoUpgradeable;
			string level = ZLoc.T2("Dialogs", LEVEL_LOC_KEY, LEVEL_LOC_REPLACEMENT_KEY, upgradeableCastVersion.level);

			// An empty next-level id means top level, so the max suffix is appended to the level
			// text.
			if (string.IsNullOrEmpty(upgradeableCastVersion.nextLevelId))
			{
				level += ZLoc.T("Dialogs", TITLE_MAX_LOC_KEY, null);
			}

			Init(protoBuilding.GetItemName(), level);
		}
		else
		{
			Init(protoBuilding.GetItemName());
		}
	}

	public void SetTitle(string title)
	{
		if ( null != _titleLabel )
			_titleLabel.text = title;
	}

	public void SetLevel(string level)
	{
		if ( null != _levelLabel )
			_levelLabel.text = level;
	}

	public void SetSubheader(string subHeader)
	{
		if ( null != _subHeaderLabel )
			_subHeaderLabel.text = subHeader;
	}
}
