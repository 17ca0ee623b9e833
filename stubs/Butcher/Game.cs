// Stand-in for the game program (Butcher.Game): the game manager, the save, the music
// system, the game packages and the names the scripts share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Butcher.Game
{
	public enum GameState { MENU, MainMenu, InGame, Ending }

	// SingleLevel is the stand-in's own: a level started from the level browser, which is no story.
	public enum SaveContextMode { Story, CampaignModern, SingleLevel }

	/// <summary>The story difficulties.</summary>
	public enum Difficulty { CASUAL, HARD, HARDER, THE_HARDEST, IMPOSSIBLE }

	/// <summary>Every weapon the scripts hand out.</summary>
	public enum WeaponName
	{
		ACIDGUN, AK, AK47, Bazooka, Boostcore, Cane, CeaselessSZ, Cgun, ChainGun, ColdGun, Combatgun,
		Crossbow, Daggers, DroneBomb, DroneGun, ENERGY_PISTOL, FIREGUN, FLAME_GUN, FlameThrower, Flintlock,
		Gatling, Katana, Lasergun, Launcher, M45, M48, M_79, Minigun, MissileLauncher, NadeLauncher,
		ON_SWITCH, PLASMAGUN, Peacemaker, Pistol, Pistol_2, Powerfist, PulseGun, Punch, PyronesGun, RPG,
		Railgun, Revolver, Rifle, RocketLauncher, Shotgun, Shotgun1, Shotgun2, Slavedriver, Sniper,
		Stompbox, UIanjium, Uzi,
	}

	public partial class GameManager
	{
		public static GameManager Instance { get; } = new GameManager();

		GameState state = GameState.MENU;

		public GameState State
		{
			get => state;
			set {
				state = value;
				UnityEngine.Debug.Log("game state: " + value);
				if (value != GameState.MENU && value != GameState.MainMenu) return;
				// Going to the menu ends the running level and its pause.
				Host.Game.EndLevel();
				IsPaused = false;
				Host.Menu.Show(null);
			}
		}

		/// <summary>The story's game time in milliseconds, the running level's included.</summary>
		public long ElapsedGameTime() => SaveGame.saveData.gameTime + (Host.Game.Level?.UnsavedMilliseconds ?? 0);

		public void Explosion(Vector2 position, int kind, float radius) => UnityEngine.Debug.Log("explosion at " + position + " radius " + radius.ToString("0.#"));

		public void FlashExplosion(Vector3 position, float size, float strength) => UnityEngine.Debug.Log("flash explosion at " + position);

		public void RunOutro()
		{
			State = GameState.Ending;
			UnityEngine.Debug.Log("outro runs");
		}

		// The intro leads into the save's current level.
		public void RunGameIntro()
		{
			UnityEngine.Debug.Log("game intro runs");
			StartGame(GamePackageCategory.FindPackage(SaveGame.saveData.currentPackage), SaveGame.saveData.currentLevel, SaveGame.saveData.gameTime);
		}
	}

	public class LevelStats
	{
		public bool completed;
		public int secretsFound;
		public int totalSecrets;
		public long time;
	}

	public class SaveData
	{
		public string currentLevel = "";
		public string currentPackage = "";
		public string currentHideout = "";
		public bool isGameCompleted;
		public bool isSecretDifficultyActivated;
		public long gameTime;
		public long totalGameTime;
		public Difficulty storyDifficulty = Difficulty.HARD;
		public readonly HashSet<string> enabledHideouts = new HashSet<string>();
		public readonly HashSet<string> completedHideouts = new HashSet<string>();
		public readonly Dictionary<string, LevelStats> levelStats = new Dictionary<string, LevelStats>();

		public void CompleteHideout(string hideoutName)
		{
			completedHideouts.Add(hideoutName);
			UnityEngine.Debug.Log("hideout completed: " + hideoutName);
		}

		public bool IsHideoutCompleted(string hideoutName) => completedHideouts.Contains(hideoutName);

		public void EnableHideout(string hideoutName)
		{
			if (enabledHideouts.Add(hideoutName)) UnityEngine.Debug.Log("hideout enabled: " + hideoutName);
		}

		public LevelStats GetLevelStats(IGamePackage package, string levelName)
		{
			string key = (package?.Name ?? "") + "/" + levelName;
			if (!levelStats.TryGetValue(key, out var stats)) levelStats[key] = stats = new LevelStats();
			return stats;
		}
	}

	/// <summary>The saves, kept in memory; the game starts on a new save in slot 0.</summary>
	public static class SaveGame
	{
		public const int MaxSaves = 3;

		static readonly SaveData[] slots = new SaveData[MaxSaves];

		public static int CurrentSlot { get; private set; }

		// How the running game was started: the menu's story, or a level from the browser.
		internal static SaveContextMode contextMode;

		public static SaveData saveData => slots[CurrentSlot] ??= new SaveData();

		internal static void Reset()
		{
			Array.Clear(slots);
			CurrentSlot = 0;
			contextMode = SaveContextMode.Story;
		}

		public static void Select(int slot)
		{
			CurrentSlot = slot;
			UnityEngine.Debug.Log("save slot " + slot + " selected");
		}

		public static void Clear()
		{
			slots[CurrentSlot] = new SaveData();
			UnityEngine.Debug.Log("save slot " + CurrentSlot + " cleared");
		}

		public static SaveContextMode GetContextMode() => contextMode;

		public static string DifficultyToString(Difficulty d)
		{
			switch (d) {
				case Difficulty.CASUAL: return "CASUAL";
				case Difficulty.HARD: return "HARD";
				case Difficulty.HARDER: return "HARDER";
				case Difficulty.THE_HARDEST: return "THE HARDEST";
				default: return "IMPOSSIBLE";
			}
		}
	}

	public class MusicSystem
	{
		public static MusicSystem Instance { get; } = new MusicSystem();

		// A 4/4 track at 120 beats a minute: a bar lasts 2 seconds.
		const int FramesPerBeat = Host.Game.FramesPerSecond / 2;

		int startFrame;
		public string Track { get; private set; }
		public readonly Dictionary<string, float> Params = new Dictionary<string, float>();

		public void Play(string track)
		{
			Track = track;
			startFrame = Host.Game.Frame;
			Params.Clear();
			UnityEngine.Debug.Log("music: " + (track == "" ? "(none)" : track));
		}

		public void SetParam(string name, float value)
		{
			Params[name] = value;
			UnityEngine.Debug.Log("music " + name + " = " + value);
		}

		static int Beats => (Host.Game.Frame - Instance.startFrame) / FramesPerBeat;

		/// <summary>Bars played since the track started.</summary>
		public static int Bar => Beats / 4;

		/// <summary>The beat in the bar, 1 to 4.</summary>
		public static int Beat => Beats % 4 + 1;
	}

	public interface IGamePackage
	{
		string Name { get; }
	}

	/// <summary>A game package: the base game is this project's own scripts.</summary>
	public class GamePackage : IGamePackage
	{
		public static GamePackage baseGame { get; } = new GamePackage("base");

		public string Name { get; }

		public GamePackage(string name) { Name = name; }

		/// <summary>The file of the level's script.</summary>
		public string GetLevelPath(string levelName)
		{
			foreach (var m in Host.Game.Scripts.GetCustomAttributes<AssemblyMetadataAttribute>())
				if (m.Key == "ScriptsDirectory") return Path.Combine(m.Value, levelName + "_script.cs");
			return levelName + "_script.cs";
		}

		/// <summary>Calls `<scriptName>_script.Run(data)`.</summary>
		public void RunScript(string scriptName, object data)
		{
			UnityEngine.Debug.Log("package " + Name + " runs " + scriptName);
			Host.Game.FindScript(scriptName + "_script").GetMethod("Run").Invoke(null, new[] { data });
		}
	}

	public static class GamePackageCategory
	{
		/// <summary>Packages installed beside the base game.</summary>
		public static readonly List<GamePackage> Installed = new List<GamePackage>();

		public static IGamePackage FindPackage(string name)
		{
			foreach (var p in Installed)
				if (p.Name == name) return p;
			return GamePackage.baseGame;
		}
	}
}

