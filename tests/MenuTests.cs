/*
 * Tests that run the menu script through Host.Menu. Start builds the main menu. Click selects a
 * row by caption, Rows lists the captions currently shown, and Show rebuilds the menu from new
 * data. Each test changes SaveGame.saveData or Config and checks what the menu lists, or sets a
 * value and checks it after a click. Path, Browser and DieInTheMeltdown are small helpers for
 * sequences of clicks, for the open level browser and for boss1's ending.
 */
using System.Linq;
using Butcher.Game;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.UI.Menu;
using UnityEngine;
using UnityShared.Common;
using UnityShared.Input;
using Xunit;
using Menu = Host.Menu;

namespace Tests
{
	/// <summary>The menu, built and used through menu_script's own handlers as the host joins them.</summary>
	[Collection("host")]
	public class MenuTests : HostTest
	{
		static SaveData Save => SaveGame.saveData;
		/// <summary>
		/// Null when no menu is shown; otherwise the name of the shown menu object.
		/// </summary>
		static string Shown => Menu.Shown?.name;

		static void Path(params string[] captions)
		{
			// Each click acts on whichever menu the previous click left on screen, so the order of
			// the captions matters.
			foreach (var c in captions) Menu.Click(c);
		}

		/// <summary>
		/// Only valid while a menu is shown; otherwise Menu.Shown is null and this throws.
		/// </summary>
		static LevelBrowser Browser => Menu.Shown.GetComponentInChildren<LevelBrowser>();

		[Fact]
		public void MainMenuShowsDifficultyAndGameTime()
		{
			Save.storyDifficulty = Difficulty.HARDER;
			// Times are stored in milliseconds: 90500 is shown as 90.5 s and 3,600,000 as 3600 s.
			Save.gameTime = 90500;
			Save.totalGameTime = 3_600_000;
			Menu.Start();
			Assert.Equal("mainMenu", Shown);
			Assert.Contains("[Difficulty] DIFFICULTY: HARDER", Menu.Rows());
			Assert.Contains("[Game Time] GAME TIME: " + Utils.FormatTime(90.5f) + " TOTAL: " + Utils.FormatTime(3600), Menu.Rows());
		}

		[Fact]
		public void ContinueOnlyForASavedLevelThatExists()
		{
			Save.currentLevel = "removed_level";
			Menu.Start();
			Assert.DoesNotContain("Continue Game", Menu.Rows());
			Save.currentLevel = "h1m2";
			Save.gameTime = 5000;
			// Show(null) rebuilds the main menu, so the rows reflect the changed save.
			Menu.Show(null);
			Menu.Click("Continue Game");
			Assert.Equal("h1m2", Host.Game.Level.Name);
			// Continuing loads the saved level, keeps the saved game time of 5000 and closes the
			// menu.
			Assert.Equal(5000, Save.gameTime);
			Assert.Null(Menu.Shown);
		}

		[Fact]
		public void CreditsOnlyWhenTheGameIsCompleted()
		{
			Menu.Start();
			Assert.DoesNotContain("Credits", Menu.Rows());
			Save.isGameCompleted = true;
			Menu.Show(null);
			Menu.Click("Credits");
			// Credits switches the game to its Ending state.
			Assert.Equal(GameState.Ending, GameManager.Instance.State);
		}

		[Fact]
		public void StatsResetNeedsSteamtestOnTheCommandLine()
		{
			Menu.Start();
			// With no steamtest argument on the command line, the reset row is not listed.
			Assert.DoesNotContain("Reset Stats & Achievements", Menu.Rows());
		}

		[Fact]
		public void StartGameAsksFirstWhenAGameIsInProgress()
		{
			Save.currentLevel = "h1m1";
			Menu.Start();
			// NO returns to the main menu; the YES caption below leads to the controls scheme.
			Path("Start Game", "NO, I want to continue.");
			Assert.Equal("mainMenu", Shown);
			Path("Start Game", "YES, fuck this shit.");
			Assert.Equal("controls_scheme", Shown);
		}

		[Fact]
		public void ControlsSchemeWritesKeyBindings()
		{
			Menu.Start();
			Path("Start Game", "Style 2 (other games)", "Hard");
			// Style 2 binds jump to Space and interact to F.
			Assert.Equal(new[] { GameKeyCode.Space }, Config.playerJump.Value.keyCodes);
			Assert.Equal(new[] { GameKeyCode.F }, Config.playerInteract.Value.keyCodes);
		}

