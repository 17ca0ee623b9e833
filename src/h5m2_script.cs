/*
 * Scripts one level from its constructor: it starts music, grants weapons when speedrunning, finds
 * named objects and hooks their change_state events. The central switch closes trapdoors and opens
 * doors, the car trigger runs a wave that opens two garage doors in turn, and the saw trigger
 * starts per-update saw motion.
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

public class h5m2_script {
	private LevelAPI level;
	private ScriptCallbacks callbacks;

	// switches
	private GameObjects.Switch central_switch;
	
	// doors
	private GameObjects.Door[] door;
	private GameObjects.Door[] trapdoor;
	
	// vehicles
	private GameComponents.Vehicle police_car1;
	private GameComponents.Vehicle police_car2;

	// triggers
	private GameObjects.Trigger car_trigger;
	
	private GameObjects.Door garage_door1;
	private GameObjects.Door garage_door2;
	
	private GameObjects.Switch elevator_switch1;
	private GameObjects.Switch elevator_switch2;
	private GameObjects.Door elevator;

	private GameObjects.Trigger saw_trigger;
	private GameObjects.Saw sawspider;
	private GameObjects.Saw sawspider2;
	private GameObjects.Saw sawspider3;
	
	private GameObjects.Trigger secret_trigger;
	private GameObjects.Trigger secret_trigger2;
	
	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new h5m2_script(level, callbacks);
	}

	public h5m2_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;

		level.Music.Play("levels/hideouts/city");

		if (ScriptEnvironment.IsSpeedrunning) {
			level.player.GiveWeapon(WeaponName.ACIDGUN);
			level.player.GiveWeapon(WeaponName.FIREGUN);
			level.player.GiveWeapon(WeaponName.Shotgun);
			level.player.GiveWeapon(WeaponName.AK47);
			level.player.GiveWeapon(WeaponName.RPG);
			level.player.GiveWeapon(WeaponName.PLASMAGUN);
		}
		
		central_switch = level.objects.Find<GameObjects.Switch>("central_switch");
		door = level.objects.FindAll<GameObjects.Door>("door");
		trapdoor = level.objects.FindAll<GameObjects.Door>("trapdoor");
		// The handler ignores the switch's new state, so every change_state event repeats
		// close-trapdoors-then-open-doors rather than reversing it.
		Events.OnEvent(central_switch, "change_state", (EventObject owner, object data) => {
			for (int i = 0; i < trapdoor.Length; ++i) {
				trapdoor[i].Close();
			}

			for (int i = 0; i < door.Length; ++i) {
				door[i].Open();
			}
		});
		
		garage_door1 = level.objects.Find<GameObjects.Door>("garage_door1");
		garage_door2 = level.objects.Find<GameObjects.Door>("garage_door2");
		
		police_car1 = level.objects.Find<GameComponents.Vehicle>("police_car1");
		police_car2 = level.objects.Find<GameComponents.Vehicle>("police_car2");
		
		car_trigger = level.objects.Find<GameObjects.Trigger>("car_trigger");
		Events.OnEvent(car_trigger, "change_state", (EventObject owner, object data) => {
			// Each event passes RunWave a fresh police_cars enumerator.
			level.RunWave("police_cars", police_cars());
		});
		
		elevator_switch1 = level.objects.Find<GameObjects.Switch>("elevator_switch1");
		elevator_switch2 = level.objects.Find<GameObjects.Switch>("elevator_switch2");
		elevator = level.objects.Find<GameObjects.Door>("elevator");
		
		// The two elevator switches are wired to each other through NOT in both directions, and
		// only elevator_switch1 is wired to the elevator door.
		elevator_switch1.ConnectTo(GameObjects.CircuitFlow.NOT(elevator_switch2));
		elevator_switch2.ConnectTo(GameObjects.CircuitFlow.NOT(elevator_switch1));
		elevator_switch1.ConnectTo(elevator);

		saw_trigger = level.objects.Find<GameObjects.Trigger>("saw_trigger");
		Events.OnEvent(saw_trigger, "change_state", (EventObject owner, object data) => {
			SetupSaws(level, callbacks);
		});
	}
	
	
	/// <summary>
	/// Replaces callbacks.update, so any handler assigned there before stops running. Start
	/// coordinates are read when this runs, and each Vector3 *_pos is a local copy whose other axes
	/// stay at their starting values.
	/// </summary>
	private void SetupSaws(LevelAPI level, ScriptCallbacks callbacks) {
		sawspider = level.objects.Find<GameObjects.Saw>("sawspider");
		var sawspider_start_x = sawspider.transform.position.x;
		var sawspider_pos = sawspider.transform.position;
		
		sawspider2 = level.objects.Find<GameObjects.Saw>("sawspider2");
		var sawspider2_start_y = sawspider2.transform.position.y;
		var sawspider2_pos = sawspider2.transform.position;
		
		sawspider3 = level.objects.Find<GameObjects.Saw>("sawspider3");
		var sawspider3_start_x = sawspider3.transform.position.x;
		var sawspider3_pos = sawspider3.transform.position;
		
		float frames = 0;
		int i = 1;
		
		callbacks.update = () => {
			// i counts update calls and frames is i degrees in radians. Saw 1 swings ±132 on x
			// over 720 calls, saw 2 ±60 on y over 360, saw 3 ±92 on x over 1440; at i = 180,
			// frames = π and saw 1 is at start − sin(π/2)·132 = start − 132.
			frames = i * Mathf.Deg2Rad;
			++i;	
			
			sawspider_pos.x = sawspider_start_x - Mathf.Sin(frames * 0.5f) * 132f;
			sawspider.transform.position = sawspider_pos;
			
			sawspider2_pos.y = sawspider2_start_y + Mathf.Sin(frames * 1f) * 60f;
			sawspider2.transform.position = sawspider2_pos;
			
			sawspider3_pos.x = sawspider3_start_x + Mathf.Sin(frames * 0.25f) * 92f;
			sawspider3.transform.position = sawspider3_pos;
		};
	}
	
	
	private IEnumerator police_cars() {
		// Opens the first garage door, yields repeatedly until police_car1 compares equal to null,
		// then opens the second; this class never reassigns that field, so only the object's own
		// null comparison ends the wait.
		garage_door1.Open();
		while (police_car1 != null) {
			yield return false;
		}
		garage_door2.Open();
	}
}