namespace Butcher.Game.Camp { internal static class NamespaceMarker { } }
namespace Butcher.Game.Effects { internal static class NamespaceMarker { } }
namespace Butcher.Game.Environment { internal static class NamespaceMarker { } }
namespace Butcher.Game.Flow { internal static class NamespaceMarker { } }
namespace Butcher.Game.Guns { internal static class NamespaceMarker { } }
namespace Butcher.Game.Inventory { internal static class NamespaceMarker { } }
namespace Butcher.Game.Debug { internal static class NamespaceMarker { } }
namespace Butcher.Game.Weapons { internal static class NamespaceMarker { } }
namespace Butcher.Game.Weapons.Projectiles { internal static class NamespaceMarker { } }
namespace Butcher.Game.Player { internal static class NamespaceMarker { } }
namespace Butcher.Game.Titles.Roll { internal static class NamespaceMarker { } }
namespace Butcher.Game.DamageSystem { internal static class NamespaceMarker { } }
namespace Butcher.Physics { internal static class NamespaceMarker { } }
namespace Butcher.Utils { internal static class NamespaceMarker { } }
namespace Butcher.Common { internal static class NamespaceMarker { } }
namespace Butcher.External_Platforms { internal static class NamespaceMarker { } }
namespace Butcher.Particles { internal static class NamespaceMarker { } }
namespace Butcher.PostEffects { internal static class NamespaceMarker { } }
namespace Butcher.Prefs { internal static class NamespaceMarker { } }
namespace Butcher.UI { internal static class NamespaceMarker { } }
namespace Butcher.UI.Screens { internal static class NamespaceMarker { } }
namespace Butcher.CSharpAPI { internal static class NamespaceMarker { } }
namespace Assets.Scripts.Utility { internal static class NamespaceMarker { } }
namespace Assets.Scripts.UI.Elements.ElementBase { internal static class NamespaceMarker { } }
namespace UnityShared { internal static class NamespaceMarker { } }
namespace UnityShared.Common.Scripting { internal static class NamespaceMarker { } }
namespace UnityShared.GUI { internal static class NamespaceMarker { } }
