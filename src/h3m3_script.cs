/*
 * Drives a flooding level through event handlers that the constructor registers. The flood switch
 * opens the floodgates, sets the alarm, closes the backtracking and arena doors, activates the
 * backtracking door switch and starts a guard wave. The update callback then raises the water
 * until it reaches a marker spawner. The backtracking switch runs an arena that reopens those
 * doors. The final door switch reopens the floodgates, spawns piranhas, activates the mechwarrior
 * trigger and starts another wave, gated by final_switch_activated.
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

public class h3m3_script
{
	LevelAPI level;
	ScriptCallbacks callbacks;

    /// <summary>
    /// Only the final door switch handler sets this. The mechwarrior trigger handler checks it, so
    /// that trigger starts no wave before then.
    /// </summary>
    bool final_switch_activated = false;

	Door secret_elevator;
	Switch secret_elevator_switch;

	Trigger secret_trigger;

	Trigger surprise_trigger;
	Spawner[] surprise_guards;

	Door[] floodgates;
	Switch floodswitch;
	/// <summary>
	/// True while the water is rising; the update callback clears it once the water top reaches
	/// floodwater_stop.
	/// </summary>
	bool flood = false;
	Lava floodwater;
	float floodwater_position;
	Spawner floodwater_stop;
	Switch elevator_switch1a;
	Switch elevator_switch1b;
	Door elevator1;
	Switch final_door_switch;
	Door final_door;
	Door exit_elevator;
	Switch exit_elevator_switch;

	Spawner[] flood_guards;

	Spawner[] backtracking_pickups;
	Spawner[] backtracking_guards;

	Trigger mechwarrior_trigger;
	Spawner[] mechwarrior;

	Door[] backtracking_door;
	Switch backtracking_door_switch;
	Spawner[] arena_guards;
	Door[] arena_door;

	Lamp flood_alarm;
	Spawner[] surprise_piranhas;

	public static void Run(LevelAPI level, ScriptCallbacks callbacks)
	{
		new h3m3_script (level, callbacks);
	}

	public h3m3_script(LevelAPI level, ScriptCallbacks callbacks)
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

		// secret elevator
		secret_elevator = level.objects.Find<Door>("secret_elevator");
		secret_elevator_switch = level.objects.Find<Switch>("secret_elevator_switch");
		secret_elevator_switch.ConnectTo (secret_elevator);

		// surprise
		surprise_guards = level.spawners.FindAll("surprise_guard");
		surprise_trigger = level.objects.Find<Trigger>("surprise_trigger");
		Events.OnEvent (surprise_trigger, "change_state", (owner, data) => {
			level.RunWave("surprise", surprise());
		});

		surprise_piranhas = level.spawners.FindAll ("surprise_piranhas");

		flood_alarm = level.objects.Find < Lamp > ("flood_alarm");
		// The alarm starts at signal 0; the flood switch handler sets it to 1.
		flood_alarm.UpdateSignal (0);

		// floodwater
		floodgates = level.objects.FindAll<Door>("floodgate");
		floodswitch = level.objects.Find<Switch>("floodswitch");
		floodwater = level.objects.Find<Lava>("floodwater");
		// Only this spawner's Y position is read, as the height at which the rising water stops.
		floodwater_stop = level.spawners.Find("floodwater_stop");

		flood_guards = level.spawners.FindAll("flood_guard");

		Events.OnEvent (floodswitch, "change_state", (owner, data) => {
			// open floodgates
			for (var i = 0; i < floodgates.Length; i++) {
				floodgates[i].Open();
			}
			// flood!
			flood = true;
			flood_alarm.UpdateSignal(1);

			// close backtracking door
			for (var i = 0; i < backtracking_door.Length; i++) {
				backtracking_door[i].Close();
			}

			backtracking_door_switch.IsActive = true;

			// close exit elevator doors
			for (var i = 0; i < arena_door.Length; i++) {
				arena_door[i].Close();
			}

			// wave
			level.RunWave("flood_guards", flood_guards_wave());
		});

		callbacks.update = () => {
			if (flood) {
				// The water top is its transform Y plus half its Height. For example, Y 0 and
				// Height 4 give a top of 2. With the stop marker at Y 5 and a rise of 0.5 per
				// update, the top reaches 5 after six updates; the check then fails and the
				// floodgates close.
				floodwater_position = floodwater.transform.position.y + floodwater.Height / 2;
				if (floodwater_position < floodwater_stop.transform.position.y) {
					floodwater.transform.position += Vector3.up * 0.5f;
				} else {
					flood = false;
					// close floodgates
					for (var i = 0; i < floodgates.Length; i++) {
						floodgates[i].Close();
					}
				}
			}
		};

		// elevator switches
		elevator_switch1a = level.objects.Find<Switch> ("elevator_switch1a");
		elevator_switch1b = level.objects.Find<Switch> ("elevator_switch1b");
		elevator1 = level.objects.Find<Door> ("elevator1");
		// Each switch takes the inverted output of the other, and only elevator_switch1a is wired
		// to elevator1.
		elevator_switch1a.ConnectTo (CircuitFlow.NOT (elevator_switch1b));
		elevator_switch1b.ConnectTo (CircuitFlow.NOT (elevator_switch1a));
		elevator_switch1a.ConnectTo (elevator1);

		// backtracking
		backtracking_guards = level.spawners.FindAll ("backtracking_guard");
		mechwarrior = level.spawners.FindAll ("mechwarrior");
		arena_guards = level.spawners.FindAll ("arena_guard");
		backtracking_pickups = level.spawners.FindAll ("backtracking_pickup");
		backtracking_door = level.objects.FindAll<Door> ("backtracking_door");
		arena_door = level.objects.FindAll<Door> ("arena_door");
		backtracking_door_switch = level.objects.Find<Switch> ("backtracking_door_switch");
		Events.OnEvent (backtracking_door_switch, "change_state", (owner, data) => {
			level.RunWave("backtracking_guards_arena", backtracking_guards_arena());
		});

		final_door = level.objects.Find<Door> ("final_door");
		final_door_switch = level.objects.Find<Switch> ("final_door_switch");
		final_door_switch.ConnectTo (final_door);
		Events.OnEvent (final_door_switch, "change_state", (owner, data) => {
			// open floodgates
			final_switch_activated = true;
			for (var i = 0; i < floodgates.Length; i++) {
				floodgates[i].Open();
			}

			// spawn piranhas
			level.SpawnAllNow(surprise_piranhas);

			// activate mechwarriors
			mechwarrior_trigger.Activate();

			// open exit elevator doors
			for(var j = 0; j < arena_door.Length; j++) {
                arena_door[j].Open();
            }

			// wave
			level.RunWave("backtracking_guards", backtracking_guards_wave());
		});

		mechwarrior_trigger = level.objects.Find<Trigger>("mechwarrior_trigger");
		Events.OnEvent (mechwarrior_trigger, "change_state", (owner, data) => {
			if (final_switch_activated) 
			{
				level.RunWave("mechwarriors", mechwarriors());
			}
		});


		// exit elevator
		exit_elevator = level.objects.Find<Door> ("exit_elevator");
		exit_elevator_switch = level.objects.Find<Switch> ("exit_elevator_switch");
		exit_elevator_switch.ConnectTo (exit_elevator);
	}


	// wave functions
	IEnumerator surprise()
	{
		yield return level.SpawnAllTimed(surprise_guards, 0.25f);
	}

	IEnumerator flood_guards_wave()
	{
		// The SpawnAllTimed result is not yielded, so the coroutine does not wait for the
		// spawning; it ends after the 0.1 second wait.
		level.SpawnAllTimed(SortByDistanceToPlayer(flood_guards), 0.3f);
		yield return level.WaitSec (0.1f);
	}

	IEnumerator backtracking_guards_wave()
	{
		// Pickups and guards start spawning together without yielding, each in nearest-first
		// order.
		level.SpawnAllTimed(SortByDistanceToPlayer(backtracking_pickups), 0.3f);
		level.SpawnAllTimed(SortByDistanceToPlayer(backtracking_guards), 0.3f);
		yield return level.WaitSec(0.1f);
	}

	IEnumerator backtracking_guards_arena()
	{
		level.StartArena ();

		// The arena doors stay closed through both counted waves. They and the backtracking doors
		// open only after the second WaitForWaveKills.
		for(var i = 0; i < arena_door.Length; i++) {
            arena_door[i].Close();
        }

		Utils.Shuffle (arena_guards);
		level.StartWaveCounter ();
		yield return level.SpawnAllTimed(arena_guards, 1.5f);
		yield return level.WaitForWaveKills (0.8f);
		level.StartWaveCounter ();
		// The same unshuffled guard spawners run twice in a row, so this wave spawns the set
		// twice.
		yield return level.SpawnAllTimed(arena_guards, 1f);
		yield return level.SpawnAllTimed(arena_guards, 1f);
		yield return level.WaitForWaveKills (0.8f);

		for(var j = 0; j < backtracking_door.Length; j++) {
            backtracking_door[j].Open();
        }

		// open exit elevator doors
		for(var i = 0; i < arena_door.Length; i++) {
            arena_door[i].Open();
        }

		level.EndArena ();
	}

	IEnumerator mechwarriors()
	{
		// elevator1 opens at speed 0.25 until the mechwarrior wave is killed, then it is set back
		// to 1.
		elevator1.OpeningSpeed = 0.25f;
		level.StartWaveCounter ();
		level.SpawnAllTimed(SortByDistanceToPlayer(mechwarrior), 0.1f);
		yield return level.WaitForWaveKills (0.1f);
		elevator1.OpeningSpeed = 1f;
	}

	/// <summary>
	/// Sorts the array in place by squared distance from the player's centre and returns that same
	/// array, so the caller's field keeps the new order. Squared distances rank items the same way
	/// as plain distances: for example, 4 and 9 put the item 2 away before the one 3 away.
	/// </summary>
	T[] SortByDistanceToPlayer<T>(T[] items) where T : Component
	{
		System.Array.Sort(items, (itemA, itemB) => {
			var a = (level.player.CenterPosition - itemA.transform.position).sqrMagnitude;
			var b = (level.player.CenterPosition - itemB.transform.position).sqrMagnitude;
			return a.CompareTo (b);
		});
		return items;
	}
}
