/*
 * Scripts a boss arena level. The constructor looks up level objects, spawns workers, alarms and
 * hidden props, sets the first-phase lighting, then wires event handlers that drive the fight. The
 * trigger starts reward respawning, the boss's phase2 event starts endless helpers and swaps light
 * sets, and its kill event clears helpers and opens the final door. Each of four core switches
 * later drains a core into the main lava and decrements core_count, which core_meltdown polls to
 * escalate shaking, alarms and rising lava, until the player's death runs last_death.
 */
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

using Butcher;
using Butcher.CameraUtils;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;

public class boss1_script
{
	/// <summary>
	/// Entry point; the constructor does all setup, and the handlers it registers capture the
	/// instance and keep using its fields.
	/// </summary>
	public static void Run(LevelAPI level, ScriptCallbacks callbacks)
	{
		new boss1_script(level, callbacks);
	}

	private LevelAPI level;
	private ScriptCallbacks callbacks;
	private Boss1AI boss;
	/// <summary>
	/// Number of core switches not yet thrown; each switch handler lowers it by one, and
	/// core_meltdown moves through its stages as it falls from 4 to 0.
	/// </summary>
	private int core_count = 4;
	private LevelText core_text, meltdown_text;
	private Lamp core_alarm1, core_alarm2;
	private Light2D[] meltdown_lights;

