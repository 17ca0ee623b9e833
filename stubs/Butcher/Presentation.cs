// Stand-in for the game program's presentation: camera, HUD, cursor, particles, sound
// and animation. Nothing is drawn or played; what a script asks for is recorded, and the
// lines a person would notice go to the host log.
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.CameraUtils
{
	public class SideScroller : MonoBehaviour
	{
		public static SideScroller Instance => Host.Game.Component<SideScroller>();

		Transform following;

		/// <summary>The strongest shake asked for since the level started.</summary>
		public float ShakeAmount { get; private set; }

		public Transform Following
		{
			get => following;
			set {
				following = value;
				transform.position = value.position;
				Debug.Log("camera follows " + value.gameObject.name);
			}
		}

		public void Shake(float amount)
		{
			if (amount > ShakeAmount) Debug.Log("camera shakes (" + amount + ")");
			ShakeAmount = System.Math.Max(ShakeAmount, amount);
		}
	}

	public class Pixelation
	{
		public static Pixelation Instance { get; } = new Pixelation();

		/// <summary>Where the mouse is, relative to the camera.</summary>
		public Vector2 GameLocalMousePosition { get; set; }

		public void RunDoomEffect() => Debug.Log("doom effect");
	}
}

namespace Butcher.Game.UI
{
	public class HUD
	{
		static readonly Dictionary<string, HUD> huds = new Dictionary<string, HUD>();

		public string Message { get; private set; } = "";
		readonly string player;

		HUD(string player) { this.player = player; }

		public static HUD Get(string player)
		{
			if (!huds.TryGetValue(player, out var hud)) huds[player] = hud = new HUD(player);
			return hud;
		}

		public void SetMessage(string text)
		{
			if (text != Message) UnityEngine.Debug.Log("HUD " + player + ": " + (text == "" ? "(cleared)" : text));
			Message = text;
		}

		public static void HideAll() => UnityEngine.Debug.Log("HUD hidden");
	}

	public static class CursorManager
	{
		public static void SetCursor(object cursor) => UnityEngine.Debug.Log(cursor == null ? "cursor reset" : "cursor set");
	}
}

namespace Butcher.Game.Particles
{
	public static class SharedParticleSystem
	{
		// Particles emitted, by system name.
		static readonly Dictionary<string, int> Emitted = new Dictionary<string, int>();

		public static void Emit(string systemName, int count, Vector2 position, Vector2 velocity, float size, float lifetime)
		{
			Emitted.TryGetValue(systemName, out int n);
			Emitted[systemName] = n + count;
		}
	}
}

namespace Butcher.Game.Animations { internal static class NamespaceMarker { } }

namespace UnityShared.Sound
{
	public class FMODAudioSource : MonoBehaviour
	{
		public string AssetPath { get; set; }

		public void PlayOneShot(Vector3 position, float volume) => Debug.Log("sound " + AssetPath);

		public FMOD.Studio.EventInstance CreateOneShot(Vector3 position) => new FMOD.Studio.EventInstance(AssetPath);
	}
}

namespace FMOD
{
	/// <summary>
	/// FMOD's RESULT enum lists many error codes besides OK; this stub has only OK, so no call here
	/// can report a failure.
	/// </summary>
	public enum RESULT { OK }
}

namespace FMOD.Studio
{
	public struct EventInstance
	{
		readonly string path;
		readonly Dictionary<int, float> parameters;

		internal EventInstance(string path) { this.path = path; parameters = new Dictionary<int, float>(); }

		/// <summary>
		/// In this stub any index is accepted and OK is always returned, unlike FMOD, which gives
		/// an error result for an index the event has no parameter at.
		/// </summary>
		public RESULT setParameterValueByIndex(int index, float value)
		{
			parameters[index] = value;
			return RESULT.OK;
		}

		public RESULT start()
		{
			Debug.Log("sound " + path);
			return RESULT.OK;
		}

		public RESULT release()
		{
			parameters.Clear();
			return RESULT.OK;
		}
	}
}

namespace SteamworksWrapper
{
	/// <summary>Stand-in for the platform client: not running unless the host says so.</summary>
	public static class Steam
	{
		public static bool IsInitialized { get; set; }

		public static Stats UserStats { get; } = new Stats();

		public class Stats
		{
			public readonly List<string> Achievements = new List<string>();

			public void UnlockAchievement(string apiName)
			{
				if (!Achievements.Contains(apiName)) Achievements.Add(apiName);
				Debug.Log("achievement unlocked: " + apiName);
			}

			public void ResetAllStatsAndRemoveAchievements()
			{
				Achievements.Clear();
				Debug.Log("stats and achievements reset");
			}
		}
	}
}
