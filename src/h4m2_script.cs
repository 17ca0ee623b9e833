/*
 * Drives one level's scripted events: it looks up named doors, switches, triggers and spawners,
 * wires some of them together, and attaches change_state handlers that start coroutine waves
 * through level.RunWave. The handlers and waves share state through instance fields, chiefly
 * boolean flags that record which switches were pressed, whether the player passed the
 * backtracking trigger, and whether the bulldozer run has finished. Two sets of three switches
 * succeed only when pressed in a set order, and a wrong press runs a reset wave that clears those
 * switches and their flags after 0.3 s. Triggers in the garbage and bulldozer area start timed
 * door sequences, and the reset trigger puts that area back once the first garbage wave has
 * allowed it. All setup happens in the constructor, so Run only has to create the instance.
 */
using System.Collections;
using UnityEngine;
using Butcher;
using Butcher.Physics;
using Butcher.Utils;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.DamageSystem;
using Butcher.Game.Level;
using Butcher.Game.Level.Hazards;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Level.Triggers;
using Butcher.Game.Objects;
using Butcher.Game.AI;

public class h4m2_script {
	private LevelAPI level;
	private ScriptCallbacks callbacks;
	
	/// <summary>
	/// Starts true so that the first press of door1_switch runs the one-time corridor guard wave;
	/// that handler then clears it.
	/// </summary>
	private bool corr1_backtracking = true;
	private bool backtracking;
	
	/// <summary>
	/// Progress flags for switch_a, switch_b and switch_c; reset_switches sets all three back to
	/// false.
	/// </summary>
	private bool switch_a_active;
	private bool switch_b_active;
	private bool switch_c_active;
	
	/// <summary>
	/// Stays false until garbage_wave1 first runs, so reset_trigger does nothing before then.
	/// </summary>
	private bool can_reset;
	
	/// <summary>
	/// Set by bulldozer_wave after its 9.5 s wait and polled by bulldozer_elevator_timer;
	/// reset_trigger clears it.
	/// </summary>
	private bool bulldozer_finished;
	
	private bool switch_aa_active;
	private bool switch_bb_active;
	private bool switch_cc_active;
	
	private Door door1;
	private Switch door1_switch;
	private Door secret_door;
	private Trigger secret_trigger2;
	
	private Door door2;
	private Door door2b;
	
	private Door elevator1;
	private Switch elevator1_switch1;
	private Switch elevator1_switch2;
	private Trigger elevator_reset;
	
	private Spawner[] corr1_backtracking_guards;
	private Trigger backtracking_trigger;
	
	private Spawner[] backtracking_pickups;
	private Spawner[] backtracking_pickups2;
	private Spawner[] backtracking_guards;
	private Spawner[] mechwarrior1;
	private Spawner[] mechwarrior2;
	private Trigger mechwarrior_trigger;
	/// <summary>
	/// Filled again each time mechwarrior_trigger fires, so it always holds that moment's objects
	/// named mechwarrior2.
	/// </summary>
	private Spawn[] mechs;
	
	private Door door3;
	
	private Trigger bulldozer_trigger;
	private Door[] bulldozer;
	private Door bulldozer_elevator;
	private Switch switch_a;
	private Switch switch_b;
	private Switch switch_c;
	private Switch switch_aa;
	private Switch switch_bb;
	private Switch switch_cc;
	
	private Trigger garbage_trigger1;
	private Trigger garbage_trigger2;
	
	private Door[] garbage_trapdoor;
	private Door garbage_bulldozer;
	private Spawner[] garbage_guards;
	
	private Trigger secret_trigger;
	private Trigger reset_trigger;
	
	/// <summary>
	/// Positions copied from spawners; only their x and y are passed on as elevator stops.
	/// </summary>
	private Vector3 elevator_stop0;
	private Vector3 elevator_stop1;
	private Vector3 elevator_stop2;
	
	private Trigger secret_trigger3;
	
	private WorkerController suicidal_worker;
	
