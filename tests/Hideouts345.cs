/*
 * Plays the jungle, volcano, city and boss level scripts through the shared host. Each test
 * registers named objects with Add, loads a level, then uses switches and triggers, waits game
 * seconds or single frames and kills actors by name. It asserts on doors, lamps, lava, lights,
 * camera, music, save data and achievements. FightUntil stands in for a player clearing arenas of
 * unknown size. AssertEndsHideout gathers the checks every hideout finale shares.
 */
using System.Linq;
using Butcher.CameraUtils;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using UnityEngine;
using Xunit;
using Steam = SteamworksWrapper.Steam;

namespace Tests
{
	/// <summary>The jungle, volcano, city and boss scripts, run through their own Run as the host calls them.</summary>
	[Collection("host")]
	public class TestHideouts345 : HostTest
	{
		/// <summary>
		/// Reads Host.Game.Level on each call, so after a level change the lookup searches the new
		/// level.
		/// </summary>
		static T Find<T>(string name) where T : Component => Host.Game.Level.objects.Find<T>(name);

		static bool IsOpen(string door) => Find<Door>(door).IsOpen;

		/// <summary>
		/// Gives the lava's top edge as centre y plus half the height; for example, y = 30 with
		/// Height 20 gives 40.
		/// </summary>
		static float Top(Lava lava) => lava.transform.position.y + lava.Height / 2;

		/// <summary>
		/// Single throws unless exactly one object matches the name, so the tests also assert there
		/// is no duplicate.
		/// </summary>
		static PlatformerActor Actor(string name) => Host.Game.Level.objects.FindAll(name).Single().GetComponent<PlatformerActor>();

		// The player kills whatever the level spawned, twice a second, until done holds.
		static bool FightUntil(System.Func<bool> done, float seconds = 120)
		{
			// Checks done before each wait, so a condition already true returns at once. By
			// default the loop runs at most 240 rounds of 0.5 s, each passing the pattern
			// "(?!player)" to Kill.
			for (float t = 0; t < seconds && !done(); t += 0.5f) {
				Host.Game.Wait(0.5f);
				Host.Game.Kill("(?!player)");
			}
			// Done is read once more after the loop, so a condition met on the last round still
			// counts; false means time ran out.
			return done();
		}

		/// <summary>
		/// The hideout must be completed, its achievement given and gate1 both saved as the current
		/// level and loaded.
		/// </summary>
		static void AssertEndsHideout(string hideout, string achievement)
		{
			Assert.Contains(achievement, Steam.UserStats.Achievements);
			Assert.Contains(hideout, SaveGame.saveData.completedHideouts);
			Assert.Equal("gate1", SaveGame.saveData.currentLevel);
			Assert.Equal("gate1", Host.Game.Level.Name);
		}

		[Fact]
		public void JungleCorpseTrapLowersTheHookAndTheFlamethrowerReleasesTheMechs()
		{
			Add<Spawner>("start_corpse");
			Add<Spawner>("mechwarrior1", 50);
			Host.Game.Load("h3m1");
			var hook = Find<Hook>("corpse_hook");
			var corpseSwitch = Find<Switch>("corpse_switch");
			Host.Game.Use("corpse_switch");
			// Two seconds after the switch, the hook is 96 long and the corpse hangs at y = -96.
			// After 26 more seconds the hook is back to 8 and the switch is reset to state 0 and
			// usable again.
			Host.Game.Wait(2);
			Assert.Equal(96, hook.Length);
			Assert.Equal(-96, Actor("start_corpse").transform.position.y);
			Host.Game.Wait(26);
			Assert.Equal(8, hook.Length);
			Assert.Equal(0, corpseSwitch.State);
			Assert.True(corpseSwitch.IsActive);

			Host.Game.Use("flamethrower");
			// The flamethrower opens door1a within 3.1 s, but door1c waits for the mech's death
			// and then opens within a single frame.
			Host.Game.Wait(3.1f);
			Assert.True(IsOpen("door1a"));
			Assert.False(IsOpen("door1c"));
			Host.Game.Kill("mechwarrior1");
			Host.Game.Step();
			Assert.True(IsOpen("door1c"));
		}

