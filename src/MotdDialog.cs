/*
 * Dialog for one message of the day. SetData stores the message before building the title, the
 * close button and the content, since all three read it. The content prefab named by the message
 * is loaded and attached under ContentContainer. If it has a MotdContent, that component is linked
 * back to this dialog.
 */
using System;
using UnityEngine;
using Wellezo.Dravalin.ZLocalization;

public class MotdDialog : CityUIDialog
{
	public ProtoMotd MotdData { get; private set; }

	public void SetData(ProtoMotd motd)
	{
		this.MotdData = motd;
		this.SetupLabels();
		this.SetupButtons();
		this.CreateContent();
	}

	protected virtual void SetupLabels()
	{
		if (this.MotdData == null)
		{
			return;
		}
		// Title keys are the message id plus an underscore and Title, looked up in the Dialogs
		// table, so the id welcome gives welcome_Title.
		string key = this.MotdData.id + "_";
		if (this.TitleLabel != null)
		{
			this.TitleLabel.text = ZLoc.T("Dialogs", key + "Title", null);
		}
	}

	protected virtual void SetupButtons()
	{
		if (this.CloseButton != null)
		{
			this.CloseButton.Clicked += this.OnClose;
		}
	}

	protected virtual void CreateContent()
	{
		if (this.ContentContainer == null)
		{
			return;
		}
		if (this.MotdData == null || string.IsNullOrEmpty(this.MotdData.contentPrefab))
		{
			return;
		}
		GameObject gameObject = SVAssetManager.Load<GameObject>(this.MotdData.contentPrefab);
		if (gameObject == null)
		{
			global::Debug.LogError("failed to load prefab " + this.MotdData.contentPrefab + " for " + this.MotdData.id);
			return;
		}
		GameObject contentObject = NGUITools.AddChild(this.ContentContainer, gameObject);
		this._motdContent = contentObject.GetComponent<MotdContent>();
		if (this._motdContent != null)
		{
			this._motdContent.SetDialogData(this);
		}
	}

	protected override void DialogStart()
	{
	}

	/// <summary>
	/// Closing with the button re-creates the message's HUD icon through the content, as a cancel
	/// from the content does.
	/// </summary>
	private void OnClose(object sender, EventArgs e)
	{
		base.CloseDialog(false, false);
		if (this._motdContent != null)
		{
			this._motdContent.UpdateMotdHudIcon();
		}
	}

	[SerializeField]
	protected UILabel TitleLabel;

	[SerializeField]
	protected SVButtonCallDelegate CloseButton;

	public GameObject ContentContainer;

	public GameObject Starburst;

	protected MotdContent _motdContent;
}
