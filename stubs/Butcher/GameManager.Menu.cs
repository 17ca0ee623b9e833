// Stand-in for the game program's game manager (Butcher.Game.GameManager), its menu half:
// what the menu asks of the game (start a game or level, pause, reset the story, the pads
// and DLC it detected).
using System;
using UnityShared.Input;
using UnityShared.Menu;

namespace Butcher.Game
{
	public partial class GameManager
	{
		// The DLC purchase check: the stand-in answers false; only a test may set it.
		public static bool isWimpDLCDownloaded;
		public static JoystickConfig[] detectedPads = new JoystickConfig[0];

		public bool IsPaused { get; private set; }
		public bool IsEditingLevel { get; private set; }

		public void ReloadMenu()
		{
			UnityEngine.Debug.Log("menu reloaded");
			Host.Menu.Show(null);
		}

		// The pause ends by leaving the menu.
		public void SetPaused(bool paused)
		{
			IsPaused = paused;
			UnityEngine.Debug.Log(paused ? "game paused" : "game resumed");
			if (!paused) SubMenu.Close();
		}

		public void StartGame(IGamePackage package, string level, long gameTime) => StartGame(package, level, gameTime, SaveContextMode.Story);

		// The level browser names the difficulty chosen, or starts a speedrun.
		internal void StartGame(IGamePackage package, string level, long gameTime, SaveContextMode mode, bool speedrun = false, Difficulty? difficulty = null)
		{
			UnityEngine.Debug.Log("game started: " + level + (difficulty is Difficulty d ? " at " + SaveGame.DifficultyToString(d) : "") + (speedrun ? " (speedrun)" : ""));
			SaveGame.contextMode = mode;
			var save = SaveGame.saveData;
			save.currentLevel = level;
			save.currentPackage = package?.Name ?? GamePackage.baseGame.Name;
			save.gameTime = gameTime;
			IsPaused = IsEditingLevel = false;
			SubMenu.Close();
			State = GameState.InGame;
			Host.Game.Load(level, speedrun, package);
		}

		public void EditEmptyLevel()
		{
			IsEditingLevel = true;
			SubMenu.Close();
			UnityEngine.Debug.Log("level editor opened");
		}

		// A new story: its place and time go; the difficulty just chosen, the skulls (completed
		// hideouts) and the level browser unlocks stay, as the menu's warning says.
		public void ResetGame()
		{
			var save = SaveGame.saveData;
			save.currentLevel = save.currentPackage = save.currentHideout = "";
			save.gameTime = 0;
			UnityEngine.Debug.Log("story reset at " + SaveGame.DifficultyToString(save.storyDifficulty));
		}

		// Back to a newly started game's menu state.
		internal static void ResetMenuState()
		{
			isWimpDLCDownloaded = false;
			detectedPads = new JoystickConfig[0];
			Instance.IsPaused = Instance.IsEditingLevel = false;
			Instance.state = GameState.MENU;
		}
	}
}
