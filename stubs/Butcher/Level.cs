// Stand-in for the game program's level host (Butcher.Game.Level and its
// ScriptEnvironment): the level a script runs in, its object lookups, spawners, waves,
// secrets and the wave counter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game.Objects;
using UnityEngine;

namespace Butcher.Game.Level.ScriptEnvironment
{
	public class ScriptEnvironment
	{
		public static bool IsSpeedrunning { get; internal set; }
	}

	public class ScriptCallbacks
	{
		// Called by the host once a frame.
		public Action update;
	}

	/// <summary>A named routine of the level; RunWave gives it.</summary>
	public sealed class Wave : Coroutine
	{
		internal Wave(IEnumerator routine, string name) : base(routine, "wave " + name) { }

		public void Stop() => End();
	}

	public class LevelAPI
	{
		internal readonly List<GameObject> All = new List<GameObject>();
		readonly HashSet<string> namesMade = new HashSet<string>();
		internal readonly List<Coroutine> routines = new List<Coroutine>();
		readonly Dictionary<string, Wave> waves = new Dictionary<string, Wave>();
		readonly List<PlatformerActor> waveCounter = new List<PlatformerActor>();
		internal readonly ScriptCallbacks callbacks = new ScriptCallbacks();
		internal bool started;
		internal bool listensToKill = true;
		int startFrame;
		long timeSaved;

		public string Name { get; private set; }
		internal IGamePackage Package { get; private set; }
		public PlatformerActor player { get; }
		public LevelObjects objects { get; }
		public LevelSpawners spawners { get; }
		public LevelLights lights { get; }
		public MusicSystem Music => MusicSystem.Instance;
		public bool IsRestarted { get; private set; }
		public bool forceNonGateLevelEnding;
		public int TotalSecrets { get; set; }
		public int SecretsFound { get; private set; }
		public bool InArena { get; private set; }

		internal LevelAPI()
		{
			objects = new LevelObjects(this);
			spawners = new LevelSpawners(this);
			lights = new LevelLights(this);
			player = Make("player").gameObject.AddComponent<PlatformerActor>();
			player.gameObject.layer = 8;
			player.gameObject.AddComponent<PlayerController>();
			player.Arm(WeaponName.Pistol);
			var camera = new GameObject("camera");
			Register(camera, false);
			camera.AddComponent<Butcher.CameraUtils.SideScroller>();
			var manager = new GameObject("level_manager");
			Register(manager, false);
			manager.AddComponent<LevelManager>();
		}

		internal void Start(string name, IGamePackage package, bool restarted)
		{
			Name = name;
			Package = package;
			IsRestarted = restarted;
			started = true;
			startFrame = Host.Game.Frame;
		}

		/// <summary>Frames since the level started.</summary>
		public int LevelFrames => Host.Game.Frame - startFrame;

		internal long ElapsedMilliseconds => (long)(LevelFrames * 1000L / Host.Game.FramesPerSecond);

		internal Spawn Make(string name)
		{
			var go = new GameObject(name);
			Register(go);
			return go.AddComponent<Spawn>();
		}

		// An object of the level (not a spawner or a light) counts as made under its name.
		internal void Register(GameObject go, bool isObject = true)
		{
			All.Add(go);
			if (isObject) namesMade.Add(go.name);
		}

		// The first time a script asks for a name that no object has, the level makes it.
		internal bool MayMake(string name) => namesMade.Add(name);

		internal Coroutine StartCoroutine(IEnumerator routine, string label) => Begin(new Coroutine(routine, label));

		Coroutine Begin(Coroutine c)
		{
			c.Step(Host.Game.Frame);
			if (!c.Done) routines.Add(c);
			return c;
		}

		// One frame: the update callback, then every routine whose wait is over.
		internal void RunFrame()
		{
			try {
				callbacks.update?.Invoke();
			} catch (Exception e) {
				UnityEngine.Debug.Log("error in update of " + Name + ": " + e.GetType().Name + ": " + e.Message);
			}
			foreach (var c in routines.ToArray())
				if (c.Ready(Host.Game.Frame)) c.Step(Host.Game.Frame);
			routines.RemoveAll(c => c.Done);
			foreach (var actor in Host.Game.Components<PlatformerActor>())
				actor.RunController();
		}

		public Wave RunWave(string name, IEnumerator routine)
		{
			// A wave started under a name that still runs replaces it.
			if (waves.TryGetValue(name, out var old)) old.Stop();
			var wave = new Wave(routine, name);
			waves[name] = wave;
			Begin(wave);
			return wave;
		}