	public boss1_script(LevelAPI level, ScriptCallbacks callbacks)
	{
		this.level = level;
		this.callbacks = callbacks;

		if (ScriptEnvironment.IsSpeedrunning)
		{
			level.player.GiveWeapon(WeaponName.ColdGun);
			level.player.GiveWeapon(WeaponName.ChainGun);
            level.player.GiveWeapon(WeaponName.FlameThrower);
            level.player.GiveWeapon(WeaponName.UIanjium);
            level.player.GiveWeapon(WeaponName.MissileLauncher);
            level.player.GiveWeapon(WeaponName.CeaselessSZ);
		}

		var boss_trigger = level.objects.Find<CircuitElement>("boss_trigger");
		var missile_traps = level.objects.FindAll<MissileTrap>("trap");
		// Reward spawners are those whose names start with "gnd", ignoring case.
		var rewards = level.spawners.FindAll(new Regex(@"^gnd", RegexOptions.IgnoreCase));
		var w2_boss_helpers = level.spawners.FindAll(new Regex(@"w2_boss_helper"));
		var chase_boss_helpers = level.spawners.FindAll(new Regex(@"chase_boss_helper"));
		var step1_boss_helpers = level.spawners.FindAll(new Regex(@"chase_boss_helper"));
		var step2_boss_helpers = level.spawners.FindAll(new Regex(@"vulnerable_boss_helper"));
		var step3_boss_helpers = level.spawners.FindAll(new Regex(@"vulnerable_boss_helper"));
		var w1_lights = level.lights.FindAll("w1_light");
		var w2_lights = level.lights.FindAll("w2_light");
		// Any spawner whose name contains "alarm" or "lamp"; each is spawned below and its
		// CircuitElement kept so phase2 can switch all of them on.
		var alarm_spawners = level.spawners.FindAll(new Regex(@"(alarm|lamp)"));
		var w2_alarms = new CircuitElement[alarm_spawners.Length];

		level.SpawnAllNow(level.spawners.FindAll(new Regex(@"worker", RegexOptions.IgnoreCase)));
		for (var i = 0; i < alarm_spawners.Length; i++)
		{
			w2_alarms[i] = alarm_spawners[i].SpawnNow<CircuitElement>();
			w2_alarms[i].UpdateSignal(0);
		}

		for (var i = 0; i < w1_lights.Length; i++) { w1_lights[i].IsOn = true; }
		// Second-phase lights start off at half intensity; phase2 turns them on and ResetLights
		// turns them off again without touching intensity.
		for (var i = 0; i < w2_lights.Length; i++) { w2_lights[i].IsOn = false; w2_lights[i].Intensity = 0.5f; }

		boss = level.objects.Find<Boss1AI>("boss");
		level.Music.Play("levels/arenas/test_arena");

		// The music action parameter is set to 1 only on a first entry, not after a restart.
		if (!level.IsRestarted)
			level.Music.SetParam("action", 1f);
		
		boss_trigger.ConnectTo(boss);
		
		var final_door = level.objects.Find<Door>("final_door");
		// When the trigger changes state, lighting is restored to phase one, gamepad aim is locked
		// onto the boss collider, the music is raised and reward_wave begins.
		Events.OnEvent(boss_trigger, "change_state", (sender, data) =>
		{
			ResetLights(w1_lights, w2_lights, w2_alarms);
			
			level.player.GetComponent<PlayerController>().ForceGamepadAim(boss.GetComponent<Collider>());
			level.Music.SetParam("action", 2f);
			level.Music.SetParam("action", 4f);
			
			level.RunWave("rewards", reward_wave(rewards));
		});
		Events.OnEvent(boss, "phase2", (owner, data) =>
		{
			level.RunWave("final_wave", spawn_helpers_wave_infinitely(w2_boss_helpers));
			for (var i = 0; i < w2_alarms.Length; i++) { w2_alarms[i].UpdateSignal(1); }
			for (var i = 0; i < w1_lights.Length; i++) { w1_lights[i].IsOn = false; }
			for (var i = 0; i < w2_lights.Length; i++) { w2_lights[i].IsOn = true; }
		});
		Events.OnEvent(boss, "kill", (owner, data) =>
		{
			level.Music.SetParam("action", 1f);
			
			// Stopping all level coroutines ends the endless reward and helper waves first;
			// DontRequireReceiver lets helpers without a KillMessage handler be skipped without
			// error.
			level.StopAllCoroutines();
			foreach (var helper in level.objects.FindAll(new Regex(@"boss_helper$", RegexOptions.IgnoreCase)))
			{
				helper.SendMessage("KillMessage", Vector2.up, SendMessageOptions.DontRequireReceiver);
			}

			final_door.Open();
			level.Music.Play("menu/credits");
			ResetLights(w1_lights, w2_lights, w2_alarms);
		});

		level.objects.Find<Switch>("init_elevator_switch").ConnectTo(level.objects.Find<Door>("init_elevator"));

		// Meltdown lava, core text and meltdown text are spawned now but kept inactive until the
		// meltdown sequence turns them on.
		level.spawners.Find("meltdown-lava").SpawnNow().gameObject.SetActive(false);
		meltdown_lights = level.lights.FindAll("meltdown-light");
		for (int i = 0; i < meltdown_lights.Length; i++)
		{
			// Each meltdown light loses its static flag and starts at intensity 0;
			// meltdown_lights_wave later ramps it to 1.
			meltdown_lights[i].gameObject.isStatic = false;
			meltdown_lights[i].Intensity = 0;
		}

		var core_switch1 = level.objects.Find<Switch>("core-switch1");
		var core_switch2 = level.objects.Find<Switch>("core-switch2");
		var core_switch3 = level.objects.Find<Switch>("core-switch3");
		var core_switch4 = level.objects.Find<Switch>("core-switch4");
		var main_lava = level.objects.Find<Lava>("main-core");
		var meltdown_lava = level.objects.Find<Lava>("meltdown-lava");
		var core_lava1 = level.objects.Find<Lava>("core1");
		var core_lava2 = level.objects.Find<Lava>("core2");
		var core_lava3 = level.objects.Find<Lava>("core3");
		var core_lava4 = level.objects.Find<Lava>("core4");
		level.spawners.Find("core-text").SpawnNow().gameObject.SetActive(false);
		level.spawners.Find("meltdown-text").SpawnNow().gameObject.SetActive(false);
		core_alarm1 = level.objects.Find<Lamp>("core-alarm1");
		core_alarm2 = level.objects.Find<Lamp>("core-alarm2");
		core_text = level.objects.Find<LevelText>("core-text");
		meltdown_text = level.objects.Find<LevelText>("meltdown-text");
		core_alarm1.UpdateSignal(0);
		core_alarm2.UpdateSignal(0);

		core_count = 4;
		// The main core lava stays hidden until the first core_wave activates it.
		main_lava.gameObject.SetActive(false);
		// Entering the core trigger, once, starts the meltdown watcher, closes the final door and
		// subscribes OnPlayerKill, so any later player death runs last_death.
		Events.OnceEvent(level.objects.Find<Trigger>("core-trigger"), "change_state", (sender, data) =>
		{
			level.RunWave("core-meltdown", core_meltdown(main_lava, meltdown_lava));
			level.StopListeningToKill();
			final_door.Close();
			Events.OnEvent(level.player, "kill", OnPlayerKill);
		});

		// OnceEvent makes each switch count once, so core_count reaches 0 only after all four
		// switches fire.
		Events.OnceEvent(core_switch1, "change_state", (sender, data) =>
		{
			level.RunWave("core1", core_wave(core_lava1, main_lava));
			core_count--;
		});
		Events.OnceEvent(core_switch2, "change_state", (sender, data) =>
		{
			level.RunWave("core2", core_wave(core_lava2, main_lava));
			core_count--;
		});
		Events.OnceEvent(core_switch3, "change_state", (sender, data) =>
		{
			level.RunWave("core3", core_wave(core_lava3, main_lava));
			core_count--;
		});
		Events.OnceEvent(core_switch4, "change_state", (sender, data) =>
		{
			level.RunWave("core4", core_wave(core_lava4, main_lava));
			core_count--;
		});
	}
	
