/*
 * Sets up a level: the constructor looks up named objects and spawners, links switches to doors,
 * and registers event handlers that spawn enemies or start timed waves. A saw is moved along a
 * path through seven spawner positions by a chain of actions. The update callback runs whatever
 * action sawFunc holds. Each action moves one axis of the shared sawspider_pos toward the next
 * turn point and, on arrival, sets sawFunc to the next leg or to null. The waves started by
 * switches set sawFunc to saw1, saw5 or saw7, so the saw advances in stages as the player goes on.
 */
using System;
using System.Collections;
using UnityEngine;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using Butcher.Game.Level;
using UnityShared.Common;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Titles.Roll;
using Assets.Scripts.UI.Elements.ElementBase;
using UnityEngine.UI;

/// <summary>
/// Run does not keep the instance, but the handlers and the update callback registered in the
/// constructor refer to its fields.
/// </summary>
public class h2m2_script
{
	private LevelAPI level;
	private ScriptCallbacks callbacks;
	private Trigger secret_trigger;

	private Switch sawspider_switch;
	private Door sawspider_door1;
	private Door sawspider_door2;


	private Trigger floor2_trigger;
	private Spawner[] first_floor_guards;
	private Spawner[] first_floor_workers;
	private Spawner[] second_floor_guards;
	private Spawner[] second_floor_workers;
	private Spawner[] dining_workers;
	private Spawner[] ninjas;

	private Trigger surprise_trigger;
	private Spawner[] surprise_guards;

	private Trigger surprise_trigger2;
	private Spawner[] surprise_guards2;

	private Trigger surprise_trigger3;

	private Lamp alarm;
	private Saw sawspider;
	private float sawspider_start_x;
	private float sawspider_start_y;

	/// <summary>
	/// Working position of the saw, carried from one leg to the next; each leg changes only x or
	/// only y and then writes the whole vector to the transform.
	/// </summary>
	private Vector3 sawspider_pos;


	private Spawner sawspider_turn1;
	private Spawner sawspider_turn2;
	private Spawner sawspider_turn3;
	private Spawner sawspider_turn4;
	private Spawner sawspider_turn5;
	private Spawner sawspider_turn6;
	private Spawner sawspider_turn7;


	private Vector3 turn_position1;
	private Vector3 turn_position2;
	private Vector3 turn_position3;
	private Vector3 turn_position4;
	private Vector3 turn_position5;
	private Vector3 turn_position6;
	private Vector3 turn_position7;

	private Switch first_floor_switch1;
	private Switch first_floor_switch2;
	private Door first_floor_door1;
	private Door first_floor_door2;
	private Door elevator2;
	private Switch elevator_switch2;

	private Switch second_floor_switch1;
	private Door second_floor_door1;
	private Door second_floor_door1b;

	private Switch third_floor_switch1;
	private Switch third_floor_switch2;
	private Switch third_floor_switch3;
	private Door third_floor_door1;
	private Door third_floor_door2;
	private Door third_floor_door3;

	private float start_pos_x;
	private float turn_position1_x;
	private Transform saw_transform;
	/// <summary>
	/// Current leg of the saw's path; while it is null, the update callback does nothing and the
	/// saw stays where it is.
	/// </summary>
	private Action sawFunc;

	private float turn_position1_y;
	private float turn_position2_y;
	private float turn_position2_x;
	private float turn_position3_x;
	private float turn_position3_y;
	private float turn_position4_y;
	private float turn_position4_x;
	private float turn_position5_x;
	private float turn_position5_y;
	private float turn_position6_y;
	private float turn_position7_y;

	private Action saw1;
	private Action saw2;
	private Action saw3;
	private Action saw4;
	private Action saw5;
	private Action saw6;
	private Action saw7;