		public void StopAllCoroutines()
		{
			foreach (var c in routines) c.End();
			routines.Clear();
		}

		public IEnumerator WaitSec(float seconds)
		{
			yield return new WaitForSeconds(seconds);
		}

		public void SpawnAllNow(Spawner[] list)
		{
			foreach (var s in list) s.Spawn();
		}

		/// <summary>Spawns them in order, interval seconds apart; starts at once.</summary>
		public Coroutine SpawnAllTimed(Spawner[] list, float interval) => StartCoroutine(SpawnTimed(list, interval), "SpawnAllTimed");

		IEnumerator SpawnTimed(Spawner[] list, float interval)
		{
			for (int i = 0; i < list.Length; i++) {
				list[i].Spawn();
				if (i < list.Length - 1) yield return new WaitForSeconds(interval);
			}
		}

		public void StartWaveCounter() => waveCounter.Clear();

		internal void Count(PlatformerActor actor) => waveCounter.Add(actor);

		/// <summary>Waits until that fraction of what spawned since StartWaveCounter is dead.</summary>
		public IEnumerator WaitForWaveKills(float fraction)
		{
			while (waveCounter.FindAll(a => a.IsDead).Count < fraction * waveCounter.Count - 1e-4)
				yield return null;
		}

		public void StartArena()
		{
			InArena = true;
			UnityEngine.Debug.Log("arena started");
		}

		public void EndArena()
		{
			InArena = false;
			UnityEngine.Debug.Log("arena ended");
		}

		public void ResolveSecret()
		{
			SecretsFound++;
			UnityEngine.Debug.Log("secret resolved (" + SecretsFound + " of " + TotalSecrets + ")");
		}

		public void PreparePlayerAtSpawner(Spawner spawner, bool teleported)
		{
			player.transform.position = spawner.transform.position;
			UnityEngine.Debug.Log("player placed at " + spawner.name + (teleported ? " (teleported)" : ""));
		}

		public void StopListeningToKill() => listensToKill = false;

		// The default reaction to the player's death: the level starts again.
		internal void PlayerDied()
		{
			if (!listensToKill) return;
			UnityEngine.Debug.Log("level " + Name + " restarts");
			Host.Game.Request(Name, Package, true);
		}

		public void NextLevel(string levelName)
		{
			UnityEngine.Debug.Log("next level: " + levelName);
			SaveGame.saveData.currentLevel = levelName;
			Host.Game.Request(levelName, Package, false);
		}

		public void UpdateGameTime()
		{
			long now = ElapsedMilliseconds;
			SaveGame.saveData.gameTime += now - timeSaved;
			SaveGame.saveData.totalGameTime += now - timeSaved;
			timeSaved = now;
		}

		internal long UnsavedMilliseconds => ElapsedMilliseconds - timeSaved;

		public void SaveLevelStatsManually()
		{
			var stats = SaveGame.saveData.GetLevelStats(Package, Name);
			stats.secretsFound = Math.Max(stats.secretsFound, SecretsFound);
			stats.totalSecrets = TotalSecrets;
			stats.time = ElapsedMilliseconds;
			UnityEngine.Debug.Log("level stats saved: " + Name);
		}

		public void ReportLevelCompleted()
		{
			SaveGame.saveData.GetLevelStats(Package, Name).completed = true;
			UnityEngine.Debug.Log("level completed: " + Name);
		}
	}

	/// <summary>The level's objects, by name.</summary>
	public sealed class LevelObjects
	{
		readonly LevelAPI level;

		internal LevelObjects(LevelAPI level) { this.level = level; }

		// Spawners and lights are looked up through their own lists.
		IEnumerable<GameObject> Candidates()
		{
			foreach (var go in level.All)
				if (go != null && go.GetComponent<Spawner>() == null) yield return go;
		}

		internal Component Find(string name, Type type)
		{
			GameObject named = null;
			foreach (var go in Candidates()) {
				if (go.name != name) continue;
				var c = go.GetComponent(type);
				if (c != null) return c;
				named ??= go;
			}
			if (named == null) {
				// A spawner's name stands for what it spawns: no spawned object is made under it.
				bool spawned = type == typeof(Spawn) && Host.Game.Matching<Spawner>(level, new Regex("^" + Regex.Escape(name) + "$")).Length > 0;
				if (spawned || !level.MayMake(name)) return null;
				named = new GameObject(name);
				level.Register(named);
			}
			return Host.Game.AddComponent(named, type);
		}

		public T Find<T>(string name) where T : Component => (T)Find(name, typeof(T));

		public Spawn Find(string name) => (Spawn)Find(name, typeof(Spawn));

