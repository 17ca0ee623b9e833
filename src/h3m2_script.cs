/*
 * Runs one switch-started arena. The constructor looks up the switch, the two doors and four
 * spawner groups by name, then hooks the switch's change_state event so that it hands the arena
 * coroutine to level.RunWave. The coroutine runs four counted enemy waves in order. Each wave
 * starts with StartWaveCounter and ends with WaitForWaveKills. exit_door1 opens at the start and
 * exit_door2 only after the last wave.
 */
using System.Collections;
using Butcher.Game;
using Butcher.Core;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Level.Movable;
using Butcher.Game.Objects;
using Butcher.UI;
using Butcher.Game.UI;
using Butcher.UI.Screens;
using Butcher.Game.Level.Walls;
using UnityShared.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class h3m2_script
{
	LevelAPI level;
	ScriptCallbacks callbacks;

	Switch arena_switch;
	Spawner[] arena_guards;
	Spawner[] arena_rewards;
	Spawner[] mechwarrior1;
	Spawner[] mechwarrior2;
	Door exit_door1;
	Door exit_door2;

	public static void Run(LevelAPI level, ScriptCallbacks callbacks)
	{
		// The new instance is not stored anywhere; the event handler registered in its constructor
		// calls its arena method and so keeps referring to it.
		new h3m2_script (level, callbacks);
	}

	public h3m2_script(LevelAPI level, ScriptCallbacks callbacks)
	{
		this.level = level;
		this.callbacks = callbacks;

		level.Music.Play("levels/hideouts/jungle-action");

		if(ScriptEnvironment.IsSpeedrunning)
		{
			level.player.GiveWeapon (WeaponName.Uzi);
			level.player.GiveWeapon (WeaponName.Pistol);
			level.player.GiveWeapon (WeaponName.Bazooka);
			level.player.GiveWeapon (WeaponName.Peacemaker);
		}

		arena_switch = level.objects.Find<Switch> ("arena_switch");
		exit_door1 = level.objects.Find<Door> ("exit_door1");
		exit_door2 = level.objects.Find<Door> ("exit_door2");

		arena_guards = level.spawners.FindAll ("arena_guard");
		arena_rewards = level.spawners.FindAll ("arena_reward");
		mechwarrior1 = level.spawners.FindAll ("mechwarrior1");
		mechwarrior2 = level.spawners.FindAll ("mechwarrior2");

		// Each change_state event passes a fresh arena() coroutine to RunWave.
		Events.OnEvent (arena_switch, "change_state", (owner, data) => {
			level.RunWave("arena", arena ());
		});
	}

	IEnumerator arena()
	{
		level.StartArena ();

		exit_door1.Open ();

		// Shuffle reorders the shared arena_guards array in place, so each of the two passes in
		// this wave spawns the same guards in a new order.
		Utils.Shuffle (arena_guards);
		level.StartWaveCounter ();
		yield return level.SpawnAllTimed(arena_guards, 1f);
		yield return level.WaitSec (1.5f);
		Utils.Shuffle (arena_guards);
		yield return level.SpawnAllTimed(arena_guards, 1f);
		yield return level.WaitForWaveKills (0.8f);

		level.StartWaveCounter ();
		yield return level.SpawnAllTimed(mechwarrior1, 1.5f);
		yield return level.WaitForWaveKills (1f);

		Utils.Shuffle (arena_rewards);
		level.StartWaveCounter ();
		// No WaitForWaveKills follows the rewards, so the rewards and the next two guard passes
		// count toward one wave.
		yield return level.SpawnAllTimed(arena_rewards, 0.25f);

		Utils.Shuffle (arena_guards);
		yield return level.SpawnAllTimed(arena_guards, 1f);
		Utils.Shuffle (arena_guards);
		yield return level.SpawnAllTimed(arena_guards, 1f);

		yield return level.WaitForWaveKills (0.8f);

		level.StartWaveCounter ();
		yield return level.SpawnAllTimed(mechwarrior1, 2f);
		yield return level.SpawnAllTimed(mechwarrior2, 2f);
		yield return level.SpawnAllTimed(mechwarrior1, 2f);
		yield return level.WaitForWaveKills (1f);

		exit_door2.Open ();

		level.EndArena ();
	}
}
