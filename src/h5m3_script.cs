/*
 * Runs a club level: the constructor collects spawners and doors by name, starts a music-synced
 * light show and arms a switch that starts the arena fight. Four light groups sit in light_waves
 * with their saved intensities at matching indexes in original_light_intensities, and the beat
 * coroutines switch and fade those groups while polling MusicSystem.Bar and Beat. mech_wave1
 * spawns guards, mechs and police cars in groups, then opens the trapdoors and the final door.
 */
using UnityEngine;
using Butcher.CSharpAPI;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game;
using System.Collections;
using GameObjects = Butcher.Game.Objects;
using GameComponents = Butcher.Game.Components;
using UnityShared.Common;
using Butcher.Core;

public class h5m3_script {
	private LevelAPI level;
	private ScriptCallbacks callbacks;

	// appliances
	private GameObjects.Light2D[][] light_waves;
	private float[][] original_light_intensities;
	
	private Butcher.Game.Level.Spawner[] mechs1 ;
	
	// guards
	private Butcher.Game.Level.Spawner[] guards_wave1;
	private Butcher.Game.Level.Spawner[] guards_wave2;
	
	// switches
	private GameObjects.Switch wave1_switch;
	
	// rewards
	private Butcher.Game.Level.Spawner[] rewards_wave1;
	private Butcher.Game.Level.Spawner[] rewards_wave2;

	private Butcher.Game.Level.Spawner[] police_cars;
	private GameObjects.Door[] trapdoor;
	
