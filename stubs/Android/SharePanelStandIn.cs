// Stand-in for the Java class com.wellezo.SharePanel.SharePanel (the share plugin reached through Android's Java
// bridge, device stand-in): its external storage is a folder in the data folder; a share goes nowhere and is only
// recorded, as every bridge call is (AndroidJavaObject.RecordedCalls).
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
			return null;
		}
	}
}