	public static void Run(LevelAPI level, ScriptCallbacks callbacks)
	{
		new h2m2_script(level, callbacks);
	}
	public h2m2_script(LevelAPI level, ScriptCallbacks callbacks)
	{
		this.level = level;
		this.callbacks = callbacks;

		// Speedrun mode hands out these three weapons at the start.
		if (ScriptEnvironment.IsSpeedrunning)
		{
			level.player.GiveWeapon(WeaponName.Katana);
			level.player.GiveWeapon(WeaponName.Shotgun);
			level.player.GiveWeapon(WeaponName.Pistol);
		}

		level.Music.Play("levels/hideouts/old_military_base");

		sawspider_switch = level.objects.Find<Switch>("sawspider_switch");
		sawspider_door1 = level.objects.Find<Door>("sawspider_door1");
		sawspider_door2 = level.objects.Find<Door>("sawspider_door2");
		// A single switch drives both doors.
		sawspider_switch.ConnectTo(sawspider_door1);
		sawspider_switch.ConnectTo(sawspider_door2);

		floor2_trigger = level.objects.Find<Trigger>("floor2_trigger");
		first_floor_guards = level.spawners.FindAll("first_floor_guard");
		first_floor_workers = level.spawners.FindAll("first_floor_worker");
		second_floor_guards = level.spawners.FindAll("second_floor_guard");
		second_floor_workers = level.spawners.FindAll("second_floor_worker");

		dining_workers = level.spawners.FindAll("dining_worker");
		ninjas = level.spawners.FindAll("ninja");
		// The dining workers are spawned at load, unlike the other groups, which wait for a
		// trigger or switch.
		level.SpawnAllNow(dining_workers);

		// There is no flag here, so the first-floor groups spawn again each time this event fires.
		floor2_trigger.OnEvent("change_state", (owner, data) =>
		{

			level.SpawnAllNow(first_floor_guards);
			level.SpawnAllNow(first_floor_workers);
		});

		alarm = level.objects.Find<Lamp>("alarm");
		// The alarm starts at signal 0; sawspider_run_wave raises it to 1 when the saw is
		// released.
		alarm.UpdateSignal(0);

		sawspider = level.objects.Find<Saw>("sawspider");
		sawspider_start_x = sawspider.transform.position.x;
		sawspider_start_y = sawspider.transform.position.y;

		// The path starts from the saw's placed position, so the first leg's ease is measured from
		// start_pos_x.
		sawspider_pos = sawspider.transform.position;

		sawspider_turn1 = level.spawners.Find("sawspider_turn1");
		sawspider_turn2 = level.spawners.Find("sawspider_turn2");
		sawspider_turn3 = level.spawners.Find("sawspider_turn3");
		sawspider_turn4 = level.spawners.Find("sawspider_turn4");
		sawspider_turn5 = level.spawners.Find("sawspider_turn5");
		sawspider_turn6 = level.spawners.Find("sawspider_turn6");
		sawspider_turn7 = level.spawners.Find("sawspider_turn7");

		// Turn points are read once from the spawners' transforms; moving those spawners later
		// does not change the path.
		turn_position1 = sawspider_turn1.transform.position;
		turn_position2 = sawspider_turn2.transform.position;
		turn_position3 = sawspider_turn3.transform.position;
		turn_position4 = sawspider_turn4.transform.position;
		turn_position5 = sawspider_turn5.transform.position;
		turn_position6 = sawspider_turn6.transform.position;
		turn_position7 = sawspider_turn7.transform.position;

		sawspider_switch.OnEvent("change_state", (owner, data) =>
		{
			level.RunWave("sawspider_run", sawspider_run_wave());
		});


		surprise_guards = level.spawners.FindAll("surprise_guard");
		surprise_trigger = level.objects.Find<Trigger>("surprise_trigger");
		surprise_trigger.OnEvent("change_state", (owner, data) =>
		{
			level.RunWave("surprise", surprise());
		});

		first_floor_switch1 = level.objects.Find<Switch>("first_floor_switch1");
		first_floor_switch2 = level.objects.Find<Switch>("first_floor_switch2");
		first_floor_door1 = level.objects.Find<Door>("first_floor_door1");
		first_floor_door2 = level.objects.Find<Door>("first_floor_door2");
		elevator2 = level.objects.Find<Door>("elevator2");
		elevator_switch2 = level.objects.Find<Switch>("elevator_switch2");
		first_floor_switch1.ConnectTo(first_floor_door1);
		elevator_switch2.ConnectTo(elevator2);

		// Besides opening the door, this handler closes the elevator, sets its opening speed to
		// 0.5 and spawns the second-floor workers.
		first_floor_switch2.OnEvent("change_state", (owner, data) =>
		{
			elevator2.Close();
			first_floor_door2.Open();
			elevator2.OpeningSpeed = 0.5f;
			level.SpawnAllNow(second_floor_workers);
		});

		surprise_guards2 = level.spawners.FindAll("surprise_guard2");
		surprise_trigger2 = level.objects.Find<Trigger>("surprise_trigger2");
		surprise_trigger2.OnEvent("change_state", (owner, data) =>
		{
			level.RunWave("surprise2", surprise2());
		});

		second_floor_switch1 = level.objects.Find<Switch>("second_floor_switch1");
		second_floor_door1 = level.objects.Find<Door>("second_floor_door1");
		second_floor_door1b = level.objects.Find<Door>("second_floor_door1b");

		second_floor_switch1.OnEvent("change_state", (owner, data) =>
		{
			level.RunWave("second_floor_resume_chase", second_floor_resume_chase_wave());
		});
		second_floor_switch1.OnEvent("change_state", (owner, data) =>
		{
			level.RunWave("second_floor_resume_chase", second_floor_resume_chase_wave());
		});

		surprise_trigger3 = level.objects.Find<Trigger>("surprise_trigger3");
		surprise_trigger3.OnEvent("change_state", (owner, data) =>
		{
			level.RunWave("surprise3", surprise3());
		});

		third_floor_switch1 = level.objects.Find<Switch>("third_floor_switch1");
		third_floor_switch2 = level.objects.Find<Switch>("third_floor_switch2");
		third_floor_switch3 = level.objects.Find<Switch>("third_floor_switch3");
		third_floor_door1 = level.objects.Find<Door>("third_floor_door1");
		third_floor_door2 = level.objects.Find<Door>("third_floor_door2");
		third_floor_door3 = level.objects.Find<Door>("third_floor_door3");

		third_floor_switch1.OnEvent("change_state", (owner, data) =>
		{
			level.RunWave("third_floor", third_floor_wave());
		});
		third_floor_switch2.ConnectTo(third_floor_door2);
		third_floor_switch3.OnEvent("change_state", (owner, data) =>
		{
			third_floor_door3.Open();
		});

		// One slope value is captured by all seven legs.
		float slope = 0.1f;

		start_pos_x = sawspider_pos.x;

		// Each call runs one step of the current leg, if there is one.
		callbacks.update = () =>
		{
			if (sawFunc != null)
			{
				sawFunc();
			}
		};

		// The legs compare against cached floats rather than reading the spawner transforms again.
		turn_position1_x = turn_position1.x;
		saw_transform = sawspider.transform;
		saw1 = () =>
		{
			// The position is read from sawspider_pos, not from the transform, so each step
			// continues from the value the last step stored.
			float new_pos = sawspider_pos.x;
			// The 0.01 margin ends the leg near the target. With a turn x of 10, any x above 9.99
			// is snapped to exactly 10 before the next leg starts.
			if (new_pos > turn_position1.x - 0.01f)
			{
				sawspider_pos.x = turn_position1_x;
				sawFunc = saw2;
			}
			else
			{
				// The step is added to x, so this leg moves the saw toward larger x.
				sawspider_pos.x = new_pos + MathExt.EaseMovement(new_pos, start_pos_x, turn_position1_x, slope);
				saw_transform.position = sawspider_pos;
			}
		};

		turn_position1_y = turn_position1.y;
		turn_position2_y = turn_position2.y;
		saw2 = () =>
		{

			float new_pos = sawspider_pos.y;

			if (new_pos > turn_position2_y - 0.01f)
			{
				// The saw's direction changes at the second turn, just before saw3 starts moving
				// it along x.
				sawspider.SawDirection = SawDirection.Right;
				sawspider_pos.y = turn_position2_y;
				sawFunc = saw3;
			}
			else
			{
				sawspider_pos.y = new_pos + MathExt.EaseMovement(new_pos, turn_position1_y, turn_position2_y, slope);

				saw_transform.position = sawspider_pos;
			}
		};

		turn_position2_x = turn_position2.x;
		turn_position3_x = turn_position3.x;
		saw3 = () =>
		{
			float new_pos = sawspider_pos.x;

			// This leg runs toward smaller x, so the test and the snap use the lower side of the
			// target.
			if (new_pos < turn_position3_x + 0.01f)
			{
				sawspider_pos.x = turn_position3_x;
				sawFunc = saw4;

			}
			else
			{
				// The bounds go in lower-first order (turn 3, then turn 2), and the step is
				// subtracted.
				sawspider_pos.x = new_pos - MathExt.EaseMovement(new_pos, turn_position3_x, turn_position2_x, slope);
				saw_transform.position = sawspider_pos;
			}
		};

		turn_position3_y = turn_position3.y;
		turn_position4_y = turn_position4.y;
		saw4 = () =>
		{

			float new_pos = sawspider_pos.y;
			if (new_pos > turn_position4_y - 0.01f)
			{
				sawspider.SawDirection = SawDirection.Left;
				sawspider_pos.y = turn_position4_y;
				// Setting null here stops the chain. The saw waits at turn 4 until
				// second_floor_resume_chase_wave sets sawFunc to saw5.
				sawFunc = null;
			}
			else
			{
				// This leg adds twice the eased step, so it covers its span faster than the legs
				// that add it once.
				sawspider_pos.y = new_pos + 2 * MathExt.EaseMovement(new_pos, turn_position3_y, turn_position4_y, slope);

				saw_transform.position = sawspider_pos;
			}
		};

		turn_position4_x = turn_position4.x;
		turn_position5_x = turn_position5.x;
		saw5 = () =>
		{
			float new_pos = sawspider_pos.x;
			if (new_pos > turn_position5_x - 0.01f)
			{
				sawspider_pos.x = turn_position5_x;
				// After saw5 reaches turn 5, saw6 climbs to turn 6 in the same update call
				// sequence without further input.
				sawFunc = saw6;
			}
			else
			{
				sawspider_pos.x = new_pos + MathExt.EaseMovement(new_pos, turn_position4_x, turn_position5_x, slope);
				saw_transform.position = sawspider_pos;
			}
		};

		turn_position5_y = turn_position5.y;
		turn_position6_y = turn_position6.y;
		saw6 = () =>
		{
			float new_pos = sawspider_pos.y;
			if (new_pos > turn_position6_y - 0.01f)
			{
				sawspider_pos.y = turn_position6_y;
				// The chain stops again at turn 6; third_floor_wave starts the last leg with saw7.
				sawFunc = null;
			}
			else
			{

				sawspider_pos.y = new_pos + 2 * MathExt.EaseMovement(new_pos, turn_position5_y, turn_position6_y, slope);

				saw_transform.position = sawspider_pos;
			}
		};


		turn_position7_y = turn_position7.y;
		saw7 = () =>
		{
			float new_pos = sawspider_pos.y;
			if (new_pos > turn_position7.y - 0.01f)
			{
				sawspider_pos.y = turn_position7.y;
				sawFunc = null;
			}
			else
			{
				// The ease is measured from turn 6 to turn 7, so saw7 assumes the saw was left at
				// turn 6 by saw6.
				sawspider_pos.y = new_pos + MathExt.EaseMovement(new_pos, turn_position6_y, turn_position7_y, slope);

				saw_transform.position = sawspider_pos;
			}
		};


	}
	/// <summary>
	/// Turns the alarm on, waits one second, then starts the first leg. The wave ends there, and
	/// the motion goes on through the update callback.
	/// </summary>
	IEnumerator sawspider_run_wave()
	{
		alarm.UpdateSignal(1);
		yield return level.WaitSec(1);
		sawFunc = saw1;
	}

