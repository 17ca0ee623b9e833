/*
 * Runs a test arena. Music starts with the action parameter at 0 and a trigger raises it to 1.
 * Flipping wave1_switch starts a coroutine through level.RunWave. The coroutine spawns shuffled
 * spawner groups, waits for those actors to die, spawns rewards, and finally opens final_door.
 * Spawner groups are looked up once in the constructor and reused by the coroutine. The teleport's
 * teleport_end event moves on to gate1.
 */
using System.Collections;
using UnityEngine;
using Butcher;
using Butcher.Core;
using UnityShared.Common;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Level;
using Butcher.Game.Actors;
using Butcher.Game.Objects;

public class big_enemies_test_arena_script {
	LevelAPI level;
	ScriptCallbacks callbacks;
	Spawner[] mechs1, mechs2;
	Spawner[] guards_wave1, guards_wave2;
	Switch wave1_switch;
	Spawner[] rewards_wave1; 
	Spawner[] rewards_wave2;

	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new big_enemies_test_arena_script(level, callbacks);
	}
	
	public big_enemies_test_arena_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;

		level.Music.Play("levels/arenas/test_arena");
		level.Music.SetParam("action", 0);

		mechs1 = level.spawners.FindAll("mech1");
		mechs2 = level.spawners.FindAll("mech2");
		guards_wave1 = level.spawners.FindAll("guards1");
		// The anchored alternation matches exactly guards1 or guards2, so the second guard wave
		// reuses the guards1 spawners and adds the guards2 spawners.
		guards_wave2 = level.spawners.FindAll(Utils.Regex(@"^(?:guards1|guards2)$", "i"));
		rewards_wave1 = level.spawners.FindAll(Utils.Regex(@"reward$", "i"));
		// This matches names ending in reward or reward2, so rewards_wave2 holds every
		// rewards_wave1 spawner as well.
		rewards_wave2 = level.spawners.FindAll(Utils.Regex(@"reward(?:2){0,1}$", "i"));

		Events.OnEvent(level.objects.Find<Trigger>("suspense_trigger"), "change_state", delegate(EventObject owner, object data) {
			level.Music.SetParam("action", 1);
		});
	
		wave1_switch = level.objects.Find<Switch>("wave1_switch");
		Events.OnEvent(wave1_switch, "change_state", delegate(EventObject owner, object data) {
			level.RunWave("wave1", mech_wave1());
		});
		
		Events.OnEvent(level.objects.Find<Teleport>("teleport"), "teleport_end", delegate(EventObject owner, object data) {
			level.NextLevel("gate1");
		});
	}
	
	IEnumerator mech_wave1() {
		level.Music.SetParam("action", 2);
		yield return new WaitForSeconds(0.5f);
		level.Music.SetParam("action", 3);
		// Shuffle's result is not assigned, so the array itself is reordered and the spawn order
		// differs between runs.
		Utils.Shuffle(guards_wave1);
		yield return level.SpawnAllTimed(guards_wave1, 1f);
		// The search by name runs only after SpawnAllTimed has completed, so the wait covers the
		// guards that were just spawned.
		yield return PlatformerActor.WaitForDeath(level.objects.FindAll("guards1"));
		yield return level.SpawnAllTimed(rewards_wave1, 0.1f);
		Utils.Shuffle(guards_wave2);
		yield return level.SpawnAllTimed(guards_wave2, 1f);
		yield return PlatformerActor.WaitForDeath(level.objects.FindAll(Utils.Regex(@"^(?:guards1|guards2)$", "i")));
		level.Music.SetParam("action", 2);
		yield return level.SpawnAllTimed(rewards_wave2, 0.1f);
		yield return new WaitForSeconds(0.5f);
		level.Music.SetParam("action", 4);
		Utils.Shuffle(mechs1);
		Utils.Shuffle(guards_wave1);
		yield return level.SpawnAllTimed(mechs1, 4f);
		yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mech1"));
		yield return level.SpawnAllTimed(rewards_wave1, 0.1f);
		yield return level.SpawnAllTimed(guards_wave2, 1f);
		yield return level.SpawnAllTimed(mechs1, 4f);
		yield return PlatformerActor.WaitForDeath(level.objects.FindAll(Utils.Regex(@"^(?:guards1|guards2|mech1)$", "i")));
		level.objects.Find<Door>("final_door").Open();
		level.Music.SetParam("action", 1);
	}
}
