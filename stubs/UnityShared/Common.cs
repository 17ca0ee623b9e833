// Stand-in for the engine's shared helpers (UnityShared.Common).
using System;
using System.Text.RegularExpressions;

namespace UnityShared.Common
{
	public static class Utils
	{
		static readonly System.Random random = new System.Random(2);

		/// <summary>A pattern with flags as letters; "i" ignores case.</summary>
		public static Regex Regex(string pattern, string flags)
		{
			var options = flags.Contains("i") ? RegexOptions.IgnoreCase : RegexOptions.None;
			return new Regex(pattern, options);
		}

		public static void Shuffle<T>(T[] array)
		{
			for (int i = array.Length - 1; i > 0; i--) {
				int j = random.Next(i + 1);
				(array[i], array[j]) = (array[j], array[i]);
			}
		}

		public static void SortByName<T>(T[] array) where T : UnityEngine.Object
		{
			Array.Sort(array, (a, b) => string.CompareOrdinal(a.name, b.name));
		}

		/// <summary>Hours, minutes and seconds.</summary>
		public static string FormatTime(float seconds)
		{
			var t = TimeSpan.FromSeconds(Math.Max(0, seconds));
			return (int)t.TotalHours + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");
		}
	}

	public static class MathExt
	{
		/// <summary>
		/// The step, always positive, for a value moving between from and to: smallest at the
		/// ends of the range, larger between them; slope scales it.
		/// </summary>
		public static float EaseMovement(float current, float from, float to, float slope)
		{
			float fromEnd = Math.Min(Math.Abs(current - from), Math.Abs(to - current));
			return slope * (1 + fromEnd);
		}
	}
}
