/*
 * Sets up a test level. It spawns a worker and gives it a scripted schedule, spawns jetpack
 * guards, and wires switches to a wire, doors and an elevator. The door named dupa gets four stops
 * taken from spawner positions. A trigger spawns big_guy. All setup runs in the constructor. The
 * schedule coroutine reads the worker and both action spawners from fields.
 */
using System.Collections;
using UnityEngine;
using Butcher;
using Butcher.Core;
using UnityShared.Common;
using Butcher.Game.AI;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Level;
using Butcher.Game.Actors;
using Butcher.Game.Objects;

public class test_level_script {
	LevelAPI level;
	ScriptCallbacks callbacks;
	
	WorkerController worker;
	Spawner worker_action1;
	Spawner worker_action2;

	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new test_level_script(level, callbacks);
	}
	
	public test_level_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;

		level.Music.Play("");
		
		// The spawn happens before the lookup below, so Find<WorkerController> can see the new
		// worker.
		level.spawners.Find("worker").SpawnNow();
		worker = level.objects.Find<WorkerController>("worker");
		worker_action1 = level.spawners.Find("worker_action1");
		worker_action2 = level.spawners.Find("worker_action2");
		
		worker.StartWorkSchedule(worker_schedule());
		
		// The pattern is unanchored, so any spawner whose name contains guard_test_jetpack is
		// spawned.
		level.SpawnAllNow(level.spawners.FindAll(Utils.Regex("guard_test_jetpack", "i")));
		
		var test_switch = level.objects.FindAll<Switch>("test_switch");
		var test_wire = level.objects.Find<Wire>("test_wire");
		var test_door = level.objects.Find<Door>("test_door");
		
		test_switch[0].ConnectTo(test_wire);
		test_switch[0].ConnectTo(test_door);
		// Both switches connect to test_door; only the first also drives test_wire.
		test_switch[1].ConnectTo(test_door);
		
		var dupa1 = level.spawners.Find("dupa1").transform.position;
		var dupa2 = level.spawners.Find("dupa2").transform.position;
		var dupa3 = level.spawners.Find("dupa3").transform.position;
		var dupa4 = level.spawners.Find("dupa4").transform.position;
		var dupa = level.objects.Find<Door>("dupa");
		
		// Stops are added in order from dupa1 to dupa4; building a Vector2 drops each position's z
		// coordinate.
		dupa.SetNextStop(new Vector2(dupa1.x, dupa1.y));
		dupa.SetNextStop(new Vector2(dupa2.x, dupa2.y));
		dupa.SetNextStop(new Vector2(dupa3.x, dupa3.y));
		dupa.SetNextStop(new Vector2(dupa4.x, dupa4.y));
		
		Events.OnEvent(level.objects.Find("big_guy_trigger"), "change_state", delegate(EventObject owner, object data) {
			level.spawners.Find("big_guy").Spawn();
		});

		var test_switch2 = level.objects.Find<Switch>("test_switch2");
		var test_switch3 = level.objects.Find<Switch>("test_switch3");
		var bug_elevator = level.objects.Find<Door>("bug_elevator");

        // The two switches are connected both ways, and only test_switch2 connects to the
        // elevator.
        test_switch2.ConnectTo(test_switch3);
        test_switch3.ConnectTo(test_switch2);
        test_switch2.ConnectTo(bug_elevator);
	}
	
	IEnumerator worker_schedule() {
		yield return worker.WalkToPosition(worker_action1.transform.position);
		yield return worker.Work(CharacterDirection.Left);
		yield return level.WaitSec(2f);
		yield return worker.WalkToPosition(worker_action2.transform.position);
		yield return worker.Work(CharacterDirection.Right);
		yield return level.WaitSec(2f);
	}
}