	// secret trigger
	private GameObjects.Trigger secret_trigger;
	
	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new h5m3_script(level, callbacks);
	}

	public h5m3_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;

		level.Music.Play("levels/hideouts/club");

		if (ScriptEnvironment.IsSpeedrunning) {
			level.player.GiveWeapon(WeaponName.ACIDGUN);
			level.player.GiveWeapon(WeaponName.FIREGUN);
			level.player.GiveWeapon(WeaponName.Shotgun);
			level.player.GiveWeapon(WeaponName.AK47);
			level.player.GiveWeapon(WeaponName.RPG);
			level.player.GiveWeapon(WeaponName.PLASMAGUN);
		}
		
		mechs1 = level.spawners.FindAll("mech1") ;
		
		guards_wave1 = level.spawners.FindAll("guards1");
		// The pattern accepts guards1 as well as guards2, case-insensitively, so this set also
		// holds spawners named guards1.
		guards_wave2 = level.spawners.FindAll(Utils.Regex("^(?:guards1|guards2)$", "i"));
		police_cars = level.spawners.FindAll("police_car");
		trapdoor = level.objects.FindAll<GameObjects.Door>("trapdoor");
		
		rewards_wave1 = level.spawners.FindAll(Utils.Regex("reward$", "i"));
		// (?:2){0,1} makes the 2 optional, so this set holds names ending in reward2 and every
		// name rewards_wave1 matches.
		rewards_wave2 = level.spawners.FindAll(Utils.Regex("reward(?:2){0,1}$", "i"));
		
		wave1_switch = level.objects.Find<GameObjects.Switch>("wave1_switch");
		Events.OnEvent(wave1_switch, "change_state", (EventObject owner, object data) => {
			level.RunWave("wave1", mech_wave1());
		});
		
		level.RunWave("club lights", disco_lights());
	}
	
	
	private static void prepare(GameObjects.Light2D[] lights) {
		for (int i = 0; i < lights.Length; ++i) {
			lights[i].gameObject.isStatic = false;
		}
	}
	
	
	private static void set_light_state(GameObjects.Light2D[] lights, bool state) {
		for (int i = 0; i < lights.Length; ++i) {
			lights[i].IsOn = state;
		}
	}
	
	
	private static void save_light_intensity(GameObjects.Light2D[] lights, float[] intensities) {
		for (int i = 0; i < lights.Length; ++i) {
			intensities[i] = lights[i].Intensity;
		}
	}
	
	
	/// <summary>
	/// Scales from the saved values, not the current ones, so repeated calls don't compound: factor
	/// 0.5 on a light saved at 2 gives 1. intensities must be at least as long as lights.
	/// </summary>
	private static void set_light_intensity(GameObjects.Light2D[] lights, float[] intensities, float intensity) {
		for (int i = 0; i < lights.Length; ++i) {
			lights[i].Intensity = intensity * intensities[i];
		}
	}
	
	
	private static void restore_light_intensity(GameObjects.Light2D[] lights, float[] intensities) {
		for (int i = 0; i < lights.Length; ++i) {
			lights[i].Intensity = intensities[i];
		}
	}
	
	
	private void save_all_lights() {
		for (int i = 0; i < light_waves.Length; ++i) {
			save_light_intensity(light_waves[i], original_light_intensities[i]);
		}
	}
	
	
	/// <summary>
	/// Turns every group off and puts back the saved intensities, undoing any fade an earlier
	/// beat_sequence2 left.
	/// </summary>
	private void disable_reset_all_lights() {
		for (int i = 0; i < light_waves.Length; ++i) {
			set_light_state(light_waves[i], false);
			restore_light_intensity(light_waves[i], original_light_intensities[i]);
		}
	}
	
	
	private IEnumerator disco_lights() {
		var pause = new WaitForSeconds(0.01f);
		// The light lookups below run only after the first frame has ended.
		yield return new WaitForEndOfFrame();
		
		light_waves = new GameObjects.Light2D[][] {
			level.lights.FindAll("light_wave1"),
			level.lights.FindAll("light_wave2"),
			level.lights.FindAll("light_wave3"),
			level.lights.FindAll("light_wave4")
		};
		
		original_light_intensities = new float[][] {
			new float[light_waves[0].Length],
			new float[light_waves[1].Length],
			new float[light_waves[2].Length],
			new float[light_waves[3].Length]
		};
		
		for (int j = 0; j < light_waves.Length; ++j) {
			prepare(light_waves[j]);
			set_light_state(light_waves[j], false);
		}
		
		save_all_lights();
		
		int i = 0;
		int bars = 0;
		// Bars 0–4 start beat_sequence on pairs (0,1),(1,2),(2,3),(3,0),(0,1); bar 5 fades groups
		// 0 and 1, bar 7 groups 2 and 3, bar 6 starts nothing, and bar 8 resets to 0, which the
		// increment below makes 1, so later cycles run four rotating bars. i carries over between
		// cycles.
		while (true) {
			int currentBar = MusicSystem.Bar;
			
			if (bars < 5) {
				int next = (i + 1) % 4;
				level.RunWave("beat", beat_sequence(i, next));
				i = next;
				
			} else if (bars == 5) {
				level.RunWave("beat", beat_sequence2(0, 1));
				
			} else if (bars == 7) {
				level.RunWave("beat", beat_sequence2(2, 3));
				
			} else if (bars == 8) {
				bars = 0;
			}
			
			// Polls every frame until the bar number changes, then pauses 0.01 s before the next
			// bar's step.
			while (currentBar == MusicSystem.Bar) {
				yield return null;
			}
			
			++bars;
			yield return pause;
		}
	}
	
	
	/// <summary>
	/// Shows v1 during beat 1 and v2 during beat 2, strobes until beat 4, then turns both off; each
	/// wait ends once Beat differs, so a late start skips steps.
	/// </summary>
	private IEnumerator beat_sequence(int variant1, int variant2) {
		var v1 = light_waves[variant1];
		var v2 = light_waves[variant2];
		
		set_light_state(v1, true);
		set_light_state(v2, false);
		
		while (MusicSystem.Beat == 1) {
			yield return null;
		}
		
		set_light_state(v1, false);
		set_light_state(v2, true);
		
		while (MusicSystem.Beat == 2) {
			yield return null;
		}

		var epilepsy_delay = new WaitForSeconds(0.1f);
		
		int epilepsy_counter = 0;
		while (MusicSystem.Beat < 4) {
			// Even counts light v1, odd counts v2: 0 → v1, 1 → v2, 2 → v1, switching every 0.1 s.
			set_light_state(v1, epilepsy_counter % 2 == 0);            
			set_light_state(v2, epilepsy_counter % 2 == 1);
			++epilepsy_counter;
			yield return epilepsy_delay;
		}
		
		set_light_state(v1, false);
		set_light_state(v2, false);
	}
	
	
	private IEnumerator beat_sequence2(int variant1, int variant2) {
		var v1 = light_waves[variant1];
		var v2 = light_waves[variant2];
		
		var vi1 = original_light_intensities[variant1];
		var vi2 = original_light_intensities[variant2];
		
		float alpha = 0f;
		
		// Clearing all groups first turns off any group still lit, and restoring intensities makes
		// the fade scale from the saved values.
		disable_reset_all_lights();
		
		set_light_state(v1, true);
		set_light_state(v2, true);
		
		var frame = new WaitForEndOfFrame();
		while (MusicSystem.Beat <=4 ) {
			// alpha grows 0.01 per end of frame and is capped at 1, so full intensity arrives
			// after 100 frames.
			alpha += 0.01f;
			if (alpha > 1f) {
				alpha = 1f;
			}
			
			set_light_intensity(v1, vi1, alpha);
			set_light_intensity(v2, vi2, alpha);
			
			yield return frame;
		}
	}
	
	
	private IEnumerator mech_wave1() {
		
		// Each group opens with StartWaveCounter and waits on WaitForWaveKills(0.8f) before
		// rewards or the next group; the second SpawnAllTimed argument spaces spawns within a
		// group.
		level.StartArena();
		
		level.StartWaveCounter();
		Utils.Shuffle(guards_wave1);
		yield return level.SpawnAllTimed(guards_wave1, 1f);
		yield return level.WaitForWaveKills(0.8f);
		
		yield return level.SpawnAllTimed(rewards_wave1, 0.1f);
		
		
		level.StartWaveCounter();
		Utils.Shuffle(guards_wave2);
		yield return level.SpawnAllTimed(guards_wave2, 1f);
		yield return level.WaitForWaveKills(0.8f);
		
		yield return level.SpawnAllTimed(rewards_wave2, 0.1f);
		
		
		yield return new WaitForSeconds(0.5f);
		level.StartWaveCounter();
		Utils.Shuffle(mechs1);
		Utils.Shuffle(guards_wave1);
		
		yield return level.SpawnAllTimed(mechs1, 4f);
		
		yield return level.WaitForWaveKills(0.8f);
		
		yield return level.SpawnAllTimed(rewards_wave1, 0.1f);
		
		level.StartWaveCounter();
		yield return level.SpawnAllTimed(guards_wave2, 1f);
		yield return level.SpawnAllTimed(mechs1, 4f);
		yield return level.WaitForWaveKills(0.8f);
		
		level.StartWaveCounter();
		yield return level.SpawnAllTimed(police_cars, 0.3f);
		
		// Trapdoors open only after SpawnAllTimed for the police cars has finished.
		for (int i = 0; i < trapdoor.Length; ++i) {
			trapdoor[i].Open();
		}
		
		yield return level.WaitForWaveKills(0.8f);
		
		level.EndArena();
		
		level.objects.Find<Butcher.Game.Objects.Door>("final_door").Open();
	}
}
