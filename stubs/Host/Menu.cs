// Stand-in for the game program: its menu part. It builds the menu through menu_script as the
// game does, shows it, and lets the example and the tests use its rows like a player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Butcher.Game;
using Butcher.Game.UI.Menu;
using UnityEngine;
using UnityShared.Input;
using UnityShared.Menu;

namespace Host
{
	public static class Menu
	{
		static SubMenu root;
		static ButcherMenuRunner.ScriptCallbacks callbacks;

		/// <summary>The submenu shown, or null when the menu is closed.</summary>
		public static SubMenu Shown => SubMenu.shown;
		/// <summary>The level browser that the intermission script handed over.</summary>
		public static LevelBrowser IntermissionBrowser { get; private set; }

		/// <summary>Starts the menu (the first time) and shows the main menu.</summary>
		public static void Start() => Show(null);

		/// <summary>Shows the menu: null the main menu, a MenuData in game or on the level browser.</summary>
		public static void Show(object data)
		{
			Build();
			if (data is MenuData m && m.isInGame) GameManager.Instance.SetPaused(true);
			callbacks.onShowMenu?.Invoke(data);
		}

		// The first time: menu_script.Run, then the menu is generated and the packages load.
		static void Build()
		{
			if (root != null) return;
			root = new GameObject("menu").AddComponent<SubMenu>();
			callbacks = new ButcherMenuRunner.ScriptCallbacks();
			Run("menu_script", root, callbacks);
			callbacks.onGenerateMenu?.Invoke();
			callbacks.onLoadDLC?.Invoke(GamePackageCategory.Installed.ToArray());
		}

		static void Run(string script, params object[] args)
		{
			try {
				Game.FindScript(script).GetMethod("Run").Invoke(null, args);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		/// <summary>The shown rows in order, with their values.</summary>
		public static IEnumerable<string> Rows() => Shown?.Lines() ?? Enumerable.Empty<string>();

		static SubMenu Open => Shown ?? throw new InvalidOperationException("the menu is not shown");

		public static void Click(string caption) => Open.Find(caption).Click();

		public static void Left(string caption) => Step(caption, -1);

		public static void Right(string caption) => Step(caption, 1);

		static void Step(string caption, int step)
		{
			var row = Open.Find(caption);
			if (row.setting == null) throw new ArgumentException(caption + " has no value to change");
			SubMenu.Change(row, step);
		}

		public static void Back() => Open.Back();

		/// <summary>Chooses a level in the shown level browser.</summary>
		public static void Choose(string level)
		{
			var browser = Open.Visible().Select(r => r.GetComponent<LevelBrowser>()).FirstOrDefault(b => b != null)
				?? throw new InvalidOperationException("no level browser in submenu " + Shown.name);
			browser.Choose(level);
		}

		public static void Press(GameKeyCode key) => GameInput.Press(key);

		/// <summary>Runs the intermission script, which shows the level browser and hands it over.</summary>
		public static void Intermission()
		{
			Build();
			Run("intermission_level_browser_script", new Action<LevelBrowser>(browser => {
				IntermissionBrowser = browser;
				UnityEngine.Debug.Log("intermission: level browser handed over");
			}));
		}

		/// <summary>A gamepad is connected; the menu lists the pads detected when it starts.</summary>
		public static JoystickConfig ConnectPad(string name)
		{
			var pad = new JoystickConfig(name);
			GameManager.detectedPads = GameManager.detectedPads.Append(pad).ToArray();
			UnityEngine.Debug.Log("pad connected: " + name);
			return pad;
		}

		/// <summary>A package is installed; the menu loads the packages when it starts.</summary>
		public static GamePackage InstallPackage(string name)
		{
			var package = new GamePackage(name);
			GamePackageCategory.Installed.Add(package);
			UnityEngine.Debug.Log("package installed: " + name);
			return package;
		}

		/// <summary>Forgets the menu and puts settings, pads, packages and input back to a new start.</summary>
		public static void Reset()
		{
			root = null;
			callbacks = null;
			SubMenu.shown = null;
			IntermissionBrowser = null;
			Config.Reset();
			GameInput.Reset();
			GameManager.ResetMenuState();
			GamePackageCategory.Installed.Clear();
			Screen.currentResolution = Screen.resolutions[0];
		}
	}
}
