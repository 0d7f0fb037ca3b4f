// Stand-in for UnityEngine.AndroidJNI (Android's Java bridge, device stand-in): there is no Java VM to attach to.
namespace UnityEngine
{
	public static class AndroidJNI
	{
		/// <summary>Always succeeds (0, JNI_OK).</summary>
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}
}
