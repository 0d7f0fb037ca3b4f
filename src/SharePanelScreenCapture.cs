/*
 * Takes a scaled screenshot of the game scene without UI. The coroutine moves the camera to a
 * fixed view and renders each non-UI camera into one render texture in depth order. It copies the
 * result into a Texture2D, restores the camera and can blend a logo on top. A busy flag allows
 * only one capture at a time. The texture is delivered through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SharePanelScreenCapture : MonoBehaviour
{
	/// <summary>
	/// Cap on the longer side of the captured image, in pixels.
	/// </summary>
	private const int _maxResolution = 1024;

	private const float kMoveZ = 1000f;

	private CityCameraController _mainCamera;

	private bool _busyCapturingScreen;

	private bool _includeLogo = true;

	private void Awake()
	{
		_busyCapturingScreen = false;
	}

	/// <summary>
	/// A call made while a capture is running only logs an error; its callback is never invoked.
	/// </summary>
	public void CaptureScreen(Action<Texture2D> onComplete, bool includeLogo = true)
	{
		if (_busyCapturingScreen)
		{
			Debug.LogError("Cannot capure screen while another screen capture is in progress");
		}
		else
		{
			_includeLogo = includeLogo;
			_busyCapturingScreen = true;
			StartCoroutine(snapshotCoroutine(onComplete));
		}
	}

	private IEnumerator snapshotCoroutine(Action<Texture2D> onComplete)
	{
		_mainCamera = GetComponent<CityCameraController>();
		// Waiting for the end of the frame lets the current frame finish rendering before the
		// camera is moved.
		yield return new WaitForEndOfFrame();
		Vector3 originalPos = _mainCamera.transform.localPosition;
		Vector3 originalFocusPos = _mainCamera.focus;
		_mainCamera.focus = new Vector3(26f, 130f, 556f);
		_mainCamera.transform.localPosition = new Vector3(0f, 0f, -kMoveZ);
		float xf = Screen.width;
		float yf = Screen.height;
		// Only scales down. Example: a 2048x1536 screen gives multiplier 2 and a 1024x768 capture;
		// an 800x600 screen gives multiplier 1 and keeps its size.
		float multiplier = Mathf.Max(_maxResolution, Mathf.Max(xf, yf)) / _maxResolution;
		int x = (int)(xf / multiplier);
		int y = (int)(yf / multiplier);
		RenderTexture rt = new RenderTexture(x, y, 16);
		Texture2D tex = new Texture2D(x, y, TextureFormat.RGB24, false);
		tex.filterMode = FilterMode.Point;
		tex.anisoLevel = 1;
		List<Camera> sortedCameras = new List<Camera>();
		sortedCameras.AddRange(Camera.allCameras);
		sortedCameras.Sort((Camera a, Camera b) => a.depth.CompareTo(b.depth));
		// Walks backwards so removing an item does not skip the one after it. UI cameras are
		// dropped so the UI is left out of the image.
		int i = sortedCameras.Count - 1;
		while (i >= 0)
		{
			Camera cam = sortedCameras[i];
			if (cam.GetComponent<UICamera>() != null)
			{
				sortedCameras.Remove(cam);
			}
			i--;
		}
		// Cameras render in ascending depth, so deeper ones draw over earlier ones. Each camera's
		// own target texture is put back after it renders.
		foreach (Camera sortedCamera in sortedCameras)
		{
			Camera cam = sortedCamera;
			RenderTexture targetTexture = cam.targetTexture;
			cam.targetTexture = rt;
			cam.Render();
			cam.targetTexture = targetTexture;
		}
		// ReadPixels copies from the active render texture, so rt is made active for the copy and
		// cleared afterward.
		RenderTexture.active = rt;
		tex.ReadPixels(new Rect(0f, 0f, x, y), 0, 0);
		tex.Apply();
		RenderTexture.active = null;
		UnityEngine.Object.Destroy(rt);
		_mainCamera.focus = originalFocusPos;
		_mainCamera.transform.localPosition = originalPos;
		yield return new WaitForEndOfFrame();
		if (_includeLogo)
		{
			WriteLogoOnTopOfTexture(tex);
		}
		// The flag is cleared before the callback, so the callback can start another capture.
		_busyCapturingScreen = false;
		if (onComplete != null)
		{
			onComplete(tex);
		}
	}

	/// <summary>
	/// Places the logo at horizontal center along the top edge; Unity pixel rows start at the
	/// bottom, so the top row is height minus logo height. The logo's alpha blends it over the
	/// screenshot, and the result is fully opaque.
	/// </summary>
	private void WriteLogoOnTopOfTexture(Texture2D texture)
	{
		Texture2D logo = SVAssetManager.Load<Texture2D>("Textures/screenshotLogo");
		if (logo == null)
		{
			Debug.LogError("Could not load Textures/screenshotLogo");
		}
		else if (texture.width < logo.width || texture.height < logo.height)
		{
			Debug.LogError("Logo is smaller than the source texture. Cannot write it on top of the source texture.");
		}
		else
		{
			float scale = (float)texture.height / 768f;
			scale = Mathf.Max(scale, 1f);
			int width = logo.width;
			int height = logo.height;
			int logoX = (int)((float)texture.width / 2f - (float)width / 2f);
			int logoY = texture.height - height;
			Color[] logoBlock = logo.GetPixels();
			Color[] background = texture.GetPixels(logoX, logoY, width, height);
			int pixelCount = width * height;
			for (int i = 0; i < pixelCount; i++)
			{
				Color backgroundColor = background[i];
				Color logoColor = logoBlock[i];
				// Linear blend per channel. Example: logo alpha 0.25, background red 1, logo red 0
				// gives red 0.75.
				float alpha = logoColor.a;
				float backgroundWeight = 1f - alpha;
				float red = backgroundColor.r * backgroundWeight + logoColor.r * alpha;
				float green = backgroundColor.g * backgroundWeight + logoColor.g * alpha;
				float blue = backgroundColor.b * backgroundWeight + logoColor.b * alpha;
				logoBlock[i] = new Color(red, green, blue, 1f);
			}
			texture.SetPixels(logoX, logoY, width, height, logoBlock);
			texture.Apply();
		}
	}
}