	/// <summary>
	/// All wiring is done by the constructor, so creating the instance is the whole of the setup.
	/// </summary>
	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new h4m2_script(level, callbacks);
	}

	public h4m2_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;
		
		level.Music.Play("levels/hideouts/volcano_research");
		
		// Gives five weapons at once, only when the script environment reports a speedrun.
		if (ScriptEnvironment.IsSpeedrunning) {
			level.player.GiveWeapon(WeaponName.Cgun);
			level.player.GiveWeapon(WeaponName.Shotgun1);
			level.player.GiveWeapon(WeaponName.Shotgun2);
			level.player.GiveWeapon(WeaponName.Railgun);
			level.player.GiveWeapon(WeaponName.ChainGun);
		}
		
		door1 = level.objects.Find<Door>("door1");
		secret_door = level.objects.Find<Door>("secret_door");
		door1_switch = level.objects.Find<Switch>("door1_switch");
		// One switch drives both door1 and secret_door.
		door1_switch.ConnectTo(door1);
		door1_switch.ConnectTo(secret_door);
		
		
		door2 = level.objects.Find<Door>("door2");
		door2b = level.objects.Find<Door>("door2b");
		
		switch_aa = level.objects.Find<Switch>("switch_aa");
		switch_bb = level.objects.Find<Switch>("switch_bb");
		switch_cc = level.objects.Find<Switch>("switch_cc");
		
		// Press order cc, aa, bb opens door2 and door2b: pressing cc first sets its flag, aa then
		// finds cc set and skips the reset, and bb finds aa set and opens both doors. Pressing aa
		// before cc, or bb before aa, runs reset_switches2.
		switch_aa.OnEvent("change_state", (owner,data) => {
			switch_aa_active = true;
			if (!switch_cc_active) {
				level.RunWave("reset_switches2", reset_switches2());
			}
		});
		
		switch_bb.OnEvent("change_state", (owner,data) => {
			switch_bb_active = true;
			if (switch_aa_active) {
				door2.Open();
				door2b.Open();
			} else {
				level.RunWave("reset_switches2", reset_switches2());
			}
		});
		
		// cc never resets anything; it only sets the flag that aa checks.
		switch_cc.OnEvent("change_state", (owner,data) => {
			switch_cc_active = true;
		});
		
		elevator1 = level.objects.Find<Door>("elevator1");
		elevator1_switch1 = level.objects.Find<Switch>("elevator1_switch1");
		elevator1_switch2 = level.objects.Find<Switch>("elevator1_switch2");
		
		// Each elevator switch feeds the other through CircuitFlow.NOT, and only switch1 drives
		// elevator1.
		elevator1_switch1.ConnectTo(CircuitFlow.NOT(elevator1_switch2));
		elevator1_switch2.ConnectTo(CircuitFlow.NOT(elevator1_switch1));
		elevator1_switch1.ConnectTo(elevator1);
		
		corr1_backtracking_guards = level.spawners.FindAll("corr1_backtracking_guard");
		backtracking_guards = level.spawners.FindAll("backtracking_guard");
		mechwarrior1 = level.spawners.FindAll("mechwarrior1");
		mechwarrior2 = level.spawners.FindAll("mechwarrior2");
		backtracking_pickups = level.spawners.FindAll("backtracking_pickup");
		backtracking_pickups2 = level.spawners.FindAll("backtracking_pickup2");
		
		backtracking_trigger = level.objects.Find<Trigger>("backtracking_trigger");
		
		backtracking = false;
		
		door3 = level.objects.Find<Door>("door3");
		
		// Each pass through this trigger arms one more backtracking arena at door1_switch.
		backtracking_trigger.OnEvent("change_state", (owner,data) => {
			backtracking = true;
		});
		
		// The first press runs the corridor guards; after that, a press starts the backtracking
		// arena only if backtracking_trigger fired since the last arena, and then clears that
		// flag.
		door1_switch.OnEvent("change_state", (owner,data) => {
			if (corr1_backtracking) {
				corr1_backtracking = false;
				level.RunWave("corr1_backtracking_guards", corr1_backtracking_guards_wave());
			} else if (backtracking) {
				level.RunWave("backtracking_guards", backtracking_guards_wave());
				backtracking = false;
			}
		});
		
		mechwarrior_trigger = level.objects.Find<Trigger>("mechwarrior_trigger");
		
		// Finds the objects named mechwarrior2 now and sends each non-null one the OnBecameVisible
		// message through Unity's SendMessage.
		mechwarrior_trigger.OnEvent("change_state", (owner,data) => {
			mechs = level.objects.FindAll("mechwarrior2");
			
			for(int i=0; i<=mechs.Length-1; i++)
			{				
				if(mechs[i] != null)
				{
					mechs[i].SendMessage("OnBecameVisible");
				}
			}
		});
		
		elevator_reset = level.objects.Find<Trigger>("elevator_reset");
		
		// Opens elevator1 and sets switch2's signal back to 0.
		elevator_reset.OnEvent("change_state", (owner,data) => {
			elevator1.Open();
			elevator1_switch2.UpdateSignal(0);
		});
		
		
		garbage_trigger1 = level.objects.Find<Trigger>("garbage_trigger1");
		garbage_trigger2 = level.objects.Find<Trigger>("garbage_trigger2");
		
		garbage_trapdoor = level.objects.FindAll<Door>("garbage_trapdoor");
		garbage_bulldozer = level.objects.Find<Door>("garbage_bulldozer");
		
		// Each garbage trigger starts its own timed door cycle, and that cycle activates the
		// trigger again at its end.
		garbage_trigger1.OnEvent("change_state", (owner,data) => {
			level.RunWave("garbage1", garbage_wave1());
		});
		
		garbage_trigger2.OnEvent("change_state", (owner,data) => {
			level.RunWave("garbage2", garbage_wave2());
		});
		
		bulldozer_trigger = level.objects.Find<Trigger>("bulldozer_trigger");
		
		bulldozer = level.objects.FindAll<Door>("bulldozer");
		
		bulldozer_trigger.OnEvent("change_state", (owner,data) => {
			level.RunWave("bulldozer", bulldozer_wave());
		});
		
		bulldozer_elevator = level.objects.Find<Door>("bulldozer_elevator");
		
		// Reads the three stop positions once, when the level starts.
		elevator_stop0 = level.spawners.Find("elevator_stop0").transform.position;
		elevator_stop1 = level.spawners.Find("elevator_stop1").transform.position;
		elevator_stop2 = level.spawners.Find("elevator_stop2").transform.position;
		
		switch_a = level.objects.Find<Switch>("switch_a");
		switch_b = level.objects.Find<Switch>("switch_b");
		switch_c = level.objects.Find<Switch>("switch_c");
		
		garbage_guards = level.spawners.FindAll("garbage_guard");
		
		// Press order b, c, a: b finds a unset and spawns guards; c finds b set, marks itself and
		// spawns guards; a finds c set and spawns guards and starts the bulldozer elevator.
		// Pressing a before c, or c before b, runs reset_switches.
		switch_a.OnEvent("change_state", (owner,data) => {
			switch_a_active = true;
			if (switch_c_active) {
				level.RunWave("garbage_guards", garbage_guards_wave());
				level.RunWave("bulldozer_elevator_timer", bulldozer_elevator_timer());
			} else {
				level.RunWave("reset_switches", reset_switches());
			}
		});
		
		// b never resets; pressing it after a only sets its flag.
		switch_b.OnEvent("change_state", (owner,data) => {
			switch_b_active = true;
			if (!switch_a_active) {
				level.RunWave("garbage_guards", garbage_guards_wave());
			}
		});
		
		// c's flag is set only when b was pressed first, so a wrong c press leaves it false.
		switch_c.OnEvent("change_state", (owner,data) => {
			if (switch_b_active) {
				switch_c_active = true;
				level.RunWave("garbage_guards", garbage_guards_wave());
			} else {
				level.RunWave("reset_switches", reset_switches());
			}
		});
		
		reset_trigger = level.objects.Find<Trigger>("reset_trigger");
		
		// Closes every bulldozer door, activates bulldozer_trigger again, clears
		// bulldozer_finished and resets switch_a to switch_c. The elevator's stops are cleared,
		// stop0 is set as the next stop before Close, and the stops are cleared once more after
		// it.
		reset_trigger.OnEvent("change_state", (owner,data) => {
			if (can_reset) {
				for(int i=0; i<= bulldozer.Length-1; i++) {
					bulldozer[i].Close();
				}
				bulldozer_trigger.Activate();
				bulldozer_finished = false;
				level.RunWave("reset_switches", reset_switches());
				bulldozer_elevator.ClearAllStops();
				bulldozer_elevator.SetNextStop(new Vector2(elevator_stop0.x,elevator_stop0.y));
				bulldozer_elevator.Close();
				bulldozer_elevator.ClearAllStops();
			}
		});
		
		// worker that alternates work direction
		suicidal_worker = level.objects.Find<WorkerController>("suicidal_worker");
		suicidal_worker.StartWorkSchedule(worker_schedule());
	}
	
	/// <summary>
	/// Loops for as long as the schedule runs, so one cycle takes two work calls plus 5 s of
	/// waiting.
	/// </summary>
	IEnumerator worker_schedule()
	{
		while(true) {
			yield return suicidal_worker.Work(CharacterDirection.Right);
			yield return level.WaitSec(2.5f);
			yield return suicidal_worker.Work(CharacterDirection.Left);
			yield return level.WaitSec(2.5f);
		}
	}
	
	/// <summary>
	/// Spawns the corridor guards nearest first with a 0.3 s timing value, then waits 1 s before
	/// the wave ends.
	/// </summary>
	IEnumerator corr1_backtracking_guards_wave() {
		level.SpawnAllTimed(SortByDistanceToPlayer(corr1_backtracking_guards), 0.3f);
		yield return level.WaitSec(1.0f);
	}
	
	/// <summary>
	/// Runs an arena: elevator1_switch2 is disabled and door3 closed until the fight ends, so the
	/// player cannot leave through them.
	/// </summary>
	IEnumerator backtracking_guards_wave() {
		level.StartArena();
		elevator1_switch2.IsActive = false;
		door3.Close();
		
		level.SpawnAllTimed(SortByDistanceToPlayer(backtracking_pickups), 0.3f);
		level.SpawnAllTimed(SortByDistanceToPlayer(backtracking_guards), 0.3f);
		// With the next wait, 2.5 s pass between the first spawns and the mechwarriors.
		yield return new WaitForSeconds(0.5f);
		
		yield return new WaitForSeconds(2.0f);
		level.SpawnAllTimed(SortByDistanceToPlayer(mechwarrior1), 0.3f);
		level.SpawnAllTimed(SortByDistanceToPlayer(mechwarrior2), 0.3f);
		// Waits only for mechwarrior1 deaths before switch2 is enabled again and the second
		// pickups appear; door3 and the arena end wait for mechwarrior2 as well.
		yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior1"));
		
		elevator1_switch2.IsActive = true;
		
		level.SpawnAllTimed(SortByDistanceToPlayer(backtracking_pickups2), 0.1f);
		
		yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior2"));
		
		door3.Open();
		
		level.EndArena();
	}
	
	/// <summary>
	/// Spawns garbage_guards in stored order, not sorted by distance, and this wave ends when that
	/// spawn call yields back.
	/// </summary>
	IEnumerator garbage_guards_wave() {
		yield return level.SpawnAllTimed(garbage_guards, 0.1f);
	}
	
	/// <summary>
	/// Opens garbage_bulldozer for 5 s, waits 5 s more after closing, then activates
	/// garbage_trigger1, so each cycle lasts 10 s; the first run also enables reset_trigger.
	/// </summary>
	IEnumerator garbage_wave1() {
		can_reset = true;
		garbage_bulldozer.Open();
		yield return level.WaitSec(5f);
		garbage_bulldozer.Close();
		yield return level.WaitSec(5f);
		garbage_trigger1.Activate();
	}
	
	/// <summary>
	/// Opens all trapdoors for 2 s, waits 2 s after closing, then activates garbage_trigger2.
	/// </summary>
	IEnumerator garbage_wave2() {
		for(int i=0; i<=garbage_trapdoor.Length-1; i++) {
			garbage_trapdoor[i].Open();
		}
		yield return level.WaitSec(2f);
		for(int i=0; i<=garbage_trapdoor.Length-1; i++) {
			garbage_trapdoor[i].Close();
		}
		yield return level.WaitSec(2f);
		garbage_trigger2.Activate();
	}
	
	/// <summary>
	/// After 1 s, queues stop1 then stop2 on the bulldozer elevator and opens all bulldozer doors,
	/// then marks the run finished 10.5 s after it started.
	/// </summary>
	IEnumerator bulldozer_wave() {
		yield return level.WaitSec(1f);
		bulldozer_elevator.SetNextStop(new Vector2(elevator_stop1.x,elevator_stop1.y));
		bulldozer_elevator.SetNextStop(new Vector2(elevator_stop2.x,elevator_stop2.y));
		for(int i=0; i<=bulldozer.Length-1; i++) {
			bulldozer[i].Open();
		}
		yield return level.WaitSec(9.5f);
		bulldozer_finished = true;
	}
	
	/// <summary>
	/// Opens the elevator at once, then opens it again at speed 1 once the bulldozer run is marked
	/// finished, at least 3 s later.
	/// </summary>
	IEnumerator bulldozer_elevator_timer() {
		bulldozer_elevator.Open();
		yield return level.WaitSec(3f);
		// Polls every 0.5 s until bulldozer_wave has run its full 9.5 s, so the second Open waits
		// for the bulldozer to finish. A reset clears bulldozer_finished, so the next run waits
		// again.
		while(!bulldozer_finished) {
			yield return level.WaitSec(0.5f);
		}
		bulldozer_elevator.OpeningSpeed = 1f;
		bulldozer_elevator.Open();
	}
	
	/// <summary>
	/// Disables all three switches for 0.3 s, then enables them, sets their signals to 0 and clears
	/// their flags, so the set order must be entered again from the start.
	/// </summary>
	IEnumerator reset_switches() {
		switch_a.IsActive = false;
		switch_b.IsActive = false;
		switch_c.IsActive = false;
		yield return level.WaitSec(0.3f);
		switch_a.IsActive = true;
		switch_b.IsActive = true;
		switch_c.IsActive = true;
		switch_a.UpdateSignal(0);
		switch_b.UpdateSignal(0);
		switch_c.UpdateSignal(0);
		switch_a_active = false;
		switch_b_active = false;
		switch_c_active = false;
	}
	
	/// <summary>
	/// Same reset as reset_switches, applied to switch_aa, switch_bb and switch_cc and their flags.
	/// </summary>
	IEnumerator reset_switches2() {
		switch_aa.IsActive = false;
		switch_bb.IsActive = false;
		switch_cc.IsActive = false;
		yield return level.WaitSec(0.3f);
		switch_aa.IsActive = true;
		switch_bb.IsActive = true;
		switch_cc.IsActive = true;
		switch_aa.UpdateSignal(0);
		switch_bb.UpdateSignal(0);
		switch_cc.UpdateSignal(0);
		switch_aa_active = false;
		switch_bb_active = false;
		switch_cc_active = false;
	}
	
	/// <summary>
	/// Sorts the array in place, nearest first, and returns the same array.
	/// </summary>
	private T[] SortByDistanceToPlayer<T>(T[] items) where T : UnityEngine.Component {
		System.Array.Sort(items, (itemA, itemB) => {
			// Squared distance keeps the same order as real distance without a square root:
			// distances 3 and 4 compare as 9 and 16.
			float distanceA = (this.level.player.CenterPosition - itemA.transform.position).sqrMagnitude;
			float distanceB = (this.level.player.CenterPosition - itemB.transform.position).sqrMagnitude;
			return distanceA.CompareTo(distanceB);
		});
		return items;
	}
}
