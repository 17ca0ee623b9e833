// Stand-in for the game program: the part that loads a level, runs its script through
// reflection as the game does, lets game time pass and has the player act. The example
// and the tests drive the scripts through it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Actors;
using Butcher.Game.Objects;
using Butcher.Game.PickUps;
using UnityEngine;

namespace Host
{
	public static class Game
	{
		public const int FramesPerSecond = 60;

		/// <summary>Frames since the program started.</summary>
		public static int Frame { get; private set; }

		/// <summary>The level shown now, or the one being laid out before `run`.</summary>
		public static LevelAPI Level { get; private set; }

		static (string name, IGamePackage package, bool restarted)? request;

		// What was put in the level before its first run; a restart lays it out again.
		static readonly List<(Type type, string name, float x, float y, bool spawnsPickUp)> layout = new();

		/// <summary>The assembly that holds the scripts of src/.</summary>
		public static Assembly Scripts => scripts ??= Assembly.Load("Scripts");
		static Assembly scripts;

		public static Type FindScript(string name) => Scripts.GetType(name);

		/// <summary>Starts over as a newly started game: no level, a new save and menu, an empty log.</summary>
		public static void NewSession()
		{
			Level = null;
			request = null;
			layout.Clear();
			ScriptEnvironment.IsSpeedrunning = false;
			SaveGame.Reset();
			SteamworksWrapper.Steam.IsInitialized = false;
			SteamworksWrapper.Steam.UserStats.Achievements.Clear();
			UnityEngine.Debug.Lines.Clear();
			Menu.Reset();
		}

		/// <summary>Puts an object in the level that the next `Load` runs; a spawner may hand out a pickup.</summary>
		public static Component Add(Type type, string name, float x = 0, float y = 0, bool spawnsPickUp = false)
		{
			if (Level == null || Level.started) {
				Level = new LevelAPI();
				layout.Clear();
			}
			layout.Add((type, name, x, y, spawnsPickUp));
			return Place(type, name, x, y, spawnsPickUp);
		}

		static Component Place(Type type, string name, float x, float y, bool spawnsPickUp)
		{
			var go = new GameObject(name);
			go.transform.position = new Vector3(x, y);
			Level.Register(go, type != typeof(Spawner) && type != typeof(Light2D));
			var c = AddComponent(go, type);
			if (c is Spawner spawner) spawner.spawnsPickUp = spawnsPickUp;
			return c;
		}

		/// <summary>Loads the level and calls its script's Run(level, callbacks).</summary>
		public static LevelAPI Load(string name, bool speedrun = false, IGamePackage package = null) => Load(name, package ?? GamePackage.baseGame, speedrun, false);

		static LevelAPI Load(string name, IGamePackage package, bool speedrun, bool restarted)
		{
			var type = FindScript(name + "_script") ?? throw new ArgumentException("no script for level " + name);
			if (Level == null || Level.started) {
				Level = new LevelAPI();
				if (!restarted) layout.Clear();
				foreach (var (t, n, x, y, p) in layout) Place(t, n, x, y, p);
			}
			Events.Clear();
			ScriptEnvironment.IsSpeedrunning = speedrun;
			Level.Start(name, package, restarted);
			Debug.Log("level " + name + " loaded" + (speedrun ? " (speedrun)" : ""));
			try {
				type.GetMethod("Run").Invoke(null, new object[] { Level, Level.callbacks });
			} catch (TargetInvocationException e) {
				Debug.Log("error in " + name + "_script.Run: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
			}
			return Level;
		}

		// A level that asks for another (NextLevel, a restart) gets it once its current step ends.
		internal static void Request(string name, IGamePackage package, bool restarted) => request = (name, package, restarted);

		internal static void LoadRequested()
		{
			while (request is var (name, package, restarted)) {
				request = null;
				Load(name, package, ScriptEnvironment.IsSpeedrunning, restarted);
			}
		}

		/// <summary>Going to the menu: the running level ends.</summary>
		internal static void EndLevel()
		{
			if (Level != null && Level.started) Debug.Log("level " + Level.Name + " ended");
			Level = null;
			request = null;
		}

		/// <summary>One frame of game time; none passes while the game is paused.</summary>
		public static void Step()
		{
			if (GameManager.Instance.IsPaused) return;
			Frame++;
			Level?.RunFrame();
			LoadRequested();
		}

		public static void Wait(float seconds)
		{
			int frames = (int)Math.Round(seconds * FramesPerSecond);
			for (int i = 0; i < frames; i++) Step();
		}

		/// <summary>The player uses the first object of that name that can be used.</summary>
		public static void Use(string name)
		{
			// What a spawner handed out is taken before the spawner is walked into.
			foreach (var c in Running.All.Where(go => go != null && go.name == name).SelectMany(go => go.components).OrderBy(c => c is Spawner).ToArray()) {
				switch (c) {
					case Butcher.Game.Objects.Switch s: s.Use(); break;
					case Butcher.Game.Objects.Trigger t: t.Enter(); break;
					case Teleport tp: tp.Use(); break;
					// A bare circuit element the player walks into fires as a trigger does.
					case CircuitElement e when e.GetType() == typeof(CircuitElement): e.Drive(1, true); break;
					case PickUp p: p.Take(); break;
					case Spawner sp: sp.Spawn(); break;
					default: continue;
				}
				break;
			}
			LoadRequested();
		}

		static LevelAPI Running => Level ?? throw new InvalidOperationException("no level is running");

		/// <summary>The object of that name raises the event.</summary>
		public static void Raise(string name, string eventName)
		{
			foreach (var go in Running.All.ToArray())
				if (go != null && go.name == name && go.GetComponent<EventObject>() is EventObject e) e.Raise(eventName);
			LoadRequested();
		}

		/// <summary>Every living actor whose name matches from its start dies; such lamps break.</summary>
		public static int Kill(string pattern)
		{
			var regex = new Regex("^(?:" + pattern + ")");
			foreach (var lamp in Components<Lamp>().Where(l => l.life > 0 && regex.IsMatch(l.name))) lamp.Break();
			var victims = Components<PlatformerActor>().Where(a => !a.IsDead && regex.IsMatch(a.name)).ToList();
			foreach (var a in victims) a.Kill();
			LoadRequested();
			return victims.Count;
		}

		// A string pattern is a regular expression that must match the whole name.
		internal static Regex Pattern(string pattern) => new Regex("^(?:" + pattern + ")$");

		internal static Component AddComponent(GameObject go, Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(go);
			return c;
		}

		internal static IEnumerable<T> Components<T>() where T : Component
		{
			if (Level == null) yield break;
			foreach (var go in Level.All.ToArray())
				if (go != null)
					foreach (var c in go.components.ToArray())
						if (c is T t) yield return t;
		}

		internal static T Component<T>() where T : Component => Components<T>().FirstOrDefault();

		internal static T FindOrMake<T>(LevelAPI level, string name) where T : Component
		{
			foreach (var go in level.All)
				if (go != null && go.name == name && go.GetComponent<T>() is T found) return found;
			var made = new GameObject(name);
			level.Register(made, false);
			return (T)AddComponent(made, typeof(T));
		}

		internal static T[] Matching<T>(LevelAPI level, Regex pattern) where T : Component
		{
			var found = new List<T>();
			foreach (var go in level.All)
				if (go != null && pattern.IsMatch(go.name) && go.GetComponent<T>() is T c) found.Add(c);
			return found.ToArray();
		}
	}
}