		[Fact]
		public void JungleArenaOpensTheSecondExitAfterItsWaves()
		{
			// All five spawners stand at x = 10, two of them named arena_guard.
			foreach (var name in new[] { "arena_guard", "arena_guard", "mechwarrior1", "mechwarrior2", "arena_reward" })
				Add<Spawner>(name, 10);
			var level = Host.Game.Load("h3m2");
			Host.Game.Use("arena_switch");
			Assert.True(level.InArena);
			Assert.True(IsOpen("exit_door1"));
			Host.Game.Wait(3);
			Assert.False(IsOpen("exit_door2"));
			Assert.True(FightUntil(() => IsOpen("exit_door2")));
			Assert.False(level.InArena);
		}

		[Fact]
		public void JungleFloodRisesToItsStopAndTheFinalSwitchReleasesTheMechs()
		{
			Add<Door>("floodgate");
			Add<Door>("floodgate");
			Add<Lava>("floodwater");
			Add<Spawner>("floodwater_stop", 0, 50);
			Add<Spawner>("mechwarrior", 10);
			var level = Host.Game.Load("h3m3");
			var gates = level.objects.FindAll<Door>("floodgate");
			// Both gates open at once and the alarm lamp turns on. Within 2 s the water's top
			// reaches the stop's y = 50 and both gates are shut again.
			Host.Game.Use("floodswitch");
			Assert.All(gates, g => Assert.True(g.IsOpen));
			Assert.Equal(1, Find<Lamp>("flood_alarm").State);
			Host.Game.Wait(2);
			Assert.Equal(50, Top(Find<Lava>("floodwater")));
			Assert.All(gates, g => Assert.False(g.IsOpen));

			// The mech trigger does nothing until the final door switch re-arms it.
			Host.Game.Use("mechwarrior_trigger");
			Host.Game.Wait(1);
			Assert.Empty(level.objects.FindAll("mechwarrior"));
			Host.Game.Use("final_door_switch");
			Assert.True(IsOpen("final_door"));
			// The elevator's opening speed stays at 0.25 while the mech lives and reads 1 one
			// frame after its death.
			Assert.Equal(0.25f, Find<Door>("elevator1").OpeningSpeed);
			Host.Game.Kill("mechwarrior");
			Host.Game.Step();
			Assert.Equal(1f, Find<Door>("elevator1").OpeningSpeed);
		}

		[Fact]
		public void JungleFinaleRidesTheElevatorThroughTheArenaAndTheTeleportEndsTheHideout()
		{
			// The elevator sits at the first stop (y = 10) when the arena starts and at the third
			// (y = 30) once the arena ends, with the trapdoor open.
			Add<Spawner>("elevator_stop1", 0, 10);
			Add<Spawner>("elevator_stop2", 0, 20);
			Add<Spawner>("elevator_stop3", 0, 30);
			Add<Spawner>("arena_guard1", 30);
			Add<Spawner>("mechwarrior1", 40);
			Add<Door>("exit_trapdoor");
			Add<Light2D>("final_light");
			Add<Light2D>("off_final_light");
			var level = Host.Game.Load("h3m4");
			var elevator = Find<Door>("exit_elevator");
			Host.Game.Use("arena_switch");
			Assert.True(level.InArena);
			Assert.Equal(new Vector3(0, 10), elevator.transform.position);
			Assert.True(FightUntil(() => !level.InArena));
			Assert.Equal(new Vector3(0, 30), elevator.transform.position);
			Assert.True(IsOpen("exit_trapdoor"));

			// The final light is looked up among the level's lights, which the teleport switches
			// on while turning off_final_light off.
			var finalLight = level.lights.FindAll("final_light").Single();
			Assert.False(finalLight.IsOn);
			Host.Game.Use("teleport");
			Assert.True(finalLight.IsOn);
			Assert.False(level.lights.FindAll("off_final_light").Single().IsOn);
			Assert.NotEmpty(level.objects.FindAll("jungle_fire"));
			Host.Game.Wait(7);
			AssertEndsHideout("jungle", "jungle_clear");
		}

		[Fact]
		public void VolcanoResearchArenaStartsWithTheGrenadeLauncherAndOpensDoor3()
		{
			Add<Spawner>("mechwarrior1", 10);
			Add<Spawner>("mechwarrior2", 20);
			Add<Spawner>("arena_guard", 30);
			var level = Host.Game.Load("h4m1");
			Host.Game.Use("door1_switch");
			Assert.True(IsOpen("door1a") && IsOpen("door1b") && IsOpen("secret_door"));
			Assert.Equal(1, Find<Lamp>("alarm").State);
			Host.Game.Use("door2_switch");
			// After the grenade launcher is used, door2 is shut and the arena runs until door3
			// opens.
			Host.Game.Use("grenade_launcher");
			Assert.False(IsOpen("door2"));
			Assert.True(level.InArena);
			Assert.True(FightUntil(() => IsOpen("door3")));
			Assert.False(level.InArena);
		}

