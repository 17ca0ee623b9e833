/*
 * Sets up one level when Run is called. It hands out the speedrun weapons, plays music, spawns
 * pre-placed enemies, and wires the switches, triggers and doors of each circuit. The constructor
 * finds every object by name, links them with ConnectTo and registers change_state handlers. Those
 * handlers capture the instance and pass the c1_w1 and c2_w1 coroutines to level.RunWave, which
 * scripts the guard waves and the reward drops after them.
 */
using UnityEngine;
using System.Collections;
using UnityShared.Common.Scripting;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Objects;
using Butcher.Game.AI;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Assets.Scripts.Utility;
using Extensions = System.Linq.Enumerable;

public class h1m1_script {
    #region Members
    // API arrays
    LevelAPI level;
    ScriptCallbacks callbacks;
    
    // Circuit static (always exists in a level)
    Switch c0_switch1;
    Door c0_door;
    
    // Circuit 1
    Door c1_naughty_door;
    Door c1_naughty_door2;
    Switch c1_wave_switch;
    Trigger c1_naughty_trigger;
    Trigger c1_naughty_cancel_trigger;
    Door c1_wave_door;
    Spawner[] c1_w1_guards_spawners;
    Spawner[] c1_w1_rewards;
    
    // Circuit 2
    Switch c2_trap_door_switch;
    Door c2_trap_door1;
    Door c2_trap_door2;
    Door c2_elevator;
    Switch c2_elevator_switch1;
    Switch c2_elevator_switch2;
    Door c2_block_door;
    Trigger c2_block_trigger;
    Spawner[] c2_w1_guards_spawners;
    Spawner[] c2_w2_guards_spawners;
    Spawner[] c2_w1_rewards;
    
    // Secret circuit
    Trigger secret_trigger;
    Door secret_door;
    #endregion Members
    
