// Stand-in for UnityEngine.Random (engine stand-in): a seedable xorshift generator, the same sequence for the
// same seed, so a run is the same every time.
namespace UnityEngine
{
	public static class Random
	{
		private static uint _x, _y, _z, _w;

		static Random()
		{
			InitState(0);
		}

		public static void InitState(int seed)
		{
			// Spread the seed over the four words of state (never all zero).
			uint s = (uint)seed;
			_x = s;
			_y = s * 1812433253u + 1u;
			_z = _y * 1812433253u + 1u;
			_w = _z * 1812433253u + 1u;
		}

		private static uint Next()
		{
			uint t = _x ^ (_x << 11);
			_x = _y;
			_y = _z;
			_z = _w;
			_w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
			return _w;
		}

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / (float)0x7FFFFFu; }
		}

		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>An int in [min, max) (max excluded); min when the range is empty.</summary>
		public static int Range(int min, int max)
		{
			if (max <= min)
				return min;
			return min + (int)(Next() % (uint)(max - min));
		}

		// For tests (EngineLoop.Reset): back to the state a run starts with.
		internal static void ResetStatics()
		{
			InitState(0);
		}
	}
}
