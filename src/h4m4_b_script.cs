/*
 * Runs one level: an elevator switch starts a wave coroutine, and a teleport ends the level. The
 * wave spawns mech enemies in two rounds behind doors it opens and closes, adds rewards and
 * guards, and opens trapdoors between rounds. At its end it activates elevator_switch4. That
 * switch sets lava_flowing3, which the per-frame update callback polls to raise the lava with
 * growing speed until the lava's top reaches the lava_stop3 spawner's height.
 */
using UnityEngine;
using Butcher.Core;
using Butcher;
using Butcher.Game.Actors;
using System.Collections.Generic;
using Butcher.Game.Objects;
using UnityShared.Common;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;

public class h4m4_b_script {
    private LevelAPI level;
    private ScriptCallbacks callbacks;
    /// <summary>
    /// Set only by elevator_switch4's handler and read by the update callback each frame; it is
    /// never cleared.
    /// </summary>
    private bool lava_flowing3;
    private Lava lava;
	/// <summary>
	/// Top surface of the lava: its transform y plus half its Height, compared against the stop
	/// spawner's y.
	/// </summary>
	private float lava_position;
    private Door entrance_door3;
    private Spawner[] mechwarrior1;
	/// <summary>
	/// Refilled from scene objects after each spawn, because the spawners yield the objects that
	/// are then sent OnBecameVisible.
	/// </summary>
	private Spawn[] mechs;
    private Door mech_door1;
    private Door[] elevator_trapdoor1;
    private Switch elevator_switch1;
    private Door mech_door2;
    private Door[] elevator_trapdoor2;
    private Door[] elevator_trapdoor3;
    private Switch elevator_switch4;
    private Door elevator;
    private Door[] lava_trapdoor3;
    private Spawner lava_stop3;
    private Spawner[] elevator_guards;
    private Spawner[] elevator_rewards;

    /// <summary>
    /// Entry point; the instance lives on through the handlers and update closure it registers.
    /// </summary>
    public static void Run(LevelAPI level, ScriptCallbacks callbacks){
        new h4m4_b_script(level, callbacks);
    }
    
    public h4m4_b_script(LevelAPI level, ScriptCallbacks callbacks){
        this.level = level;
        this.callbacks = callbacks;

        level.Music.Play("levels/arenas/test_arena");
        level.Music.SetParam("action", 1);

        entrance_door3 = level.objects.Find<Door>("entrance_door3");
        mech_door1 = level.objects.Find<Door>("mech_door1");
        elevator_trapdoor1 = level.objects.FindAll<Door>("elevator_trapdoor1");
        elevator_switch1 = level.objects.Find<Switch>("elevator_switch1");
        
        elevator_switch1.OnEvent("change_state", (owner, data) => {
            level.RunWave("elevator_wave1", elevator_wave1());
        });

        mech_door2 = level.objects.Find<Door>("mech_door2");
        elevator_trapdoor2 = level.objects.FindAll<Door>("elevator_trapdoor2");
        elevator_trapdoor3 = level.objects.FindAll<Door>("elevator_trapdoor3");
        elevator_switch4 = level.objects.Find<Switch>("elevator_switch4");
        elevator = level.objects.Find<Door>("elevator");

        // Links the elevator door to this switch, separately from the change_state handler below,
        // which starts the lava.
        elevator_switch4.ConnectTo(elevator);

        elevator_switch4.OnEvent("change_state", (owner, data) => {
            lava_flowing3 = true;
            mech_door1.Close();
            mech_door2.Close();
        });

        mechwarrior1 = level.spawners.FindAll("mechwarrior1");
		elevator_guards = level.spawners.FindAll("elevator_guard");
		elevator_rewards = level.spawners.FindAll("elevator_reward");

        lava = level.objects.Find<Lava>("lava");
        lava_stop3 = level.spawners.Find("lava_stop3");
        lava_trapdoor3 = level.objects.FindAll<Door>("lava_trapdoor3");

		// Captured by the update closure; it grows by 0.0075 on each call that moves the lava, and
		// the step is a quarter of it. The first move is 0, then 0.001875, 0.00375 and so on, so
		// after 100 moves the lava has risen 0.001875 * 4950 = 9.28125 units.
		float speed_up = 0;
        callbacks.update = () => {
			if (lava_flowing3){
                lava_position = lava.transform.position.y + (lava.Height / 2);
                // Once the top reaches the stop height, movement and speed growth both halt, but
                // the flag stays set.
                if (lava_position < lava_stop3.transform.position.y){
					lava.transform.position += Vector3.up * (1 / 4f) * speed_up;
					speed_up += 0.0075f;
				}
			}
        };

        level.objects.Find<Teleport>("teleport").OnEvent("teleport_end", (owner, data) => {
            // Progress is saved before the next level loads.
            Butcher.Game.SaveGame.saveData.CompleteHideout("volcano");
            level.NextLevel("gate1");
        });
        
    }

    /// <summary>
    /// Two mech rounds. Each round spawns, waits 3 s, opens the mech doors, wakes the mechs and
    /// waits for their deaths. Between rounds come rewards, guards and the first trapdoors. After
    /// round two the remaining trapdoors open and the lava switch is enabled.
    /// </summary>
    private System.Collections.IEnumerator elevator_wave1(){
        level.Music.SetParam("action", 2);
		entrance_door3.Close();
        yield return level.SpawnAllTimed(mechwarrior1, 0.1f);
        yield return level.WaitSec(3);
        mech_door1.Open();
        mech_door2.Open();
		mechs = level.objects.FindAll("mechwarrior1");
        for (int i = 0; i < mechs.Length; i++){
			if (mechs[i] != null){
				// Calls the mechs' OnBecameVisible handlers directly, as though they had come into
				// view.
				mechs[i].SendMessage("OnBecameVisible");
			}
		}
        // A fresh lookup, so it waits on whatever mechwarrior1 objects exist now.
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior1"));
        yield return level.WaitSec(1);
        mech_door1.Close();
        mech_door2.Close();

        yield return level.SpawnAllTimed(elevator_rewards, 0.2f);
        
        // The guard order is reshuffled before each of the two guard spawns.
        Utils.Shuffle(elevator_guards);
        yield return level.SpawnAllTimed(elevator_guards, 1);
        
        for (int i = 0; i < elevator_trapdoor1.Length; i++){
            elevator_trapdoor1[i].Open();
        }

        yield return level.WaitSec(1);
        
        yield return level.SpawnAllTimed(mechwarrior1, 0.1f);
        yield return level.WaitSec(3);
        
        mech_door1.Open();
        mech_door2.Open();
        mechs = level.objects.FindAll("mechwarrior1");
        for (int i = 0; i < mechs.Length; i++){
			if (mechs[i] != null){
				mechs[i].SendMessage("OnBecameVisible");	
			}
		}

        Utils.Shuffle(elevator_guards);
        yield return level.SpawnAllTimed(elevator_guards, 1);

        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior1"));
        yield return level.WaitSec(1);

        // elevator_trapdoor3 is indexed with elevator_trapdoor2's length, so it needs at least
        // that many entries.
        for (int i = 0; i < elevator_trapdoor2.Length; i++){
            elevator_trapdoor2[i].Open();
            elevator_trapdoor3[i].Open();
        }

        // elevator_switch4 is enabled only here, so the lava cannot start before both rounds are
        // cleared.
        elevator_switch4.IsActive = true;

        for (int i = 0; i < lava_trapdoor3.Length; i++){
            lava_trapdoor3[i].Open();
        }
    }
}
