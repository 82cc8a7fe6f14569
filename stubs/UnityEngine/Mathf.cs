// Stand-in for UnityEngine.Mathf: the float helpers the game's scripts call.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = 3.14159274f;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static int Abs(int value)
		{
			return Math.Abs(value);
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		public static float Clamp01(float value)
		{
			return Clamp(value, 0f, 1f);
		}

		public static float Sin(float f)
		{
			return MathF.Sin(f);
		}

		public static float Cos(float f)
		{
			return MathF.Cos(f);
		}

		public static float Sqrt(float f)
		{
			return MathF.Sqrt(f);
		}

		public static float Pow(float f, float p)
		{
			return MathF.Pow(f, p);
		}

		public static float Round(float f)
		{
			return MathF.Round(f, MidpointRounding.ToEven);
		}

		public static int RoundToInt(float f)
		{
			return (int)Round(f);
		}

		public static int FloorToInt(float f)
		{
			return (int)MathF.Floor(f);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}
	}
}
