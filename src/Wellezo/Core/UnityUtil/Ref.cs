namespace Wellezo.Core.UnityUtil
{
	/// <summary>
	/// A box a coroutine fills in for its caller, since an iterator cannot have out parameters.
	/// IsSet tells a value that was assigned (even null) from one never assigned.
	/// </summary>
	public class Ref<T>
	{
		private T _value;

		public T Value
		{
			get { return _value; }
			set
			{
				_value = value;
				IsSet = true;
			}
		}

		public bool IsSet { get; private set; }
	}
}