		[Theory]
		[InlineData("h4m1_a")]
		[InlineData("h4m1_b")]
		[InlineData("h4m1_alt_a")]
		[InlineData("h4m1_alt_b")]
		public void VolcanoResearchVariantsCountSecretsFightAndExitToH4m2(string variant)
		{
			Add<Spawner>("mechwarrior1", 10);
			Add<Spawner>("mechwarrior2", 20);
			var level = Host.Game.Load(variant);
			foreach (var secret in new[] { "secret_trigger", "secret_trigger2", "secret_trigger3" })
				Host.Game.Use(secret);
			Assert.Equal((3, 3), (level.SecretsFound, level.TotalSecrets));
			Host.Game.Use("door2_switch");
			Host.Game.Use("arena_trigger");
			Assert.False(IsOpen("door2"));
			Host.Game.Wait(1);
			Assert.False(IsOpen("door3"));
			Assert.True(FightUntil(() => IsOpen("door3")));
			Host.Game.Use("exit_switch");
			Assert.Equal("h4m2", Host.Game.Level.Name);
		}

		[Fact]
		public void VolcanoPuzzleOpensDoor2InItsOrderAndTheBacktrackingArenaDoor3()
		{
			Add<Spawner>("mechwarrior1", 10);
			Add<Spawner>("mechwarrior2", 20);
			var level = Host.Game.Load("h4m2");
			// Out of order (aa before cc) the puzzle resets.
			Host.Game.Use("switch_aa");
			Host.Game.Wait(1);
			Assert.Equal(0, Find<Switch>("switch_aa").State);
			Host.Game.Use("switch_cc");
			Host.Game.Use("switch_aa");
			Host.Game.Use("switch_bb");
			Assert.True(IsOpen("door2") && IsOpen("door2b"));

			// Using the door switch, then the backtracking trigger, then the switch again is the
			// order that starts the arena.
			Host.Game.Use("door1_switch");
			Host.Game.Use("backtracking_trigger");
			// The second flip of the door switch, after backtracking, starts the arena.
			Host.Game.Use("door1_switch");
			Assert.True(level.InArena);
			Assert.False(Find<Switch>("elevator1_switch2").IsActive);
			Host.Game.Wait(3);
			// Mech1's death makes elevator1_switch2 usable; only mech2's death opens door3 and
			// ends the arena.
			Host.Game.Kill("mechwarrior1");
			Host.Game.Step();
			Assert.True(Find<Switch>("elevator1_switch2").IsActive);
			Assert.False(IsOpen("door3"));
			Host.Game.Kill("mechwarrior2");
			Host.Game.Step();
			Assert.True(IsOpen("door3"));
			Assert.False(level.InArena);
		}

		[Fact]
		public void VolcanoBulldozerElevatorWaitsForTheBulldozerAgainAfterAReset()
		{
			// Stop i stands at y = 100 * i, for i = 0 to 2.
			for (int i = 0; i <= 2; i++) Add<Spawner>("elevator_stop" + i, 0, 100 * i);
			Host.Game.Load("h4m2");
			var elevator = Find<Door>("bulldozer_elevator");
			Host.Game.Use("garbage_trigger1");
			Host.Game.Use("bulldozer_trigger");
			Host.Game.Wait(11);
			// After 11 s of the bulldozer sequence, the reset trigger puts the elevator straight
			// back at (0, 0).
			Host.Game.Use("reset_trigger");
			Assert.Equal(new Vector3(0, 0), elevator.transform.position);
			Host.Game.Wait(0.5f);
			Host.Game.Use("bulldozer_trigger");
			Host.Game.Wait(1.1f);
			foreach (var s in new[] { "switch_b", "switch_c", "switch_a" }) Host.Game.Use(s);
			// After the three switches, the elevator stays at stop 0 for 3.5 s and reaches stop 1
			// within 7 s more, so the bulldozer is waited for again.
			Assert.Equal(0, elevator.Stop);
			Host.Game.Wait(3.5f);
			Assert.Equal(0, elevator.Stop);
			Host.Game.Wait(7);
			Assert.Equal(1, elevator.Stop);
		}

