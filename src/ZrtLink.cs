/*
 * Link button for an upsell. Each URL and the package name can be overridden by a runtime key,
 * falling back to the serialized field when no key is set. Start loads the icon over HTTP into the
 * texture and hides the object when no web URL resolves. A click resolves all three values and
 * opens the app URL if the package is installed, otherwise a web or store URL.
 */
using UnityEngine;

public class ZrtLink : MonoBehaviour
{
	public UISprite		icon			= null;
	public UILabel		label			= null;
	public UILabel 		labelSubText	= null;	
	public string		iconUrl;
	
	public string		package; 
	public string		appUrl;
	public string		webUrl;

	public string       zrtPackageKey   = null;
	public string       zrtAppUrlKey    = null;
	public string       zrtWebUrlKey    = null;
	public UITexture    uiTexture       = null;
	
	void Start()
	{
		if (uiTexture == null)
		{
			uiTexture = GetComponent<UITexture>();
		}

		if (!string.IsNullOrEmpty(iconUrl))
		{
			LoadPicture(iconUrl, OnTextureLoaded);
		}

		// Either use the hard-coded webUrl or a value provided in the ZRT campaign
		string url = SVZRuntime.GetOrDefault(zrtWebUrlKey ?? string.Empty, webUrl);
		
		// If no URL was ever specified, we trust that the link is disabled for this upsell, so disable it.
		if (string.IsNullOrEmpty(url))
		{
			gameObject.SetActive(false);
		}
	}
	
	void OnClick()
	{
		OpenZrtLink(appUrl, zrtAppUrlKey, package, zrtPackageKey, webUrl, zrtWebUrlKey);
	}

	public static void OpenZrtLink(string appUrl, string zrtAppUrlKey, string package, string zrtPackageKey, string webUrl, string zrtWebUrlKey)
	{
		OpenLink(SVZRuntime.GetOrDefault(zrtAppUrlKey ?? string.Empty, appUrl),
		         SVZRuntime.GetOrDefault(zrtPackageKey ?? string.Empty, package),
		         SVZRuntime.GetOrDefault(zrtWebUrlKey ?? string.Empty, webUrl)); // Use hard-coded default value if not specified in ZRT.
	}

	public static void OpenLink(string appUrl, string package, string webUrl, bool checkAndroidMarket = true)
	{
		bool launchApp = false;

		launchApp = SVPlugin.IsSpecifiedAppInstalled(package);
		if(checkAndroidMarket && !string.IsNullOrEmpty(package) && SVPlugin.IsSpecifiedAppInstalled("com.android.vending"))
		{
			webUrl = "market://details?id=" + package;
		}
		
		if (!string.IsNullOrEmpty(appUrl) && launchApp != false)
		{
			Application.OpenURL(appUrl);
		}
		else if (!string.IsNullOrEmpty(webUrl))
		{
			Application.OpenURL(webUrl);
		}
		else
		{
			Debug.LogError("no url opened");
		}

	}

	public static void LoadPicture(string url, System.Action<Texture2D> callback) 
	{
		HTTP.Request request = new HTTP.Request("get", url);
			
		// Runs when the request finishes. A null response is dropped silently, and a status of 400
		// or above logs the response message.
		request.Send((HTTP.Request _request)=>
         {
			HTTP.Response response = request.response;
			
			if(response != null && response.status < 400)
			{
				// The 4x4 size is only a starting point, because LoadImage resizes the texture to
				// the decoded image.
				Texture2D texture = new Texture2D(4, 4, TextureFormat.ARGB32, false);
				texture.LoadImage(response.Bytes);
				
				if(texture == null) 
				{
					Debug.LogError("LoadPicture: null texture at url=" + url);
					return;
				}
				
				callback(texture);
			}
			else if(response != null)
			{
				Debug.LogError(response.message);
			}
		});
	}
	
	private void OnTextureLoaded(Texture2D texture)
	{
		uiTexture.mainTexture = texture;
	}
}
