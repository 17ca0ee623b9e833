/*
 * Plays the ironworks and military base level scripts through the shared host. Each test registers
 * named objects with Add before Load, then finds them again through the loaded level. It drives
 * the script by using switches, waiting game seconds, stepping single frames and killing actors by
 * name. It then asserts on doors, lamps, arena state, positions, save data and achievements. The
 * waits between checks fix the game time at which each assertion reads state, so moving one wait
 * can put a check on the other side of a scripted change.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Butcher.CameraUtils;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using SteamworksWrapper;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The ironworks (h1) and old military base (h2) levels, run through their own Run.</summary>
	[Collection("host")]
	public class TestHideouts12 : HostTest
	{
		/// <summary>
		/// Adds count spawners that all share one name, passing 10 * i and 0 as position, so they
		/// stand at x = 0, 10, 20 and so on; a count of 0 adds none.
		/// </summary>
		static void AddSpawners(string name, int count)
		{
			for (int i = 0; i < count; i++) Add<Spawner>(name, 10 * i, 0);
		}

		/// <summary>
		/// Counts what FindAll returns for the name with "$" appended; tests read it before and
		/// after a wait to tell whether a spawn has happened yet.
		/// </summary>
		static int Spawned(LevelAPI level, string name) => level.objects.FindAll(name + "$").Length;

		static Door Door(LevelAPI level, string name) => level.objects.Find<Door>(name);

		// The explosions the host log shows, as positions.
		static Vector2[] Explosions() => UnityEngine.Debug.Lines
			.Select(l => Regex.Match(l, @"^explosion at \((-?[\d.]+), (-?[\d.]+)\)"))
			.Where(m => m.Success)
			.Select(m => new Vector2(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value)))
			.ToArray();

		[Fact]
		public void IronworksOneWaveSwitchOpensTheDoorAndRewardsFollowTheKills()
		{
			AddSpawners("c1_w1_guard", 2);
			Add<Spawner>("c1_w1_reward");
			var level = Host.Game.Load("h1m1");
			// The wave door is checked with no wait after the switch, so it must open within the
			// same call.
			Host.Game.Use("c1_wave_switch");
			Assert.True(Door(level, "c1_wave_door").IsOpen);
			// Four seconds pass with both guards alive and no reward appears, so the reward
			// depends on the kills and not on time.
			Host.Game.Wait(4);
			Assert.Equal(0, Spawned(level, "c1_w1_reward"));
			Assert.Equal(2, Host.Game.Kill("c1_w1_guard"));
			// Just over a second after the two kills, exactly one reward has spawned.
			Host.Game.Wait(1.1f);
			Assert.Equal(1, Spawned(level, "c1_w1_reward"));
		}

		[Fact]
		public void IronworksTwoWorkerRunsTheSmeltersInTurn()
		{
			// The worker starts at x = 0, between smelter2's switch at x = 100 and smelter1's at x
			// = -100, so each assertion on x shows which switch he is working.
			Add<Spawner>("worker1", 0, 0);
			var switch2 = Add<Switch>("smelter2_switch", 100, 0);
			var switch1 = Add<Switch>("smelter1_switch", -100, 0);
			var level = Host.Game.Load("h1m2");
			var worker = level.objects.Find<PlatformerActor>("worker1");
			Host.Game.Wait(2);
			Assert.Equal(100, worker.transform.position.x);
			Assert.Equal(CharacterDirection.Left, worker.Direction);
			Assert.True(Door(level, "pump_door2").IsOpen);
			Assert.False(switch2.IsActive);
			// Seven seconds in, pump door 2 has shut, switch2 is back at state 0 and usable, and
			// switch1 is still 0, so the two smelters never run at once.
			Host.Game.Wait(5);
			Assert.False(Door(level, "pump_door2").IsOpen);
			Assert.Equal((0d, true), (switch2.State, switch2.IsActive));
			Assert.Equal(0d, switch1.State);
			// Twelve seconds in, the worker stands at switch1 facing right, pump door 1 is open
			// and smelter1 is at 1, the mirror of the first phase.
			Host.Game.Wait(5);
			Assert.Equal(-100, worker.transform.position.x);
			Assert.Equal(CharacterDirection.Right, worker.Direction);
			Assert.True(Door(level, "pump_door1").IsOpen);
			Assert.Equal(1d, level.objects.Find<SmelterPump>("smelter1").State);
		}

		[Fact]
		public void IronworksTwoFlameSwitchStaysLockedOnForFourSeconds()
		{
			var level = Host.Game.Load("h1m2");
			var trap = level.objects.Find<FlameTrap>("flame_trap1");
			Host.Game.Use("c2_flames_switch");
			Host.Game.Wait(1);
			// A second use one second after the first, while the trap still burns, leaves the door
			// shut; the flames go out and the door opens only by about 4.1 s after the first use.
			Host.Game.Use("c2_flames_switch");
			Assert.True(trap.IsBurning);
			Assert.False(Door(level, "c2_door2").IsOpen);
			Host.Game.Wait(3.1f);
			Assert.False(trap.IsBurning);
			Assert.True(Door(level, "c2_door2").IsOpen);
			Assert.True(level.objects.Find<Switch>("c2_flames_switch").IsActive);
		}

		[Fact]
		public void IronworksThreeFlameSwitchRunsTheArenaAndOpensTheExitsInTurn()
		{
			// Two traps share one name, so the assertion that all burn checks every trap under
			// that name, not just the first.
			var traps = new[] { Add<FlameTrap>("c2_flame_trap"), Add<FlameTrap>("c2_flame_trap") };
			AddSpawners("c2_w1_guard", 2);
			Add<Spawner>("c2_w2_ninja");
			var level = Host.Game.Load("h1m3");
			Host.Game.Use("c2_flame_trap_switch");
			Assert.True(level.InArena);
			Assert.True(traps.All(t => t.IsBurning));
			Assert.Equal(1d, level.objects.Find<Lamp>("alarm").State);
			Assert.True(Door(level, "c2_wave_door_exit1").IsOpen);
			Host.Game.Wait(4);
			// Wave one's two guards are killed four seconds in; 2.5 s later exit 2 is open and
			// exit 3 still shut, so the exits open one wave at a time.
			Assert.Equal(2, Host.Game.Kill("c2_w1_guard"));
			Host.Game.Wait(2.5f);
			Assert.True(Door(level, "c2_wave_door_exit2").IsOpen);
			Assert.False(Door(level, "c2_wave_door_exit3").IsOpen);
			Host.Game.Wait(3);
			// The shared prefix is expected to end three actors, the rest of the arena, after
			// which exit 3 opens and the traps stop within 3.5 s.
			Assert.Equal(3, Host.Game.Kill("c2_"));
			Host.Game.Wait(3.5f);
			Assert.True(Door(level, "c2_wave_door_exit3").IsOpen);
			Assert.False(level.InArena);
			Assert.DoesNotContain(traps, t => t.IsBurning);
		}

		[Fact]
		public void IronworksFourElevatorMovesThroughItsFourStopsAsItsSwitchesAreUsed()
		{
			// Stop i stands at y = 100 * i, so Stop index k means the elevator is at
			// elevator_stop(k + 1); index 3 gives y = 400, as the last assertion checks.
			for (int i = 1; i <= 4; i++) Add<Spawner>("elevator_stop" + i, 0, 100 * i);
			// The level holds the elevator's stage triggers locked until their stage switch is used.
			foreach (var stage in new[] { "2", "3", "4" }) Add<Switch>("elevator_trigger_stage" + stage).IsActive = false;
			var level = Host.Game.Load("h1m4");
			var elevator = Door(level, "elevator");
			Host.Game.Use("elevator_switch");
			Assert.Equal(0, elevator.Stop);
			// Using a stage trigger before its stage switch leaves the elevator at stop 0.
			Host.Game.Use("elevator_trigger_stage2");
			Assert.Equal(0, elevator.Stop);
			Host.Game.Use("elevator_switch_stage2");
			Assert.Equal(1d, level.objects.Find<Lamp>("elevator1_lamp1").State);
			Host.Game.Use("elevator_trigger_stage2");
			Assert.Equal(1, elevator.Stop);
			Host.Game.Use("elevator_switch_stage3");
			Assert.True(Door(level, "secret_vent_door").IsOpen);
			Host.Game.Use("elevator_trigger_stage3_secret");
			Host.Game.Use("elevator_trigger_stage3");
			Assert.Equal(2, elevator.Stop);
			// Switch 4a alone does not let the stage 4 trigger move the elevator; 4b must also be
			// used.
			Host.Game.Use("elevator_switch_stage4a");
			Host.Game.Use("elevator_trigger_stage4");
			Assert.Equal(2, elevator.Stop);
			Host.Game.Use("elevator_switch_stage4b");
			Host.Game.Use("elevator_trigger_stage4");
			Assert.Equal(3, elevator.Stop);
			Assert.Equal(new Vector3(0, 400), elevator.transform.position);
		}

		[Fact]
		public void IronworksFourTeleportExplodesTheLevelThenCompletesIronworksAndLoadsGate1()
		{
			var light = Add<Light2D>("final_light");
			Add<Spawner>("final_lava");
			var level = Host.Game.Load("h1m4");
			Assert.False(light.IsOn);
			Host.Game.Use("teleport");
			Assert.True(light.IsOn);
			Assert.Equal(1, Spawned(level, "final_lava"));
			Assert.Contains("ironworks_clear", Steam.UserStats.Achievements);
			// At 2.3 s after the teleport, 15 explosions are logged. At 6.7 s no hideout is
			// completed yet; by 6.8 s ironworks is completed and gate1 is both saved and loaded,
			// so the change lands in that last tenth of a second.
			Host.Game.Wait(2.3f);
			Assert.Equal(15, Explosions().Length);
			Host.Game.Wait(4.4f);
			Assert.Empty(SaveGame.saveData.completedHideouts);
			Host.Game.Wait(0.1f);
			Assert.Contains("ironworks", SaveGame.saveData.completedHideouts);
			Assert.Equal("gate1", SaveGame.saveData.currentLevel);
			Assert.Equal("gate1", Host.Game.Level.Name);
		}

		[Fact]
		public void IronworksFourBLowersElevator2AfterTheBulldozersAndTheTeleportLoadsGate1()
		{
			Add<Spawner>("elevator2_stop1", 0, -100);
			Add<Spawner>("elevator2_stop2", 0, -200);
			// Both bulldozers share one name. They are open 1.1 s after the trigger and shut again
			// by 3.1 s. Elevator 2 stays at stop 0 until then and reaches stop 1 by 4.1 s, when
			// the alarm goes off.
			var bulldozers = new[] { Add<Door>("bulldozer4"), Add<Door>("bulldozer4") };
			Add<Spawner>("final_guard");
			var level = Host.Game.Load("h1m4_b");
			var elevator2 = Door(level, "elevator2");
			Host.Game.Use("elevator2_switch");
			Assert.Equal(0, elevator2.Stop);
			Host.Game.Use("bulldozer_trigger4");
			Assert.Equal(1d, level.objects.Find<Lamp>("bulldozer_alarm").State);
			Host.Game.Wait(1.1f);
			Assert.True(bulldozers.All(b => b.IsOpen));
			Host.Game.Wait(2);
			Assert.DoesNotContain(bulldozers, b => b.IsOpen);
			Assert.Equal(0, elevator2.Stop);
			Host.Game.Wait(1);
			Assert.Equal(1, elevator2.Stop);
			Assert.Equal(0d, level.objects.Find<Lamp>("bulldozer_alarm").State);
			Host.Game.Use("elevator3b_switch1");
			Host.Game.Wait(0.6f);
			Assert.True(level.objects.Find<PlatformerActor>("final_guard").IsAwake);
			// Unlike h1m4, this variant's teleport is checked with no wait: ironworks is completed
			// and gate1 is loaded within the same call.
			Host.Game.Use("teleport");
			Assert.Contains("ironworks", SaveGame.saveData.completedHideouts);
			Assert.Equal("gate1", Host.Game.Level.Name);
		}

		[Fact]
		public void MilitaryOneSawsSwingAndTheArenaReopensTheDoorsAfterItsThreeWaves()
		{
			var saw1 = Add<Saw>("sawspider1", 0, 0);
			var saw2 = Add<Saw>("sawspider2", 0, 0);
			AddSpawners("arena_guard_w1", 2);
			AddSpawners("arena_guard_w2", 2);
			Add<Spawner>("surprise_guard");
			Add<Spawner>("surprise_guard2");
			var level = Host.Game.Load("h2m1");
			Host.Game.Wait(3);
			// After three seconds, saw1 has swung to x near 150 and saw2 to y near -165, from
			// their start at the origin; Near allows under one unit of error on each axis.
			Assert.Equal((150f, -165f), (saw1.transform.position.x, saw2.transform.position.y), new Near());
			Host.Game.Use("surprise_trigger");
			Host.Game.Wait(0.5f);
			Assert.Equal(1, Host.Game.Kill("surprise_guard"));
			Host.Game.Use("ch1_switch1");
			Assert.True(Door(level, "ch1_door1").IsOpen);
			Host.Game.Use("ch1_switch2");
			Assert.True(level.InArena);
			Assert.False(Door(level, "ch1_door1").IsOpen);
			Host.Game.Wait(1.1f);
			// Waves one and two each give two kills, and the final Kill on the shared prefix
			// expects four, the third wave. One more frame ends the arena and reopens all three
			// doors.
			Assert.Equal(2, Host.Game.Kill("arena_guard_w1"));
			Host.Game.Wait(2.7f);
			Assert.Equal(2, Host.Game.Kill("arena_guard_w2"));
			Host.Game.Wait(5);
			Assert.Equal(4, Host.Game.Kill("arena_guard"));
			Host.Game.Step();
			Assert.False(level.InArena);
			Assert.True(new[] { "ch1_door1", "ch1_door2", "ch1_door3" }.All(d => Door(level, d).IsOpen));
		}

		/// <summary>
		/// Tuples count as equal when both items differ by less than 1; for example, (150.6,
		/// -164.2) equals (150, -165). GetHashCode returns 0 for all tuples, so equality rests on
		/// Equals alone.
		/// </summary>
		sealed class Near : System.Collections.Generic.IEqualityComparer<(float, float)>
		{
			public bool Equals((float, float) a, (float, float) b) => System.Math.Abs(a.Item1 - b.Item1) < 1 && System.Math.Abs(a.Item2 - b.Item2) < 1;
			public int GetHashCode((float, float) v) => 0;
		}

		[Fact]
		public void MilitaryTwoSawspiderChasesAlongItsTurnsAsTheFloorsAreReached()
		{
			var saw = Add<Saw>("sawspider", 0, 0);
			// The seven turns form a path up the floors; the saw is checked at the start, at the
			// fourth turn (20, 100), at the sixth (80, 140) and at the seventh (80, 200).
			var turns = new[] { (100, 0), (100, 40), (20, 40), (20, 100), (80, 100), (80, 140), (80, 200) };
			for (int i = 0; i < turns.Length; i++) Add<Spawner>("sawspider_turn" + (i + 1), turns[i].Item1, turns[i].Item2);
			var level = Host.Game.Load("h2m2");
			(float, float) At() => (saw.transform.position.x, saw.transform.position.y);
			Host.Game.Use("sawspider_switch");
			Assert.True(Door(level, "sawspider_door1").IsOpen);
			Assert.Equal(1d, level.objects.Find<Lamp>("alarm").State);
			Host.Game.Wait(1);
			// One second after the switch the saw is still at its start; eleven seconds in, it is
			// at the fourth turn facing left, before the second floor switch is used.
			Assert.Equal((0f, 0f), At(), new Near());
			Host.Game.Wait(10);
			Assert.Equal((20f, 100f), At(), new Near());
			Assert.Equal(SawDirection.Left, saw.SawDirection);
			Host.Game.Use("second_floor_switch1");
			Assert.True(Door(level, "second_floor_door1b").IsOpen);
			Host.Game.Wait(6);
			Assert.Equal((80f, 140f), At(), new Near());
			Host.Game.Use("third_floor_switch1");
			Host.Game.Wait(6);
			Assert.Equal((80f, 200f), At(), new Near());
		}

		[Fact]
		public void MilitaryThreeArenaChainsItsThreeWavesAndOpensTheFourExits()
		{
			Add<Door>("secret2_door1");
			foreach (var w in new[] { "c1_w1_guard", "c1_w2_guard", "c1_w3_guard" }) Add<Spawner>(w);
			var level = Host.Game.Load("h2m3");
			Host.Game.Use("c1_wave_switch");
			Assert.True(level.InArena);
			Assert.True(Door(level, "c1_door_right1").IsOpen);
			Host.Game.Wait(1.1f);
			Assert.Equal(1, Host.Game.Kill("c1_w1_guard"));
			Host.Game.Wait(2.1f);
			// After wave one, door right1's opening speed reads 0.5 and door right2 is open.
			Assert.Equal(0.5f, Door(level, "c1_door_right1").OpeningSpeed);
			Assert.True(Door(level, "c1_door_right2").IsOpen);
			Host.Game.Wait(1);
			Assert.Equal(1, Host.Game.Kill("c1_w2_guard"));
			Host.Game.Wait(2.1f);
			Assert.True(Door(level, "c1_door_right3").IsOpen);
			// The last Kill on the "c1_w" prefix expects three actors; door right4 is still shut
			// 3.9 s later and open by 4.1 s, when the arena ends.
			Host.Game.Wait(5.1f);
			Assert.Equal(3, Host.Game.Kill("c1_w"));
			Host.Game.Wait(3.9f);
			Assert.False(Door(level, "c1_door_right4").IsOpen);
			Host.Game.Wait(0.2f);
			Assert.True(Door(level, "c1_door_right4").IsOpen);
			Assert.False(level.InArena);
		}

		[Fact]
		public void MilitaryThreeSecretsOpenOnAShotLampAndOnTheSwitchDoorByDoor()
		{
			// The array is in reverse name order, so doors[1] (secret2_door1) opens at once and
			// doors[0] (secret2_door2) opens within the next half second.
			var doors = new[] { Add<Door>("secret2_door2"), Add<Door>("secret2_door1") };
			var secret1 = new[] { Add<Door>("secret_door1"), Add<Door>("secret_door2") };
			var level = Host.Game.Load("h2m3");
			Host.Game.Use("secret2_switch");
			Assert.Equal((true, false), (doors[1].IsOpen, doors[0].IsOpen));
			Host.Game.Wait(0.5f);
			Assert.True(doors[0].IsOpen);
			Host.Game.Use("secret2_trigger");
			Assert.True(Door(level, "secret2_switch_door").IsOpen);
			Assert.Equal((1d, 0d), (level.objects.Find<Lamp>("secret2_lamp_on").State, level.objects.Find<Lamp>("secret2_lamp_off").State));
			Host.Game.Wait(1);
			Assert.False(secret1[0].IsOpen);
			// Killing the lamp by name stands in for shooting it; secret_door1 opens within 0.25
			// s, and secret_door2 only by 0.75 s.
			Host.Game.Kill("secret1_lamp");
			Host.Game.Wait(0.25f);
			Assert.Equal((true, false), (secret1[0].IsOpen, secret1[1].IsOpen));
			Host.Game.Wait(0.5f);
			Assert.True(secret1[1].IsOpen);
		}

		[Fact]
		public void MilitaryFourNaughtyWorkerWorksThePressUntilHeDies()
		{
			// The difficulty is set before Load; with it set to impossible, the press reports a
			// crushing amount of 40.
			SaveGame.saveData.storyDifficulty = Difficulty.IMPOSSIBLE;
			var presses = new[] { Add<Door>("corridor_press"), Add<Door>("corridor_press") };
			// The presses start open, so the later assertions can see the worker close them and
			// the death reopen them.
			foreach (var p in presses) p.Open();
			Add<Switch>("press_switch", 100, 0);
			Add<Spawner>("naughty_worker", 0, 0);
			Add<Spawner>("corridor_guard", 50, 0);
			var level = Host.Game.Load("h2m4");
			Assert.Equal(40, presses[0].CrushingAmount);
			Host.Game.Wait(0.5f);
			Host.Game.Kill("corridor_guard");
			Host.Game.Step();
			Host.Game.Use("naughty_worker_trigger");
			// Within 1.1 s of the trigger, the worker has reached press_switch at x = 100 and both
			// presses are shut. After his death they are open at 3 s and still open at 6 s, so the
			// cycle does not resume.
			Host.Game.Wait(1.1f);
			Assert.Equal(100, level.objects.Find<PlatformerActor>("naughty_worker").transform.position.x);
			Assert.DoesNotContain(presses, p => p.IsOpen);
			Host.Game.Kill("naughty_worker");
			Host.Game.Wait(3);
			Assert.True(presses.All(p => p.IsOpen));
			Host.Game.Wait(3);
			Assert.True(presses.All(p => p.IsOpen));
		}

		[Fact]
		public void MilitaryFourPressRoomArenaEndsWithEveryPressOpen()
		{
			Add<Spawner>("press_room_guard");
			var level = Host.Game.Load("h2m4");
			Host.Game.Use("press_room_switch");
			Host.Game.Wait(1);
			Assert.Equal(1, Host.Game.Kill("press_room_guard"));
			Host.Game.Wait(4);
			Assert.Equal(1, Host.Game.Kill("press_room_guard"));
			Host.Game.Wait(4);
			// The last round is cleared just after a press cycle (1.8 s from the level's start) begins.
			while (level.LevelFrames % 108 != 1) Host.Game.Step();
			Assert.Equal(2, Host.Game.Kill("press_room_guard"));
			Host.Game.Wait(3);
			Assert.False(level.InArena);
			Assert.True(new[] { "press1", "press2", "press3", "press4", "press_room_door" }.All(d => Door(level, d).IsOpen));
		}

		[Fact]
		public void MilitaryFourTeleportNukesAroundTheFinalCentreThenCompletesMilitaryAndLoadsGate1()
		{
			// The final centre at (1000, 500) is where the camera is moved on the teleport. All 15
			// explosions logged within 7 s must lie within 90 units of it on each axis.
			Add<Spawner>("final_center", 1000, 500);
			var light = Add<Light2D>("final_light");
			var level = Host.Game.Load("h2m4");
			Host.Game.Use("teleport");
			Assert.True(light.IsOn);
			Assert.Equal(new Vector3(1000, 500), SideScroller.Instance.transform.position);
			Assert.Equal(1, Spawned(level, "nuclear"));
			Assert.Contains("military_clear", Steam.UserStats.Achievements);
			Host.Game.Wait(7);
			var explosions = Explosions();
			Assert.Equal(15, explosions.Length);
			Assert.All(explosions, e => Assert.True(System.Math.Abs(e.x - 1000) <= 90 && System.Math.Abs(e.y - 500) <= 90));
			Assert.Contains("military", SaveGame.saveData.completedHideouts);
			Assert.Equal("gate1", Host.Game.Level.Name);
		}

	}
}