		[Fact]
		public void VolcanoLavaArenaFloodsThePoolsAndOpensTheLastExit()
		{
			// All seven spawners stand at x = 10.
			foreach (var name in new[] { "bait_guard", "w1_guard", "w2_guard", "w3_guard", "w4_guard", "w5_guard", "mechwarrior1" })
				Add<Spawner>(name, 10);
			Add<FlameTrap>("flamer");
			var level = Host.Game.Load("h4m3");
			Assert.False(Actor("mechwarrior1").IsDead);
			Host.Game.Use("lava_start_switch");
			Assert.True(IsOpen("exit_door1"));
			Assert.True(level.InArena);
			// Locked once the sequence runs: a second flip opens no further exit.
			Host.Game.Use("lava_start_switch");
			Assert.False(IsOpen("exit_door2"));
			// The flamer is lit within 0.5 s of its trigger and goes out at once on the off
			// trigger.
			Host.Game.Use("flamer_trigger");
			Host.Game.Wait(0.5f);
			Assert.True(Find<FlameTrap>("flamer").IsBurning);
			Host.Game.Use("flamer_off_trigger1");
			Assert.False(Find<FlameTrap>("flamer").IsBurning);
			Host.Game.Wait(8);
			// Eight seconds in, lava1 is taller than 50. The fight is then given up to 200 s
			// instead of the default 120.
			Assert.True(Find<Lava>("lava1").Height > 50);
			Assert.True(FightUntil(() => IsOpen("exit_door4"), 200));
			Assert.False(level.InArena);
		}

		[Fact]
		public void VolcanoFinaleLavaClosesTheEscapeAndTheTeleportEndsTheHideout()
		{
			Add<Lava>("lava");
			Add<Spawner>("lava_check1", 0, 20);
			Add<Spawner>("lava_stop1", 0, 40);
			var trapdoor = Add<Door>("elevator_trapdoor3");
			var level = Host.Game.Load("h4m4");
			// Within 5 s the lava's top reaches lava_stop1's y = 40. By then the escape door is
			// shut, the alarm is off and the camera shakes at 2.
			Host.Game.Use("lava_start_switch");
			Assert.True(IsOpen("escape_door1"));
			Assert.Equal(1, Find<Lamp>("flood_alarm").State);
			Host.Game.Wait(5);
			Assert.Equal(40, Top(Find<Lava>("lava")));
			Assert.False(IsOpen("escape_door1"));
			Assert.Equal(0, Find<Lamp>("flood_alarm").State);
			Assert.Equal(2, SideScroller.Instance.ShakeAmount);

			Host.Game.Use("teleport");
			// The teleport is expected to remove the trapdoor the test added, and to spawn the
			// eruption.
			Assert.True(trapdoor == null);
			Assert.NotEmpty(level.objects.FindAll("volcano_eruption"));
			Host.Game.Wait(7);
			AssertEndsHideout("volcano", "volcano_clear");
		}

		[Fact]
		public void VolcanoElevatorVariantWakesTheMechsRaisesTheLavaAndEndsOnTheTeleport()
		{
			Add<Spawner>("mechwarrior1", 10);
			Add<Lava>("lava");
			Add<Spawner>("lava_stop3", 0, 30);
			Host.Game.Load("h4m4_b");
			Host.Game.Use("elevator_switch1");
			// The first elevator switch sets the music's action parameter to 2; within 3.5 s the
			// mech is awake and its door open.
			Assert.Equal(2, MusicSystem.Instance.Params["action"]);
			Host.Game.Wait(3.5f);
			Assert.True(Actor("mechwarrior1").IsAwake);
			Assert.True(IsOpen("mech_door1"));
			Host.Game.Use("elevator_switch4");
			Assert.True(IsOpen("elevator"));
			Host.Game.Wait(2);
			// Lava_stop3 stands at y = 30. Two seconds after the elevator opens, the top is still
			// below 30; two seconds later it is between 30 and 30.5, so the rise stops at the
			// marker.
			Assert.InRange(Top(Find<Lava>("lava")), 20, 29.9f);
			Host.Game.Wait(2);
			Assert.InRange(Top(Find<Lava>("lava")), 30, 30.5f);
			Host.Game.Use("teleport");
			Assert.Contains("volcano", SaveGame.saveData.completedHideouts);
			Assert.Equal("gate1", Host.Game.Level.Name);
		}