    #region Constructor
    /// <summary>
    /// Run keeps no reference to the new instance; the constructor does all the setup, and the
    /// instance's fields are used later through the handler closures.
    /// </summary>
    public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
        new h1m1_script (level, callbacks);
    }
    #endregion
    
    #region Private Methods
    public h1m1_script(LevelAPI level, ScriptCallbacks callbacks) {
        //Store
        this.level = level;
        this.callbacks = callbacks;
        
        // Cheat
        if (ScriptEnvironment.IsSpeedrunning) {
            level.player.GiveWeapon(WeaponName.Shotgun);
            level.player.GiveWeapon(WeaponName.FLAME_GUN);
        }
        
        // Play song
        level.Music.Play("levels/hideouts/ironworks_facility");

        // C0
        level.SpawnAllNow (level.spawners.FindAll (UnityShared.Common.Utils.Regex (@"^vulture", "i")));
        // Store door
        c0_switch1 = level.objects.Find<Switch>("c0_door_switch1");
        c0_door = level.objects.Find<Door>("c0_door");
        // Connect signals
        c0_switch1.ConnectTo(c0_door);
        
        // C1
        // Store door
        c1_naughty_door = level.objects.Find<Door>("c1_naughty_door");
        c1_naughty_door2 = level.objects.Find<Door>("c1_naughty_door2");
        c1_wave_switch = level.objects.Find<Switch>("c1_wave_switch");
        c1_naughty_trigger = level.objects.Find<Trigger>("c1_naughty_trigger");
        c1_naughty_cancel_trigger = level.objects.Find<Trigger>("c1_naughty_cancel_trigger");
        c1_wave_door = level.objects.Find<Door>("c1_wave_door");
        // Store spawners
        c1_w1_guards_spawners = level.spawners.FindAll("c1_w1_guard");
        c1_w1_rewards = level.spawners.FindAll("c1_w1_reward");
        // Connect signals
        c1_naughty_trigger.ConnectTo(CircuitFlow.NOT(c1_naughty_door));
        c1_naughty_trigger.ConnectTo(CircuitFlow.NOT(c1_naughty_door2));
        c1_naughty_cancel_trigger.ConnectTo(c1_naughty_door);
        c1_naughty_cancel_trigger.ConnectTo(c1_naughty_door2);
        // Each change_state on the wave switch starts c1_w1 under the wave name "c1_w1"; the
        // handler does not look at the switch's new state.
        Events.OnEvent(c1_wave_switch, "change_state", (owner, data) => {
            level.RunWave("c1_w1", c1_w1());
        });
        
        // C2
        // Store door
        c2_trap_door_switch = level.objects.Find<Switch>("c2_trap_door_switch");
        c2_trap_door1 = level.objects.Find<Door>("c2_trap_door1");
        c2_trap_door2 = level.objects.Find<Door>("c2_trap_door2");
        c2_elevator = level.objects.Find<Door>("c2_elevator");
        c2_elevator_switch1 = level.objects.Find<Switch>("c2_elevator_switch1");
        c2_elevator_switch2 = level.objects.Find<Switch>("c2_elevator_switch2");
        c2_block_door = level.objects.Find<Door>("c2_block_door");
        c2_block_trigger = level.objects.Find<Trigger>("c2_block_trigger");
        // Connect signals
        c2_elevator_switch1.ConnectTo(CircuitFlow.NOT(c2_elevator_switch2));
        c2_elevator_switch2.ConnectTo(CircuitFlow.NOT(c2_elevator_switch1));
        c2_elevator_switch1.ConnectTo(c2_elevator);
        c2_block_trigger.ConnectTo(CircuitFlow.NOT(c2_block_door));
        // Store spawners
        c2_w1_guards_spawners = level.spawners.FindAll(UnityShared.Common.Utils.Regex(@"^c2_w1_guard", "i"));
        c2_w2_guards_spawners = level.spawners.FindAll(UnityShared.Common.Utils.Regex(@"^c2_w2_guard", "i"));
        c2_w1_rewards = level.spawners.FindAll("c2_w1_reward");
        
        // React to trigger
        Events.OnEvent(c2_block_trigger, "change_state", (owner, data) => {
            level.RunWave("c2_w1", c2_w1());
        });
        // Hitting the trap door switch opens both trap doors and activates elevator switch 2;
        // nothing else in this file sets that switch's IsActive.
        Events.OnEvent(c2_trap_door_switch, "change_state", (owner, data) => {
            c2_trap_door1.Open();
            c2_trap_door2.Open();
            //unlock elevator switch
            c2_elevator_switch2.IsActive = true;
        });
        
        // Generic guard
        level.SpawnAllNow(level.spawners.FindAll(UnityShared.Common.Utils.Regex(@"^guard", "i")));
        
        // Store door
        secret_trigger = level.objects.Find<Trigger>("secret_trigger");
        secret_door = level.objects.Find<Door>("secret_door");
        // React to trigger
        Events.OnEvent(secret_trigger, "change_state", (owner, data) => {
            secret_door.Open();
        });
    }
    
    /// <summary>
    /// Opens the wave door, waits 2 s, starts the wave counter, spawns the c1 guards 0.5 s apart,
    /// waits for the wave kills and then 1 s more, and finally drops the rewards 0.25 s apart. Each
    /// step yields, so it runs only after the one before.
    /// </summary>
    IEnumerator c1_w1() {
        c1_wave_door.Open();
        yield return level.WaitSec(2f);
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(c1_w1_guards_spawners, 0.5f);
        yield return level.WaitForWaveKills(1f);
        yield return level.WaitSec(1f);
        yield return level.SpawnAllTimed(c1_w1_rewards, 0.25f);
    }
    
    /// <summary>
    /// Same sequence as c1_w1 but with no door: a 1 s delay, guards 1 s apart, a kill wait with 0.8
    /// instead of 1, then rewards 0.25 s apart.
    /// </summary>
    IEnumerator c2_w1() {
        yield return level.WaitSec(1f);
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(c2_w1_guards_spawners, 1f);
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1f);
        yield return level.SpawnAllTimed(c2_w1_rewards, 0.25f);
    }
    #endregion
}