	/// <summary>
	/// Opens both second-floor doors, then after one second resumes the saw at turn 4 toward turn
	/// 5.
	/// </summary>
	IEnumerator second_floor_resume_chase_wave()
	{
		second_floor_door1.Open();
		second_floor_door1b.Open();
		yield return level.WaitSec(1);
		sawFunc = saw5;
	}

	/// <summary>
	/// Spawns the ninjas and opens the first third-floor door, then after 0.75 seconds starts the
	/// saw's last leg.
	/// </summary>
	IEnumerator third_floor_wave()
	{
		level.SpawnAllNow(ninjas);
		third_floor_door1.Open();

		yield return level.WaitSec(0.75f);

		sawFunc = saw7;
	}

	IEnumerator surprise()
	{
		yield return level.SpawnAllTimed(surprise_guards, 0.25f);
	}
	IEnumerator surprise2()
	{
		yield return level.SpawnAllTimed(surprise_guards2, 0.25f);
	}
	IEnumerator surprise3()
	{

		// The guards are ordered nearest first before the timed spawn at 0.5 second intervals.
		level.SpawnAllTimed(SortByDistanceToPlayer(second_floor_guards), 0.5f);
		yield return level.WaitSec(1);

	}

	/// <summary>
	/// Sorts the array in place and returns the same array, so the caller's field is reordered too.
	/// Squared distances keep the order of true distances without a square root: distances 3 and 4
	/// compare as 9 and 16.
	/// </summary>
	T[] SortByDistanceToPlayer<T>(T[] items) where T : UnityEngine.Component
	{
		System.Array.Sort(items, delegate (T itemA, T itemB)
		{
			float distA = (level.player.CenterPosition - itemA.transform.position).sqrMagnitude;
			float distB = (level.player.CenterPosition - itemB.transform.position).sqrMagnitude;
			return distA.CompareTo(distB);
		});
		return items;
	}
}