	private void OnPlayerKill(EventObject sender, object data)
	{
		level.RunWave("last_death", last_death());
	}

	private static void ResetLights(Light2D[] w1_lights, Light2D[] w2_lights, CircuitElement[] alarms)
	{
		for (int i = 0; i < alarms.Length; i++) { alarms[i].UpdateSignal(0); }
		for (int i = 0; i < w1_lights.Length; i++) { w1_lights[i].IsOn = true; }
		for (int i = 0; i < w2_lights.Length; i++) { w2_lights[i].IsOn = false; }
	}
	
	/// <summary>
	/// Shuffles the spawner array in place once, then loops forever: each pass spawns every reward
	/// whose named object is missing, 0.2 s apart, and waits 5 s before the next pass.
	/// </summary>
	private IEnumerator reward_wave(Spawner[] rewards)
	{
		UnityShared.Common.Utils.Shuffle(rewards);
		while (true)
		{
			for (int i = 0; i < rewards.Length; i++)
			{
				// A reward counts as present while some object carries its spawner's name.
				if (level.objects.Find(rewards[i].name) == null)
				{
					rewards[i].Spawn();
					yield return new WaitForSeconds(0.2f);
				}
			}
			
			yield return new WaitForSeconds(5);
		}
	}
	
	private IEnumerator spawn_helpers_wave(Spawner[] helper_spawners)
	{
		yield return level.SpawnAllTimed(helper_spawners, 0.5f);
	}

	/// <summary>
	/// Spawns all helpers with 4 s spacing and repeats; it runs until the boss kill handler stops
	/// all level coroutines.
	/// </summary>
	private IEnumerator spawn_helpers_wave_infinitely(Spawner[] helper_spawners)
	{
		while (true)
		{
			yield return level.SpawnAllTimed(helper_spawners, 4);
		}
	}

	private IEnumerator core_meltdown(Lava main_lava, Lava meltdown_lava)
	{
		var frame = new WaitForEndOfFrame();
		// 10/10000 is 0.001 s, so together with the end-of-frame wait each loop step lasts at
		// least one frame.
		var wait = new WaitForSeconds(10.0f / 10_000);
		// Stage one: idle while 3 or 4 cores remain.
		while (core_count > 2) { yield return frame; }

		level.spawners.Find("core-ambient").SpawnNow();

		// Stage two: with exactly 2 cores left, the ambient object appears and the screen shakes
		// lightly every frame.
		while (core_count == 2)
		{
			SideScroller.Instance.Shake(1);
			yield return frame;
		}
		
		// Stage three: once 1 core remains, the texts start flashing, both core alarms switch on
		// and shaking grows.
		level.RunWave("core_meltdown_text", core_meltdown_text());
		core_alarm1.UpdateSignal(1);
		core_alarm2.UpdateSignal(1);
		while (core_count == 1)
		{
			SideScroller.Instance.Shake(2);
			yield return frame;
			yield return wait;
		}
		
		// After the last core (core_count 0), 240 steps of heavy shake, each at least a frame
		// long, run before the lava appears.
		var count = 240;
		while (count-- > 0)
		{
			SideScroller.Instance.Shake(6);
			yield return frame;
			yield return wait;
		}
		
		meltdown_lava.gameObject.SetActive(true);

		// Each step adds 0.1 to Height and sets y to original_pos plus half the current Height; if
		// Height starts at 0, after 10 steps it is 1 and y is original_pos + 0.5.
		float speed = 0.1f;
		var original_pos = meltdown_lava.transform.position.y;
		level.RunWave("meltdown_lights", meltdown_lights_wave());

		// The lava keeps rising until the player dies.
		while (!level.player.IsDead)
		{
			SideScroller.Instance.Shake(6);
			meltdown_lava.Height += speed;
			meltdown_lava.transform.position = new Vector3(meltdown_lava.transform.position.x, original_pos + meltdown_lava.Height * 0.5f, 0);
			yield return frame;
			yield return wait;
		}
	}

