// Stand-in for the Java class com.wellezo.SharePanel.SharePanel (the share plugin reached through Android's Java
// bridge, device stand-in): its external storage is a folder in the data folder; a share goes nowhere: each is
// recorded, one line (image path, text, twitter text, tab-separated), in shares.log in the data folder.
using System.IO;

namespace UnityEngine
{
	internal class SharePanelStandIn : JavaClassStandIn
	{
		public override object CallStatic(string methodName, object[] args)
		{
			if (methodName == "_GetExternalStorageDirectory")
			{
				string folder = Path.Combine(Application.persistentDataPath ?? string.Empty, "external-storage");
				Directory.CreateDirectory(folder);
				return folder;
			}
			if (methodName == "_Share")
			{
				// args: the activity, the image path, the text and the twitter text.
				File.AppendAllText(Path.Combine(Application.persistentDataPath, "shares.log"), args[1] + "\t" + args[2] + "\t" + args[3] + "\n");
			}
			return null;
		}
	}
}
