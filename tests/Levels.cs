/*
 * Tests that load the game's own levels and check that each level script reacts correctly. Objects
 * a script looks up by name are placed with Add before Load, so they exist when the level's Run
 * first searches for them. Each test then drives the level with Use, Raise, Wait, Kill and Step,
 * and checks doors, music, save data and the HUD. The base class starts a fresh session for every
 * test and fails it if any logged line begins with "error". The shared "host" collection keeps
 * these tests from running in parallel with others that touch the same singletons and save data.
 */
using System.Linq;
using Butcher.CameraUtils;
using Butcher.Game;
using Butcher.Game.AI;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using Butcher.Game.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The test levels, the demo and the hub, run through their own Run as the host calls them.</summary>
	[Collection("host")]
	public class TestLevels : HostTest
	{
		[Theory]
		[InlineData("city_test", "levels/hideouts/city")]
		[InlineData("h6m1", "levels/hideouts/ironworks_facility")]
		public void MusicLevelsPlayTheirTrack(string level, string track)
		{
			// Loading alone must choose the track; no trigger is used first.
			Host.Game.Load(level);
			Assert.Equal(track, MusicSystem.Instance.Track);
		}

		[Fact]
		public void TestLevel2OnlyLoads()
		{
			Host.Game.Load("test_level2");
			// The loaded message must be the only logged line, so the script writes nothing else
			// while it loads.
			Assert.Equal(new[] { "level test_level2 loaded" }, UnityEngine.Debug.Lines);
		}

		[Theory]
		[InlineData("_checkpoint_example_1")]
		[InlineData("_checkpoint_example_2")]
		[InlineData("_checkpoint_example_3")]
		public void CheckpointSecretTriggerResolvesOneSecret(string level)
		{
			var api = Host.Game.Load(level);
			// The trigger is used, activated directly, then used again, yet only one secret may be
			// counted.
			Host.Game.Use("secret_trigger");
			api.objects.Find<Trigger>("secret_trigger").Activate();
			Host.Game.Use("secret_trigger");
			Assert.Equal(1, api.SecretsFound);
			// Only example 1 declares secrets (3 in total); examples 2 and 3 report 0.
			Assert.Equal(level.EndsWith("1") ? 3 : 0, api.TotalSecrets);
		}

		[Fact]
		public void TestLevelWiresSwitchesDoorsElevatorAndWorker()
		{
			Add<Switch>("test_switch");
			// Two switches share one name, and the script must accept the duplicate.
			Add<Switch>("test_switch");
			Add<Spawner>("worker_action1", 40, 0);
			Add<Spawner>("dupa2", 0, 100);
			var level = Host.Game.Load("test_level");
			Host.Game.Use("test_switch");
			Assert.True(level.objects.Find<Door>("test_door").IsOpen);
			Assert.True(level.objects.Find<Wire>("test_wire").State.IsON());
			var dupa = level.objects.Find<Door>("dupa");
			// The second Open must leave the door where the first one put it, at the dupa2 marker
			// placed at (0, 100).
			dupa.Open();
			dupa.Open();
			Assert.Equal(new Vector3(0, 100), dupa.transform.position);
			Host.Game.Raise("big_guy_trigger", "change_state");
			// After the state change exactly one object may match this name pattern.
			Assert.Single(level.objects.FindAll("big_guy$"));
			Host.Game.Use("test_switch3");
			Assert.True(level.objects.Find<Door>("bug_elevator").IsOpen);
			// The worker needs a second of game time to reach the worker_action1 marker at x = 40.
			Host.Game.Wait(1);
			var worker = level.objects.Find<PlatformerActor>("worker");
			Assert.Equal(40, worker.transform.position.x);
			Assert.Equal(CharacterDirection.Left, worker.Direction);
		}

		[Theory]
		[InlineData("test_arena1")]
		[InlineData("big_enemies_test_arena")]
		public void TestArenaRunsItsWavesThenOpensTheFinalDoor(string arena)
		{
			Add<Spawner>("guards1");
			Add<Spawner>("guards2");
			Add<Spawner>("mech1");
			Add<Spawner>("reward");
			var level = Host.Game.Load(arena);
			Host.Game.Use("suspense_trigger");
			Assert.Equal(1, MusicSystem.Instance.Params["action"]);
			Host.Game.Use("wave1_switch");
			// Six rounds of a 5-second wait followed by killing every match of guards|mech carry
			// the arena through its waves to the final door.
			for (int round = 0; round < 6; round++) {
				Host.Game.Wait(5);
				Host.Game.Kill("guards|mech");
			}
			Assert.True(level.objects.Find<Door>("final_door").IsOpen);
			// The action music parameter is still 1 when the arena ends.
			Assert.Equal(1, MusicSystem.Instance.Params["action"]);
			Host.Game.Use("teleport");
			// Using the teleport moves the save on to gate1.
			Assert.Equal("gate1", SaveGame.saveData.currentLevel);
		}

		[Fact]
		public void Lava1DropsSixtyNinePlatformsAndFiresTheFlameTraps()
		{
			Add<FlameTrap>("flame_trap1");
			var level = Host.Game.Load("lava1");
			var platforms = level.objects.FindAll<Door>("platform");
			Assert.Equal(69, platforms.Length);
			// The last of the 69 platforms (index 68) must sit at x = 24 × 68 = 1632.
			Assert.Equal(24 * 68, platforms[68].transform.position.x);
			Host.Game.Use("platform_switch");
			Host.Game.Use("flame_trap_trigger");
			// All platforms are open only after 28.2 seconds of game time.
			Host.Game.Wait(28.2f);
			Assert.All(platforms, p => Assert.True(p.IsOpen));
			Assert.True(level.objects.Find<FlameTrap>("flame_trap1").IsBurning);
		}

		[Fact]
		public void EntranceFreesTheCageAndLeadsToGate1()
		{
			Add<Spawner>("vulture_cage1");
			Add<Spawner>("new_vulture_init_point", 50, 60);
			var level = Host.Game.Load("entrance");
			Assert.Equal("space", SaveGame.saveData.currentHideout);
			Host.Game.Use("cage_switch");
			Assert.Equal(new Vector2(50, 60), level.objects.Find<VultureController>("vulture_cage1").initPoint);
			Assert.True(level.objects.Find<Door>("cage_door2").IsOpen);
			Host.Game.Use("level_completed");
			Assert.Equal("gate1", SaveGame.saveData.currentLevel);
			// Gate1 takes it as a fresh start: the elevator before the tutorial trigger, then its hint.
			Assert.Equal("gate1", Host.Game.Level.Name);
			Host.Game.Use("first_switch1");
			Host.Game.Use("tutorial_trigger");
			Assert.StartsWith("PRESS ", HUD.Get("player1").Message);
		}

		[Fact]
		public void LaboratoryArenaOpensTheExitOnceItsWavesAreKilled()
		{
			Add<Spawner>("wave_guard", 10, 0);
			Add<Spawner>("wave_guard", 20, 0);
			Add<Spawner>("suicider", 30, 0);
			Add<Spawner>("reward", 40, 0);
			Add<Spawner>("animal");
			var level = Host.Game.Load("laboratory");
			Host.Game.Use("wave_start");
			Assert.True(level.InArena);
			Host.Game.Wait(3);
			// The two wave_guard spawners must give 4 kills after 3 seconds.
			Assert.Equal(4, Host.Game.Kill("wave_guard"));
			Host.Game.Wait(2);
			Host.Game.Kill("suicider");
			Host.Game.Wait(2);
			// The exit stays shut while a later wave_guard group is still pending.
			Assert.False(level.objects.Find<Door>("wave_exit2").IsOpen);
			Host.Game.Kill("wave_guard");
			Host.Game.Wait(1);
			Assert.True(level.objects.Find<Door>("wave_exit2").IsOpen);
			Assert.False(level.InArena);
			// After the arena ends, the first parallax layer must turn.
			Assert.True(LevelManager.Instance.parallax1.Rotation > 0);
		}

		[Fact]
		public void Demo2And3GiveTheSpeedrunWeaponsAndDemo3EndsIntoGate1()
		{
			// With speedrun set, demo2 hands out these three weapons in this order.
			var level = Host.Game.Load("demo2", speedrun: true);
			Assert.Equal(new[] { WeaponName.Pistol, WeaponName.Railgun, WeaponName.Rifle }, level.player.Weapons);
			level = Host.Game.Load("demo3", speedrun: true);
			Host.Game.Use("final_trigger");
			// The ending runs on a timer, so 4.1 seconds pass before the hideout and level are
			// marked complete.
			Host.Game.Wait(4.1f);
			Assert.True(SaveGame.saveData.IsHideoutCompleted("mother"));
			Assert.True(SaveGame.saveData.GetLevelStats(GamePackage.baseGame, "demo3").completed);
			Assert.Equal("gate1", Host.Game.Level.Name);
		}

		[Fact]
		public void Demo3OutsideASpeedrunShowsTheEnding()
		{
			Host.Game.Load("demo3");
			Host.Game.Use("final_trigger");
			Host.Game.Wait(4.1f);
			// Without the speedrun flag, the same trigger enters the Ending state and does not
			// load gate1.
			Assert.Equal(GameState.Ending, GameManager.Instance.State);
		}

		[Fact]
		public void MenuDemoShootsTheEnemyUnderTheMouseAndRightClickSpawnsOneMore()
		{
			Add<Spawner>("cannon_fodder", 100, 50);
			Add<Spawner>("camera", 20, 10);
			var level = Host.Game.Load("menu_demo");
			// The mouse is set in game-local coordinates before the click, and Step lets the demo
			// read the press.
			Pixelation.Instance.GameLocalMousePosition = new Vector2(82, 36);
			Host.Menu.Press(UnityShared.Input.GameKeyCode.Mouse0);
			Host.Game.Step();
			Assert.True(level.objects.Find<PlatformerActor>("cannon_fodder").IsDead);
			Host.Menu.Press(UnityShared.Input.GameKeyCode.Mouse1);
			Host.Game.Step();
			// A right click adds a second cannon_fodder, and the next left click must kill that
			// one as well.
			Assert.Equal(2, level.objects.FindAll("cannon_fodder").Length);
			Host.Menu.Press(UnityShared.Input.GameKeyCode.Mouse0);
			Host.Game.Step();
			Assert.All(level.objects.FindAll<PlatformerActor>("cannon_fodder"), a => Assert.True(a.IsDead));
		}

		[Fact]
		public void Demo1AwakensThePlayerAtItsSpawnAndShowsTheInteractHintUntilTheSwitch()
		{
			Add<Spawner>("fake_player_init");
			Add<Spawner>("player_spawn", 30, 40);
			var level = Host.Game.Load("demo1");
			// The player appears at player_spawn (30, 40) only after 3.2 seconds.
			Host.Game.Wait(3.2f);
			Assert.Equal(new Vector3(30, 40), level.player.transform.position);
			Assert.True(level.forceNonGateLevelEnding);
			// The switch before the tutorial trigger stops no hint yet.
			Host.Game.Raise("tutorial_switch", "change_state");
			Host.Game.Raise("tutorial_trigger", "change_state");
			Assert.StartsWith("PRESS ", HUD.Get("player1").Message);
			Host.Game.Raise("tutorial_switch", "change_state");
			Host.Game.Wait(2.5f);
			// Switching after the trigger clears the hint within 2.5 seconds.
			Assert.Equal("", HUD.Get("player1").Message);
		}

		[Fact]
		public void Gate1PlacesTheReturningPlayerAndItsTeleportsLeadToTheHideouts()
		{
			SaveGame.saveData.currentHideout = "ironworks";
			// The save is set to a player coming back from a completed ironworks hideout.
			SaveGame.saveData.CompleteHideout("ironworks");
			Add<Spawner>("teleport_ironworks", 70, 80);
			var level = Host.Game.Load("gate1");
			// The returning player stands at the teleport_ironworks marker (70, 80).
			Assert.Equal(new Vector3(70, 80), level.player.transform.position);
			Assert.True(level.objects.Find<Teleport>("teleport_ironworks").IsOn);
			Assert.Equal(1, MusicSystem.Instance.Params["Marklar"]);
			// The door opens one Step after the load, not during it.
			Host.Game.Step();
			Assert.True(level.objects.Find<Door>("door_ironworks").IsOpen);
			Host.Game.Use("teleport_military");
			Assert.True(SaveGame.saveData.enabledHideouts.Contains("military"));
			// Using the military teleport enables that hideout, makes it current and loads h2m1.
			Assert.Equal(("military", "h2m1"), (SaveGame.saveData.currentHideout, Host.Game.Level.Name));
		}
	}
}