	private IEnumerator meltdown_lights_wave()
	{
		var frame = new WaitForEndOfFrame();
		var wait = new WaitForSeconds(10.0f / 10_000);

		float intensity = 0;
		for (var i = 0; i < meltdown_lights.Length; i++) { meltdown_lights[i].Intensity = 0; }
		// Steps of 0.003 write 0, 0.003 up to 0.999, which is 334 passes; the loop exits at 1.002,
		// so the final assignment sets exactly 1.
		while (intensity < 1)
		{
			for (var i = 0; i < meltdown_lights.Length; i++) { meltdown_lights[i].Intensity = intensity; }
			intensity += 0.003f;
			yield return wait;
			yield return frame;
		}

		for (var i = 0; i < meltdown_lights.Length; i++) { meltdown_lights[i].Intensity = 1; }
	}

	/// <summary>
	/// Toggles both texts every 0.5 s forever, starting visible.
	/// </summary>
	private IEnumerator core_meltdown_text()
	{
		var wait = new WaitForSeconds(0.5f);
		var state = true;
		while (true)
		{
			core_text.gameObject.SetActive(state);
			meltdown_text.gameObject.SetActive(state);
			state = !state;
			yield return wait;
		}
	}
	
	/// <summary>
	/// Drains one core lava linearly over 240 steps, moving half of each drop into main_lava's
	/// height and raising main_lava by a quarter of it while lowering the core by half.
	/// </summary>
	private IEnumerator core_wave(Lava lava, Lava main_lava)
	{
		var frame = new WaitForEndOfFrame();
		var wait = new WaitForSeconds(10f / 10_000);
		
		int frames = 0;
		var start_height = lava.Height;
		main_lava.gameObject.SetActive(true);
		while (frames < 240)
		{
			// With start_height 12, step 1 gives lava_change 11.95, move 0.05, main height +0.025,
			// main y +0.0125 and core y -0.025.
			var lava_change = start_height * (1 - frames / 240f);
			var move = lava.Height - lava_change;
			main_lava.Height += move / 2f;
			main_lava.transform.position += new Vector3(0, move / 4f);
			lava.Height = lava_change;
			lava.transform.position -= new Vector3(0, move / 2f);
			frames++;
			yield return wait;
			yield return frame;
		}

		// The last step leaves Height at start_height/240, not 0, so the core is hidden here.
		lava.gameObject.SetActive(false);
	}

	/// <summary>
	/// After 2 s: in Story mode marks the game completed, unlocks achievements, saves stats and
	/// runs the outro; in speedrun mode loads "gate1"; otherwise returns to the main menu.
	/// </summary>
	private IEnumerator last_death()
	{
		yield return new WaitForSeconds(2f);

		if (SaveGame.GetContextMode() == SaveContextMode.Story)
		{
			SaveGame.saveData.isGameCompleted = true;
			// Only these four difficulties unlock a win achievement; any other difficulty unlocks
			// none.
			switch (SaveGame.saveData.storyDifficulty)
			{
				case Difficulty.HARD: SteamworksWrapper.Steam.UserStats.UnlockAchievement("win_game"); break;
				case Difficulty.HARDER: SteamworksWrapper.Steam.UserStats.UnlockAchievement("win_game_harder"); break;
				case Difficulty.THE_HARDEST: SteamworksWrapper.Steam.UserStats.UnlockAchievement("win_game_hardest"); break;
				case Difficulty.IMPOSSIBLE: SteamworksWrapper.Steam.UserStats.UnlockAchievement("win_game_impossible"); break;
			}

			if (SaveGame.saveData.storyDifficulty >= 0)
			{
				// Limits are milliseconds, 90*60*1000 being 5,400,000 for 90 minutes; the checks
				// are independent, so a 40-minute run unlocks all three.
				if (GameManager.Instance.ElapsedGameTime() <= 90 * 60 * 1000)
					SteamworksWrapper.Steam.UserStats.UnlockAchievement("speedrunner_1_30");
				
				if (GameManager.Instance.ElapsedGameTime() <= 60 * 60 * 1000)
					SteamworksWrapper.Steam.UserStats.UnlockAchievement("speedrunner_1");
				
				if (GameManager.Instance.ElapsedGameTime() <= 45 * 60 * 1000)
					SteamworksWrapper.Steam.UserStats.UnlockAchievement("speedrunner_0_45");
			}
			

			level.UpdateGameTime();
			level.SaveLevelStatsManually();
			level.ReportLevelCompleted();

			GameManager.Instance.RunOutro();
		}
		else if (ScriptEnvironment.IsSpeedrunning)
		{
			level.NextLevel("gate1");
		}
		else
		{
			GameManager.Instance.State = GameState.MainMenu;
		}
	}
}