		[Fact]
		public void NewGameStartsDemo1AtTheChosenDifficulty()
		{
			Save.gameTime = 7000;
			Menu.Start();
			Path("Start Game", "Skip (use custom)");
			Assert.Equal("difficulty", Shown);
			Menu.Click("The Hardest");
			Assert.Equal("demo1", Host.Game.Level.Name);
			// A new game resets the game time from 7000 to 0 and stores the chosen difficulty.
			Assert.Equal(("demo1", 0L, Difficulty.THE_HARDEST), (Save.currentLevel, Save.gameTime, Save.storyDifficulty));
			// Skipping the scheme leaves jump on W.
			Assert.Equal(new[] { GameKeyCode.W }, Config.playerJump.Value.keyCodes);
		}

		[Fact]
		public void ImpossibleIsLockedUntilTheSaveActivatesIt()
		{
			Menu.Start();
			Path("Start Game", "Style 1 (Butcher)");
			Assert.Contains("Impossible (locked)", Menu.Rows());
			// A locked row still takes the click but stays on the difficulty menu.
			Menu.Click("Impossible");
			Assert.Equal("difficulty", Shown);
			Save.isSecretDifficultyActivated = true;
			Menu.Show(null);
			Path("Start Game", "Style 1 (Butcher)", "Impossible");
			Assert.Equal(Difficulty.IMPOSSIBLE, Save.storyDifficulty);
		}

		[Fact]
		public void HiddenRowIsNotClickable()
		{
			Menu.Start();
			Path("Start Game", "Style 1 (Butcher)");
			Assert.DoesNotContain("Casual", Menu.Rows());
			// Clicking a caption that is not shown throws ArgumentException.
			Assert.Throws<System.ArgumentException>(() => Menu.Click("Casual"));
		}

		[Fact]
		public void BrowseLevelsStartsTheChosenLevel()
		{
			Save.currentHideout = "military";
			Menu.Start();
			Menu.Click("Browse levels");
			var browser = Browser;
			Assert.Equal(8, browser.Hideouts.Count);
			// The browser lists 8 hideouts with 25 levels between them.
			Assert.Equal(25, browser.Hideouts.Sum(h => h.levels.Length));
			Menu.Choose("gate1");
			Assert.Equal("difficulty_browser", Shown);
			Menu.Click("Harder");
			Assert.Equal("gate1", Host.Game.Level.Name);
			// Choosing gate1 sets the current hideout to space, although the save said military.
			Assert.Equal("space", Save.currentHideout);
			Assert.Contains("game started: gate1 at HARDER", Debug.Lines);
			Assert.Contains("player placed at player", Debug.Lines);
			Assert.False(ScriptEnvironment.IsSpeedrunning);
		}

		[Fact]
		public void WithSteamALevelOpensItsLeaderboard()
		{
			// With Steam marked as initialized, choosing a level opens its leaderboard and not the
			// difficulty menu.
			SteamworksWrapper.Steam.IsInitialized = true;
			Menu.Start();
			Menu.Click("Browse levels");
			Menu.Choose("boss1");
			Assert.Equal("leaderboard", Shown);
			Assert.Equal("boss1", Menu.Shown.GetComponentInChildren<Leaderboard>().Level);
			Menu.Click("Practice");
			Assert.Equal("difficulty_browser", Shown);
			// Back from the practice difficulty menu returns to the leaderboard.
			Menu.Back();
			Assert.Equal("leaderboard", Shown);
			Menu.Click("Speedrun this level");
			Assert.True(ScriptEnvironment.IsSpeedrunning);
			DieInTheMeltdown();
			Assert.Equal("gate1", Host.Game.Level.Name);
			// A speedrun that ends in the meltdown returns to gate1 and does not complete the
			// game.
			Assert.False(Save.isGameCompleted);
		}

		// boss1's ending: the player dies once the core trigger has started the meltdown.
		static void DieInTheMeltdown()
		{
			Assert.Equal("boss1", Host.Game.Level.Name);
			Host.Game.Use("core-trigger");
			Host.Game.Kill("player");
			// A 2.1-second wait lets the death after the core trigger play out.
			Host.Game.Wait(2.1f);
		}