		T[] Matching<T>(Regex pattern) where T : Component
		{
			var found = new List<T>();
			foreach (var go in Candidates()) {
				if (!pattern.IsMatch(go.name)) continue;
				var c = go.GetComponent<T>();
				// What a spawner made carries what the script looks it up as.
				if (c == null && go.GetComponent<Spawn>() != null && !typeof(Spawn).IsAssignableFrom(typeof(T)))
					c = (T)Host.Game.AddComponent(go, typeof(T));
				if (c != null) found.Add(c);
			}
			return found.ToArray();
		}

		public T[] FindAll<T>(string pattern) where T : Component => Matching<T>(Host.Game.Pattern(pattern));
		public T[] FindAll<T>(Regex pattern) where T : Component => Matching<T>(pattern);
		public Spawn[] FindAll(string pattern) => Matching<Spawn>(Host.Game.Pattern(pattern));
		public Spawn[] FindAll(Regex pattern) => Matching<Spawn>(pattern);
	}

	/// <summary>The level's spawners, by name.</summary>
	public sealed class LevelSpawners
	{
		readonly LevelAPI level;

		internal LevelSpawners(LevelAPI level) { this.level = level; }

		public Spawner Find(string name) => Host.Game.FindOrMake<Spawner>(level, name);

		public Spawner[] FindAll(string pattern) => FindAll(Host.Game.Pattern(pattern));

		public Spawner[] FindAll(Regex pattern) => Host.Game.Matching<Spawner>(level, pattern);
	}

	/// <summary>The level's lights, by name.</summary>
	public sealed class LevelLights
	{
		readonly LevelAPI level;

		internal LevelLights(LevelAPI level) { this.level = level; }

		public Light2D Find(string name) => Host.Game.FindOrMake<Light2D>(level, name);

		public Light2D[] FindAll(string pattern) => Host.Game.Matching<Light2D>(level, Host.Game.Pattern(pattern));
	}
}

namespace Butcher.Game.Level
{
	using Butcher.Game.Level.ScriptEnvironment;

	/// <summary>Spawns an actor named like itself at its position, or the pickup that the layout says.</summary>
	public class Spawner : MonoBehaviour
	{
		public event Action onSpawnCalled;
		// A spawner of rewards: what it spawns is no enemy and is not counted.
		internal bool spawnsPickUp;

		public Spawn SpawnNow()
		{
			onSpawnCalled?.Invoke();
			var level = Host.Game.Level;
			var go = new GameObject(name);
			go.transform.position = transform.position;
			level.Register(go);
			var spawn = go.AddComponent<Spawn>();
			if (spawnsPickUp) {
				go.AddComponent<Butcher.Game.PickUps.PickUp>();
			} else {
				go.layer = 9;
				level.Count(go.AddComponent<PlatformerActor>());
				go.AddComponent<Collider>();
				go.AddComponent<Rigidbody>();
			}
			UnityEngine.Debug.Log("spawned " + name + " at " + transform.position);
			return spawn;
		}

		public T SpawnNow<T>() where T : Component
		{
			var spawn = SpawnNow();
			return spawn.GetComponent<T>() ?? (T)Host.Game.AddComponent(spawn.gameObject, typeof(T));
		}

		public void Spawn() => SpawnNow();
	}

	/// <summary>What a spawner made, or an object of the level found by name.</summary>
	public class Spawn : EventObject
	{
	}

	public class LevelManager : MonoBehaviour
	{
		public static LevelManager Instance => Host.Game.Component<LevelManager>();

		public Parallax parallax1 { get; private set; }
		public Parallax parallax2 { get; private set; }
		public Transform ObjectsContainer => transform;

		internal override void OnAttach()
		{
			parallax1 = new GameObject("parallax1").AddComponent<Parallax>();
			parallax2 = new GameObject("parallax2").AddComponent<Parallax>();
		}
	}

	/// <summary>A background layer.</summary>
	public class Parallax : MonoBehaviour
	{
		public float Rotation { get; set; }
		public Vector2 Offset { get; set; }
		public float MovementMultiplier { get; set; } = 1;
	}
}

namespace Butcher.Game.Level.Terrain { internal static class NamespaceMarker { } }
namespace Butcher.Game.Level.TileMaps { internal static class NamespaceMarker { } }
namespace Butcher.Game.Level.Movable { internal static class NamespaceMarker { } }
namespace Butcher.Game.Level.Walls { internal static class NamespaceMarker { } }
namespace Butcher.Game.Level.Hazards { internal static class NamespaceMarker { } }
namespace Butcher.Game.Level.Triggers { internal static class NamespaceMarker { } }
