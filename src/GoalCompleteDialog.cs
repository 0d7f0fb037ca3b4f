/*
 * Shows a completed goal as a newspaper page, with a captured image of the city that the player
 * can share. Setup fills the headline labels from the goal's localization keys. When the dialog
 * starts, it hooks up both buttons and asks a screen-capture component in the scene, if one
 * exists, for an image. That image is then kept for sharing and shown as a preview. OnDestroy
 * undoes the button hooks and the HUD tween, and releases the image.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GoalCompleteDialog : CityUIDialog
{
	[SerializeField]
	protected UILabel _titleLabel;

	[SerializeField]
	protected UILabel _subtitleLabel;

	[SerializeField]
	protected SVButtonCallDelegate _acceptButtonDelegate;

	[SerializeField]
	protected SVButtonCallDelegate _shareButtonDelegate;

	[SerializeField]
	protected GameObject _screenshotContainer;

	private Texture2D _screenshotTexture;

	public void Setup(ProtoGoal goal)
	{
		// One replacement dictionary serves both the title and the subtitle.
		Dictionary<string, object> textReplacements = GoalObject.GetTextReplacements();
		_titleLabel.text = LocHelper.TGoals(goal.newspaperTitleKey, textReplacements);
		_subtitleLabel.text = LocHelper.TGoals(goal.newspaperSubtitleKey, textReplacements);
	}

	private void HandleClicked(object sender, System.EventArgs e)
	{
		CloseDialog(false, false);
	}

	// Hands the captured city and the headline to the device's share, through a picture in its
	// external storage.
	private void HandleShareClicked(object sender, System.EventArgs e)
	{
		// Sharing does nothing until the capture callback has stored a texture, and never works if
		// the scene has no capture component.
		if (_screenshotTexture == null)
		{
			return;
		}
		string folder = SharePanel.GetShareImagePath();
		Directory.CreateDirectory(folder);
		// Because the file name is fixed, each share overwrites the previous picture.
		string imagePath = Path.Combine(folder, "newspaper.png");
		File.WriteAllBytes(imagePath, _screenshotTexture.EncodeToPNG());
		SharePanel.ShareImageAndTextAndLink(imagePath, _titleLabel.text, _titleLabel.text, dialogIdentifier);
	}

	protected override void DialogStart()
	{
		_acceptButtonDelegate.Clicked += HandleClicked;
		_shareButtonDelegate.Clicked += HandleShareClicked;
		SharePanelScreenCapture sharePanelScreenCapture = Object.FindObjectOfType<SharePanelScreenCapture>();
		if (sharePanelScreenCapture != null)
		{
			sharePanelScreenCapture.CaptureScreen(delegate(Texture2D texture)
			{
				// The dialog now owns this texture and releases it in OnDestroy.
				_screenshotTexture = texture;
				DisplayPreviewOfScreenshot(_screenshotContainer.transform, _screenshotTexture);
			}, false);
		}
		// RaiseReset in OnDestroy undoes this.
		HUDTweenManager.RaiseTween(HUDTweenType.DisperseAll);
	}

	protected override void OnDestroy()
	{
		_acceptButtonDelegate.Clicked -= HandleClicked;
		_shareButtonDelegate.Clicked -= HandleShareClicked;
		if (_screenshotTexture != null)
		{
			Object.Destroy(_screenshotTexture);
			_screenshotTexture = null;
		}
		HUDTweenManager.RaiseReset(HUDTweenType.DisperseAll);
	}

	private void DisplayPreviewOfScreenshot(Transform shareContainer, Texture2D screenshotTexture)
	{
		Transform transform = shareContainer.transform;
		if (transform == null)
		{
			return;
		}
		UIWidget component = transform.GetComponent<UIWidget>();
		// The container must carry a UIWidget; otherwise no preview appears.
		if (component == null)
		{
			return;
		}
		UITexture componentInChildren = SVGameObjectUtil.GetComponentInChildren<UITexture>(transform.gameObject);
		if (componentInChildren != null)
		{
			Shader shader = Shader.Find("Unlit/Transparent Colored ETCAlpha");
			// A fresh material is built each time, with the screenshot as its main texture.
			componentInChildren.material = new Material(shader);
			componentInChildren.material.mainTexture = screenshotTexture;
			componentInChildren.mainTexture = componentInChildren.material.mainTexture;
		}
	}
}
