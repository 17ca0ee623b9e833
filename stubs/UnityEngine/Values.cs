// Stand-in for the game engine (UnityEngine): vectors, colours, maths, randomness, the
// screen and the application.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 up => new Vector2(0, 1);

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);

		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

		public override string ToString() => "(" + x.ToString("0.##") + ", " + y.ToString("0.##") + ")";
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) : this(x, y, 0) { }

		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 back => new Vector3(0, 0, -1);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 zero => new Vector3(0, 0, 0);

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt(sqrMagnitude);

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return a + (b - a) * t;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

		/// <summary>
		/// Prints only x and y and leaves z out, unlike Unity's Vector3.ToString, which shows all
		/// three components.
		/// </summary>
		public override string ToString() => "(" + x.ToString("0.##") + ", " + y.ToString("0.##") + ")";
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
	}

	public struct Color32
	{
		public byte r, g, b, a;

		public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;

		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Clamp01(float f) => f < 0 ? 0 : f > 1 ? 1 : f;
		public static float Repeat(float t, float length) => Math.Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
	}

	public static class Random
	{
		// Seeded, so that a run of the stand-in repeats itself.
		static readonly System.Random source = new System.Random(1);

		public static float value => (float)source.NextDouble();

		public static Vector2 insideUnitCircle
		{
			get {
				double angle = source.NextDouble() * 2 * Math.PI, radius = Math.Sqrt(source.NextDouble());
				return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
			}
		}

		public static int Range(int min, int max) => max <= min ? min : source.Next(min, max);

		/// <summary>
		/// The result always stays below max, since NextDouble is under 1, unlike Unity's float
		/// Range, which can also return max itself.
		/// </summary>
		public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);
	}

	public struct Resolution
	{
		public int width;
		public int height;

		public override string ToString() => width + " x " + height;
	}

	public static class Screen
	{
		// The resolutions of the stand-in's screen; the first one is current.
		public static readonly Resolution[] resolutions = {
			new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1600, height = 900 },
			new Resolution { width = 1920, height = 1080 },
		};

		public static Resolution currentResolution { get; internal set; } = resolutions[0];
	}

	public static class Application
	{
		public static bool HasQuit { get; private set; }

		/// <summary>
		/// Only sets HasQuit and writes a log line, unlike Unity's Application.Quit, which ends the
		/// running player.
		/// </summary>
		public static void Quit()
		{
			HasQuit = true;
			Debug.Log("game quit");
		}
	}
}

namespace UnityEngine.SceneManagement
{
	internal static class NamespaceMarker { }
}

namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text { get; set; } = "";
	}
}
