// Stand-in for UnityEngine.WWW (engine stand-in): the engine stand-in never reaches the network, so every
// request is done at once with an error and an empty body.
namespace UnityEngine
{
	public class WWW
	{
		public WWW(string url, WWWForm form)
		{
		}

		public bool isDone
		{
			get { return true; }
		}

		public string error
		{
			get { return "Cannot connect to destination host (the engine stand-in has no network)"; }
		}

		public string text
		{
			get { return ""; }
		}

		public byte[] bytes
		{
			get { return new byte[0]; }
		}
	}
}
