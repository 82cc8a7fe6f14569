// Stand-in for UnityEngine.Random: a seedable static generator with the draws the game's scripts use.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static int s_Seed = Environment.TickCount;
		static System.Random s_Generator = new System.Random(s_Seed);

		public static int seed
		{
			get { return s_Seed; }
			set { InitState(value); }
		}

		/// <summary>
		/// A given seed yields a different sequence here than in Unity, because the draws come from
		/// System.Random rather than Unity's own generator.
		/// </summary>
		public static void InitState(int seed)
		{
			s_Seed = seed;
			s_Generator = new System.Random(seed);
		}

		public static float value
		{
			get { return s_Generator.Next(0, 16777217) / 16777216f; }
		}

		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (min < max)
				return (int)(min + s_Generator.NextInt64((long)max - min));
			return (int)(min - s_Generator.NextInt64((long)min - max));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = s_Generator.NextDouble() * 2.0 * Math.PI;
				double radius = Math.Sqrt(value);
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				double z = 2.0 * s_Generator.NextDouble() - 1.0;
				double angle = s_Generator.NextDouble() * 2.0 * Math.PI;
				double ring = Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(Math.Cos(angle) * ring), (float)(Math.Sin(angle) * ring), (float)z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get { return onUnitSphere * (float)Math.Cbrt(value); }
		}
	}
}
