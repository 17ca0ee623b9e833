/*
 * Sets up a lava level. One platform spawner lookup is moved and spawned 69 times to lay out a row
 * of platforms. A switch later runs a coroutine wave that opens those platforms one by one. A
 * trigger runs a second wave that opens every flame trap named flame_trap1 after 3.5 seconds.
 */
using System.Collections;
using UnityEngine;
using Butcher;
using Butcher.Core;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Level;
using Butcher.Game.Actors;
using Butcher.Game.Objects;

public class lava1_script {
	LevelAPI level;
	ScriptCallbacks callbacks;
	Door[] spawned_platform;
	FlameTrap[] flame_traps;
	
	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new lava1_script(level, callbacks);
	}
	
	public lava1_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;

		level.Music.Play("");
		
		var platform_switch = level.objects.Find<Switch>("platform_switch");
		
		var p = new Spawner[69];
		p[0] = level.spawners.Find("platform");
		var origin = p[0].transform.position;
		p[0].Spawn();
		
		for (var i = 1; i <= 68; i++) {
			p[i] = level.spawners.Find("platform");
			var pos = p[i-1].transform.position;
			// Each platform sits 24 units to the right of the previous one, so p[68] ends up at
			// origin.x + 1632.
			pos.x += 24;
			p[i].transform.position = pos;
			p[i].Spawn();
		}
		
		p[0].transform.position = origin;
		
		spawned_platform = level.objects.FindAll<Door>("platform");
		
		Events.OnEvent(platform_switch, "change_state", delegate(EventObject owner, object data) {
			level.RunWave("falling_platforms", falling_platforms_wave());
		});
		
		var flame_trap_trigger = level.objects.Find<Trigger>("flame_trap_trigger");
		
		flame_traps = level.objects.FindAll<FlameTrap>("flame_trap1");
		Events.OnEvent(flame_trap_trigger, "change_state", delegate(EventObject owner, object data) {
			level.RunWave("flame_traps", flame_traps_wave());
		});
	}
	
	IEnumerator falling_platforms_wave() {
		yield return level.WaitSec(0.5f);
		// The indexes run 0 to 68, matching the 69 spawns. With 0.5 s first and 0.4 s after each
		// open, the last platform opens at 0.5 + 68 × 0.4 = 27.7 s.
		for (var i = 0; i <= 68; i++) {
			spawned_platform[i].Open();
			yield return level.WaitSec(0.4f);
		}
	}
	
	IEnumerator flame_traps_wave() {
		yield return level.WaitSec(3.5f);
		for (var i = 0; i <= flame_traps.Length-1; i++) {
			flame_traps[i].Open();
		}
	}
}