		[Fact]
		public void BrowserReopensOnTheLastLevel()
		{
			Menu.Start();
			Menu.Click("Browse levels");
			Menu.Choose("boss1");
			Menu.Click("Hard");
			DieInTheMeltdown();
			// Outside a speedrun the same ending drops back to the main menu with no level loaded.
			Assert.Equal(("mainMenu", null), (Shown, Host.Game.Level));
			Menu.Show(new MenuData { showLevelBrowser = true });
			Assert.Equal("levelBrowser", Shown);
			// Reopening the browser selects the hideout of the last level played, final for boss1.
			Assert.Equal("final", Browser.SelectedHideout);
		}

		[Fact]
		public void InGameMenuSettingsBackAndResume()
		{
			Menu.Start();
			Host.Game.Load("gate1");
			var parallax = Butcher.Game.Level.LevelManager.Instance.parallax1;
			Menu.Show(new MenuData { isInGame = true });
			Assert.Equal("inGameMenu", Shown);
			Host.Game.Wait(3);
			// The in-game menu pauses the game, so 3 seconds leave the parallax unturned.
			Assert.Equal(0, parallax.Rotation);
			Menu.Click("Settings");
			Menu.Back();
			Assert.Equal("inGameMenu", Shown);
			Menu.Click("Resume");
			Assert.Null(Menu.Shown);
			Host.Game.Step();
			// After Resume, a single Step turns the layer by 0.1.
			Assert.Equal(0.1f, parallax.Rotation);
		}

		[Fact]
		public void QuitToMenuShowsTheMainMenu()
		{
			Host.Game.Load("h1m1");
			Menu.Show(new MenuData { isInGame = true });
			Menu.Click("Quit to menu");
			Assert.Equal(GameState.MENU, GameManager.Instance.State);
			Assert.Equal("mainMenu", Shown);
			Assert.Null(Host.Game.Level);
		}

		[Fact]
		public void SettingsRowsChangeConfig()
		{
			Menu.Start();
			Path("Settings", "Gameplay", "Auto-switch weapons on pick up");
			Assert.False(Config.switchToNewWeapon.Value);
			Menu.Back();
			Menu.Click("Audio");
			Menu.Left("Music Volume");
			// One Left step leaves music volume at 0.99.
			Assert.Equal(0.99f, Config.musicVolume.Value);
			Menu.Back();
			Path("Controls", "Input Mode");
			Assert.True(Config.gamepadMode.Value);
			Path("Keyboard & Mouse", "Jump");
			// A gamepad button is not taken for a keyboard binding, so the row keeps waiting until
			// Space is pressed.
			Menu.Press(GameKeyCode.JoystickButton0);
			Assert.Contains("Jump: ...", Menu.Rows());
			Menu.Press(GameKeyCode.Space);
			Assert.Equal(new[] { GameKeyCode.Space }, Config.playerJump.Value.keyCodes);
			Assert.Contains("Jump: Space", Menu.Rows());
		}

		[Fact]
		public void VideoApplyHandsTheChosenResolutionToConfig()
		{
			Menu.Start();
			Path("Settings", "Video", "Windowed");
			Menu.Right("Resolution");
			Menu.Click("Apply");
			// One Right step picks resolutions[1], and Apply passes it to Config together with the
			// windowed flag.
			Assert.Equal(Screen.resolutions[1], Screen.currentResolution);
			Assert.StartsWith(Screen.resolutions[1] + ", windowed True", Config.AppliedVideo);
		}

		[Fact]
		public void ValueStepsStopAtTheirBounds()
		{
			Menu.Start();
			Path("Settings", "Video");
			Menu.Left("Screen shrink");
			Assert.Equal(0, Config.screenShrink.Value);
			for (int i = 0; i < 6; i++) Menu.Right("Screen shrink");
			// Screen shrink stays between 0 and 4: Left at the bottom keeps 0, and six Right steps
			// stop at 4.
			Assert.Equal(4, Config.screenShrink.Value);
			Menu.Left("Resolution");
			Assert.Contains("Resolution: " + Screen.resolutions[0], Menu.Rows());
			Menu.Back();
			Menu.Click("Audio");
			Menu.Right("Audio Volume");
			// Audio volume cannot rise above 1.
			Assert.Equal(1f, Config.audioVolume.Value);
		}

