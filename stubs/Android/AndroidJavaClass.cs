// Stand-in for UnityEngine.AndroidJavaClass (Android's Java bridge, device stand-in): a Java class by name, for its
// static methods and fields; see AndroidJavaObject.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, true)
		{
		}
	}
}
