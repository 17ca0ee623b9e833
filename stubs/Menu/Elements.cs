// Stand-in for the game program's menu parts (Butcher.Game.UI.Menu): the menu runner's
// callbacks and the game's own menu elements (level browser, leaderboard, skulls, save slots,
// preview sliders, lockable buttons).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityShared.Input;
using UnityShared.Menu;

namespace Butcher.UI.Menu { internal static class NamespaceMarker { } }

namespace Butcher.Game.UI.Menu
{
	public static class ButcherMenuRunner
	{
		/// <summary>What the menu script hands the host: it builds, shows and extends the menu.</summary>
		public class ScriptCallbacks
		{
			public Action<object> onShowMenu;
			public Action onGenerateMenu;
			public Action<GamePackage[]> onLoadDLC;
		}

		public class DLCConfigData
		{
			public LevelBrowser levelBrowser;
			public SubMenu mainMenu;
		}
	}

	public class MenuData
	{
		public bool isInGame;
		public bool showLevelBrowser;
	}

	public class LockableButton : MonoBehaviour
	{
		public bool Locked { get; private set; }

		public void SetLocked(bool locked) => Locked = locked;
	}

	/// <summary>The hideouts and their levels; choosing a level raises onLevelChoose.</summary>
	public class LevelBrowser : MonoBehaviour, IMenuElement
	{
		public enum Mode { BROWSE }

		public class HideoutConfig
		{
			public LevelDisplayParameters[] levels;
			public Color32 completedColor;
			public string hideoutDisplayName;
			public string hideoutName;
		}

		public struct LevelDisplayParameters
		{
			public string levelName;
			public string levelCaption;
			public bool canSpeedrun;
		}

		readonly List<HideoutConfig> hideouts = new List<HideoutConfig>();

		public event Action<IGamePackage, string, string, bool> onLevelChoose;
		public IReadOnlyList<HideoutConfig> Hideouts => hideouts;
		public string SelectedHideout { get; private set; }

		public void AddHideout(HideoutConfig config) => hideouts.Add(config);

		public void Initialize()
		{
			SelectedHideout = hideouts.FirstOrDefault()?.hideoutName;
			UnityEngine.Debug.Log("level browser holds " + hideouts.Count + " hideouts");
		}

		public void Select(string hideout)
		{
			if (hideouts.Any(h => h.hideoutName == hideout)) SelectedHideout = hideout;
		}

		// The browser has one mode, and without a renderer nothing slides in.
		public void SetMode(Mode mode) { }

		public void PrepareSlide() { }

		public LevelDisplayParameters GetLevelDisplayParameters(IGamePackage package, string level) =>
			hideouts.SelectMany(h => h.levels).FirstOrDefault(l => l.levelName == level);

		// The player picks a level of the base game's hideouts.
		internal void Choose(string level)
		{
			var hideout = hideouts.FirstOrDefault(h => h.levels.Any(l => l.levelName == level))
				?? throw new ArgumentException("no level " + level + " in the level browser");
			SelectedHideout = hideout.hideoutName;
			UnityEngine.Debug.Log("level chosen: " + level);
			onLevelChoose?.Invoke(GamePackage.baseGame, hideout.hideoutName, level, GetLevelDisplayParameters(GamePackage.baseGame, level).canSpeedrun);
		}

		public void StartLevel(Difficulty difficulty, IGamePackage package, string hideout, string level)
		{
			EnterHideout(hideout);
			GameManager.Instance.StartGame(package, level, 0, SaveContextMode.SingleLevel, false, difficulty);
		}

		public void StartSpeedrun(string hideout, string level)
		{
			EnterHideout(hideout);
			GameManager.Instance.StartGame(GamePackage.baseGame, level, 0, SaveContextMode.SingleLevel, true);
		}

		// The level's hideout is the one the save's player is in.
		void EnterHideout(string hideout)
		{
			Select(hideout);
			SaveGame.saveData.currentHideout = hideout;
		}

		string IMenuElement.Caption => null;
		string IMenuElement.Shown => string.Join(" | ", hideouts.Select(h => (h.hideoutName == SelectedHideout ? "*" : "") + h.hideoutName + ": " + string.Join(" ", h.levels.Select(l => l.levelName))));
		Action IMenuElement.Click => null;
	}

	/// <summary>A level's speedrun leaderboard; the platform stand-in has no entries.</summary>
	public class Leaderboard : MonoBehaviour, IMenuElement
	{
		public string Level { get; private set; }

		public void ShowForLevel(LevelBrowser browser, IGamePackage package, string level)
		{
			Level = level;
			UnityEngine.Debug.Log("leaderboard for " + level + ": no entries");
		}

		string IMenuElement.Caption => null;
		string IMenuElement.Shown => Level == null ? null : Level + ": no entries";
		Action IMenuElement.Click => null;
	}

	public class SkullTrophies : MonoBehaviour, IMenuElement
	{
		public int Skulls { get; private set; }

		// One skull per completed hideout of the save.
		public void UpdateSkulls() => Skulls = SaveGame.saveData.completedHideouts.Count;

		string IMenuElement.Caption => null;
		string IMenuElement.Shown => Skulls + " skulls";
		Action IMenuElement.Click => null;
	}

	public class SaveButton : MonoBehaviour, IMenuElement
	{
		public int slot;

		string IMenuElement.Caption => "Slot " + slot;
		string IMenuElement.Shown => SaveGame.CurrentSlot == slot ? "(current)" : null;
		// The menu is built again for the slot chosen, and the player stays on the save slots.
		Action IMenuElement.Click => () => {
			var slots = SubMenu.shown;
			SaveGame.Select(slot);
			GameManager.Instance.ReloadMenu();
			slots.Activate();
		};
	}

	/// <summary>A preview with pages; the menu shows the page of the selected choice.</summary>
	public class ControlsSlider : MonoBehaviour, IMenuElement
	{
		public int Page { get; private set; }

		public void ShowPage(int page) => Page = page;

		string IMenuElement.Caption => null;
		string IMenuElement.Shown => "page " + Page;
		Action IMenuElement.Click => null;
	}

	public static class GameMenu
	{
		// The pad inputs that come in with nothing pressed on purpose are noise to ignore.
		public static void ProbeIgnoredJoystickKeys(JoystickConfig pad)
		{
			foreach (var key in GameInput.Pending())
				if (GameInput.IsPad(key)) pad.ignored.Add(key);
			UnityEngine.Debug.Log("pad " + pad.name + " calibrated: " + pad.ignored.Count + " inputs ignored");
		}
	}
}