		[Fact]
		public void SaveSlotsAndResetPopup()
		{
			Save.currentLevel = "h1m1";
			Menu.Start();
			Path("Save slots", "Slot 1");
			Assert.Equal(1, SaveGame.CurrentSlot);
			Menu.Back();
			// Switching to slot 1 loads that slot's save, which has no level to continue.
			Assert.DoesNotContain("Continue Game", Menu.Rows());
			Menu.Click("Save slots");
			// The level is set again so that the reset has something to clear.
			Save.currentLevel = "h1m1";
			Menu.Click("Reset current");
			Assert.Equal("save-clear-popup", Shown);
			Menu.Click("Yes");
			Assert.Equal("", Save.currentLevel);
			Assert.Equal("mainMenu", Shown);
			Assert.DoesNotContain("Continue Game", Menu.Rows());
		}

		const string LongPad = "Wireless Gamepad Controller With A Very Long Name";
		/// <summary>
		/// The first 37 characters of LongPad plus "..." give the 40-character ShortPad.
		/// </summary>
		const string ShortPad = "Wireless Gamepad Controller With A Ve...";

		[Fact]
		public void GamepadAdvancedConfiguresAPad()
		{
			var pad = Menu.ConnectPad(LongPad);
			// A second pad with an empty name is connected; exactly one listed row must still
			// start with Wireless.
			Menu.ConnectPad("");
			Menu.Start();
			Path("Settings", "Controls", "Gamepad (Advanced)");
			Assert.Single(Menu.Rows(), r => r.StartsWith("Wireless"));
			Menu.Click(ShortPad);
			Assert.Contains("Preferred: NO", Menu.Rows());
			Menu.Click("Preferred");
			Assert.Equal(LongPad, Config.favoriteGamepad.Value);
			// Marking a pad as preferred stores its full name and makes it the pad that drives the
			// menu.
			Assert.Same(pad, GameInput.MenuPad);
			Assert.Contains("Preferred: YES", Menu.Rows());
			Menu.Back();
			// After Back, the pad list shows the name in upper case, cut to 37 characters plus
			// "...".
			Assert.Contains(LongPad.ToUpperInvariant().Substring(0, 37) + "...", Menu.Rows());
			Path(ShortPad, "Identify buttons");
			Menu.Press(GameKeyCode.JoystickButton3);
			Path("Calibrate Buttons", "Buttons", "Button Y");
			Menu.Press(GameKeyCode.JoystickButton3);
			Menu.Press(GameKeyCode.JoystickButton9);
			// After both presses, Button Y holds the later one, JoystickButton9.
			Assert.Equal(GameKeyCode.JoystickButton9, pad.y.Value);
		}

		[Fact]
		public void PadRebindBackSavesThePadAndStepsBack()
		{
			var pad = Menu.ConnectPad("Pad");
			Menu.Start();
			Path("Settings", "Controls", "Gamepad (Advanced)", "Pad", "Identify buttons", "Back");
			Assert.Equal("gamepad_config", Shown);
			// Back from identifying buttons saves the pad with Button A on JoystickButton0 and
			// returns to gamepad_config.
			Assert.Equal(GameKeyCode.JoystickButton0, pad.Saved["Button A"]);
		}

		[Fact]
		public void ExitQuits()
		{
			Menu.Start();
			Menu.Click("Exit");
			Assert.True(Application.HasQuit);
		}

		[Fact]
		public void LevelEditorOpens()
		{
			Menu.Start();
			Menu.Click("Level editor");
			Assert.True(GameManager.Instance.IsEditingLevel);
			Assert.Null(Menu.Shown);
		}

		[Fact]
		public void PackagesRunTheirDlcMainByName()
		{
			Menu.InstallPackage("zeta");
			Menu.InstallPackage("alpha");
			Menu.Start();
			var runs = Debug.Lines.Where(l => l.EndsWith("runs dlc_main") || l == "Hello world!").ToArray();
			// Packages run in name order, alpha before zeta, even though zeta was installed first;
			// each run logs its line and then "Hello world!".
			Assert.Equal(new[] { "package alpha runs dlc_main", "Hello world!", "package zeta runs dlc_main", "Hello world!" }, runs);
		}

		[Fact]
		public void IntermissionShowsTheBrowserAndHandsItOver()
		{
			Menu.Intermission();
			Assert.Equal("levelBrowser", Shown);
			// The browser shown at the intermission is the same object the host is given.
			Assert.Same(Browser, Menu.IntermissionBrowser);
		}
	}
}
