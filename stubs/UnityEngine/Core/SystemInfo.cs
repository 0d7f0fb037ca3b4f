// Stand-in for UnityEngine.SystemInfo (engine stand-in): plain fixed values of the host machine. The device's
// unique id is derived from the data folder, so each data folder is one device.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (SHA1 sha = SHA1.Create())
				{
					byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Application.persistentDataPath));
					StringBuilder sb = new StringBuilder();
					foreach (byte b in hash)
					{
						sb.Append(b.ToString("x2"));
					}
					return sb.ToString();
				}
			}
		}

		public static string deviceModel
		{
			get { return "Engine stand-in host"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Desktop; }
		}

		public static string operatingSystem
		{
			get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; }
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static string processorType
		{
			get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		public static bool supportsImageEffects
		{
			get { return false; }
		}

		public static int maxTextureSize
		{
			// This is a fixed value, as is graphicsMemorySize below; Unity reports the real limits
			// of the graphics card.
			get { return 4096; }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static string graphicsDeviceName
		{
			get { return "None (engine stand-in draws nothing)"; }
		}

		public static int graphicsDeviceID
		{
			get { return 0; }
		}

		public static string graphicsDeviceVendor
		{
			get { return "None"; }
		}

		public static string graphicsDeviceVersion
		{
			get { return "None"; }
		}
	}
}