		[Fact]
		public void CitySawsRunTheirLoopWhileTheArenaRuns()
		{
			// The four saw points are the corners of a 100 by 100 square, in order around it.
			Add<Spawner>("0_bs_saw_point", 0, 0);
			Add<Spawner>("1_bs_saw_point", 100, 0);
			Add<Spawner>("2_bs_saw_point", 100, 100);
			Add<Spawner>("3_bs_saw_point", 0, 100);
			Add<Spawner>("arena_guard_w1", 10);
			Add<Spawner>("arena_guard_w2", 20);
			Add<Spawner>("exit_guard_w1", 30);
			Add<Spawner>("exit_guard_w1", 40);
			AddReward("first_exit_reward", 50);
			Add<Door>("exit_door");
			var level = Host.Game.Load("h5m1");
			var saw1 = Find<Saw>("bs_saw_1");
			var saw2 = Find<Saw>("bs_saw_2");
			Host.Game.Wait(1);
			Assert.Equal(new Vector3(0, 0), saw1.transform.position);
			Host.Game.Use("arena_switch");
			Host.Game.Wait(0.5f);
			// Half a second into the arena, saw1 has moved 29 units along the bottom edge from (0,
			// 0), and saw2 29 units along the top edge from (100, 100) to (71, 100); each value is
			// compared to three decimals.
			Assert.Equal(29, saw1.transform.position.x, 3);
			Assert.Equal(71, saw2.transform.position.x, 3);
			Assert.Equal(100, saw2.transform.position.y, 3);
			Assert.True(FightUntil(() => IsOpen("arena_door")));
			Assert.False(level.InArena);
			Host.Game.Use("railgun");
			Assert.True(IsOpen("railgun_door"));
			Host.Game.Use("exit_switch");
			Host.Game.Wait(2);
			// The exit switch releases the two exit guards; the exit door opens within 4 s of
			// their deaths.
			Assert.Equal(2, Host.Game.Kill("exit_guard"));
			Host.Game.Wait(4);
			Assert.True(IsOpen("exit_door"));
		}

		[Fact]
		public void CityGarageOpensOnceThePoliceCarIsWreckedAndTheSawsSwing()
		{
			Add<Door>("door");
			Host.Game.Load("h5m2");
			Host.Game.Use("central_switch");
			Assert.True(Host.Game.Level.objects.FindAll<Door>("door").Single().IsOpen);
			Host.Game.Use("car_trigger");
			Assert.True(IsOpen("garage_door1"));
			Host.Game.Wait(1);
			Assert.False(IsOpen("garage_door2"));
			// The second garage door stays shut until the police car dies, then opens one frame
			// later.
			Assert.Equal(1, Host.Game.Kill("police_car1"));
			Host.Game.Step();
			Assert.True(IsOpen("garage_door2"));

			Host.Game.Use("saw_trigger");
			Host.Game.Wait(1.5f);
			Assert.Equal(60, Find<Saw>("sawspider2").transform.position.y, 3);
			// The sawspider's x is expected at -132 · sin 45°, about -93.34, as on a 132-long arm
			// swung 45° to the left.
			Assert.Equal(-132 * Mathf.Sin(45 * Mathf.Deg2Rad), Find<Saw>("sawspider").transform.position.x, 3);
		}

		[Fact]
		public void ClubLightsFollowTheBeatAndTheArenaOpensTheFinalDoor()
		{
			for (int i = 1; i <= 4; i++) Add<Light2D>("light_wave" + i);
			foreach (var name in new[] { "guards1", "guards2", "mech1", "police_car" })
				Add<Spawner>(name, 10);
			Add<Door>("trapdoor");
			var level = Host.Game.Load("h5m3");
			Light2D wave(int i) => level.lights.FindAll("light_wave" + i).Single();
			// One frame in, wave 1 is lit. At 0.5 s wave 2 has taken over, at 1.6 s neither is
			// lit, and at 2.1 s wave 2 is lit again with waves 1 and 3 dark.
			Host.Game.Step();
			Assert.True(wave(1).IsOn);
			Assert.False(wave(2).IsOn);
			Host.Game.Wait(0.5f);
			Assert.False(wave(1).IsOn);
			Assert.True(wave(2).IsOn);
			Host.Game.Wait(1.1f);
			Assert.False(wave(1).IsOn || wave(2).IsOn);
			// The next bar lights the next pair.
			Host.Game.Wait(0.5f);
			Assert.True(wave(2).IsOn);
			Assert.False(wave(1).IsOn || wave(3).IsOn);

			Host.Game.Use("wave1_switch");
			Assert.True(FightUntil(() => IsOpen("final_door")));
			Assert.True(level.objects.FindAll<Door>("trapdoor").Single().IsOpen);
			Assert.False(level.InArena);
		}

