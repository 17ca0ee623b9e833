// The host's part, as a console program: reads one command a line from standard input and
// has the stand-in game (stubs/) load levels, run the scripts of src/, let time pass and
// show the menu. Its own arguments are the game's command line.
using System;
using System.Globalization;
using System.Linq;
using Butcher.CameraUtils;
using Butcher.Game.UI.Menu;
using SteamworksWrapper;
using UnityEngine;
using UnityShared.Input;

static class Program
{
	/// <summary>
	/// Counts the Debug.Lines entries already echoed, so that after each command only the entries
	/// logged since the last one are printed.
	/// </summary>
	static int printed;
	/// <summary>
	/// Set by menu, ingame, browser and intermission and cleared by run; while it is set and a menu
	/// is shown, the menu's rows are printed after every command.
	/// </summary>
	static bool inMenu;

	static void Main()
	{
		string line;
		while ((line = Console.ReadLine()) != null) {
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with # are skipped without echoing the log or the
			// menu.
			if (words.Length == 0 || words[0].StartsWith("#")) continue;
			// Argument, index and invalid-operation errors are printed as "? message" and the loop
			// goes on; a command with too few words, such as "use" alone, fails here through its
			// index.
			try {
				Run(words);
			} catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException) {
				Console.WriteLine("? " + e.Message);
			}
			foreach (var logged in Debug.Lines.Skip(printed)) Console.WriteLine(logged);
			printed = Debug.Lines.Count;
			if (inMenu && Host.Menu.Shown != null)
				foreach (var row in Host.Menu.Rows()) Console.WriteLine("  | " + row);
		}
	}

	/// <summary>
	/// The invariant culture makes "0.5" parse with a dot whatever the machine's locale.
	/// </summary>
	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	static void Run(string[] w)
	{
		// The words after the command are rejoined with single spaces, so names used by pad,
		// click, left and right may contain spaces.
		string rest = string.Join(' ', w.Skip(1));
		switch (w[0]) {
			case "add":
				// Picks the first public Component subclass with this simple name from the
				// assembly that holds Host.Game.
				var type = typeof(Host.Game).Assembly.GetTypes().FirstOrDefault(t => t.Name == w[1] && t.IsSubclassOf(typeof(Component)) && t.IsPublic)
					?? throw new ArgumentException("no object type " + w[1]);
				// A position is read only when there are more than four words: "add Spawner s1 10
				// 20 pickup" gives 10, 20 and a pickup, while "add Spawner s1 10" gives 0, 0.
				Host.Game.Add(type, w[2], w.Length > 4 ? Number(w[3]) : 0, w.Length > 4 ? Number(w[4]) : 0, w[^1] == "pickup");
				break;
			case "run": inMenu = false; Host.Game.Load(w[1], w.Length > 2 && w[2] == "speedrun"); break;
			case "use": Host.Game.Use(w[1]); break;
			case "event": Host.Game.Raise(w[1], w[2]); break;
			case "kill": Host.Game.Kill(w[1]); break;
			// An unknown key name makes Enum.Parse throw ArgumentException, which Main reports.
			case "press": Host.Menu.Press(Enum.Parse<GameKeyCode>(w[1])); break;
			case "mouse": Pixelation.Instance.GameLocalMousePosition = new Vector2(Number(w[1]), Number(w[2])); break;
			case "wait": Host.Game.Wait(Number(w[1])); break;
			case "steam": Steam.IsInitialized = true; Debug.Log("platform client runs"); break;
			case "pad": Host.Menu.ConnectPad(rest); break;
			case "dlc": Host.Menu.InstallPackage(w[1]); break;
			case "menu": inMenu = true; Host.Menu.Show(null); break;
			case "ingame": inMenu = true; Host.Menu.Show(new MenuData { isInGame = true }); break;
			case "browser": inMenu = true; Host.Menu.Show(new MenuData { showLevelBrowser = true }); break;
			case "intermission": inMenu = true; Host.Menu.Intermission(); break;
			case "click": Host.Menu.Click(rest); break;
			case "left": Host.Menu.Left(rest); break;
			case "right": Host.Menu.Right(rest); break;
			case "back": Host.Menu.Back(); break;
			case "choose": Host.Menu.Choose(w[1]); break;
			default: throw new ArgumentException("unknown command " + w[0]);
		}
	}
}