		[Fact]
		public void CityFinaleWorkerFlipsTheTrapdoorsAndTheFallEndsTheHideout()
		{
			Add<Spawner>("naughty_worker");
			Add<Switch>("trapdoor_switch", 100);
			Add<Door>("trapdoor");
			Add<Spawner>("final_camera", 500, 300);
			var level = Host.Game.Load("h5m4");
			Host.Game.Step();
			Host.Game.Use("naughty_worker_trigger");
			// Within 1.5 s of the trigger, the worker has walked to the trapdoor switch at x = 100
			// and the trapdoor is open.
			Host.Game.Wait(1.5f);
			Assert.Equal(100, Find<Butcher.Game.AI.WorkerController>("naughty_worker").transform.position.x);
			Assert.True(level.objects.FindAll<Door>("trapdoor").Single().IsOpen);

			var camera = SideScroller.Instance;
			var parallax = LevelManager.Instance.parallax1;
			Host.Game.Use("teleport");
			// Sixteen seconds after the teleport, the parallax is offset to (0, -600), the camera
			// sits on final_camera at (500, 300) and shakes at 20.
			Host.Game.Wait(16);
			Assert.Equal(new Vector2(0, -600), parallax.Offset);
			Assert.Equal(new Vector3(500, 300), camera.transform.position);
			Assert.Equal(20, camera.ShakeAmount);
			AssertEndsHideout("city", "city_clear");
		}

		[Fact]
		public void BossFightThenMeltdownCompletesTheGameOnTheStoryDifficulty()
		{
			Add<Trigger>("boss_trigger");
			AddReward("gnd_health", 10);
			Add<Spawner>("w2_boss_helper", 20);
			Add<Spawner>("w2_boss_helper", 30);
			Add<Light2D>("w1_light");
			Add<Light2D>("w2_light");
			// The hardest story difficulty is what the win_game_hardest achievement below is
			// checked against.
			SaveGame.saveData.storyDifficulty = Difficulty.THE_HARDEST;
			Host.Game.Load("boss1");
			// The player dies right after Load, and the level taken afterwards reports itself
			// restarted; the rest of the test runs on that level.
			Host.Game.Kill("player");
			var level = Host.Game.Level;
			Assert.True(level.IsRestarted);
			var w2Light = level.lights.FindAll("w2_light").Single();
			Host.Game.Use("boss_trigger");
			Assert.Equal(1, Find<Boss1AI>("boss").State);
			Assert.Equal(4, MusicSystem.Instance.Params["action"]);
			// The ground health pickup disappears when used and is back 5.3 s later.
			Host.Game.Use("gnd_health");
			Assert.Empty(level.objects.FindAll("gnd_health"));
			Host.Game.Wait(5.3f);
			Assert.Single(level.objects.FindAll("gnd_health"));

			Host.Game.Raise("boss", "phase2");
			Assert.True(w2Light.IsOn);
			Host.Game.Wait(4.5f);
			var helpers = level.objects.FindAll("w2_boss_helper").Select(h => h.GetComponent<PlatformerActor>()).ToList();
			Assert.True(helpers.Count >= 2);
			// The boss's death also kills every helper spawned in phase 2, opens the final door,
			// turns the phase 2 light off and switches the music to the credits track.
			Host.Game.Kill("boss");
			Assert.All(helpers, h => Assert.True(h.IsDead));
			Assert.True(IsOpen("final_door"));
			Assert.False(w2Light.IsOn);
			Assert.Equal("menu/credits", MusicSystem.Instance.Track);

			Host.Game.Use("core-trigger");
			Assert.False(IsOpen("final_door"));
			// All four core switches are used, and after 10 s the meltdown lava is taller than 20.
			for (int i = 1; i <= 4; i++) Host.Game.Use("core-switch" + i);
			Host.Game.Wait(10);
			Assert.True(Find<Lava>("meltdown-lava").Height > 20);
			Host.Game.Kill("player");
			// 2.1 s after the player's death, the game is saved as completed with both
			// achievements and boss1 stats. The state becomes Ending, and no other level is
			// loaded.
			Host.Game.Wait(2.1f);
			Assert.True(SaveGame.saveData.isGameCompleted);
			Assert.Contains("win_game_hardest", Steam.UserStats.Achievements);
			Assert.Contains("speedrunner_0_45", Steam.UserStats.Achievements);
			Assert.True(SaveGame.saveData.GetLevelStats(GamePackage.baseGame, "boss1").completed);
			Assert.Equal(GameState.Ending, GameManager.Instance.State);
			Assert.Equal("boss1", Host.Game.Level.Name);
		}
	}
}
