/*
 * Sets up a second level on Run. It spawns guards, ninjas and workers, and wires switches,
 * triggers, doors, smelter pumps and flame traps. Handlers and coroutines share state through the
 * fields: worker_schedule turns the smelter switches on and locks them, and the finished_job
 * handlers unlock them, reset their signal and close the pump doors. The circuit 0 elevator switch
 * starts the arena, which sets arena_complete and only then wires that switch to the elevator. The
 * flame trap coroutine runs from setup onward.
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

public class h1m2_script {
    #region Members
    // API arrays
    LevelAPI level;
    ScriptCallbacks callbacks;
    
    /// <summary>
    /// Becomes true only near the end of arena(); the elevator switch handler checks it, so the
    /// arena can start only while it is still false.
    /// </summary>
    bool arena_complete;
    
    // Circuit 0
    Switch c0_elevator_switch1;
    Switch c0_elevator_switch2;
    Door c0_elevator;
    
    Switch c0_smelters_switch;
    Door c0_smelters_door;
    
    Door pump_door1;
    Door pump_door2;
    
    Switch c0_smelter1_switch;
    SmelterPump c0_smelter1;
    
    Switch c0_smelter2_switch;
    SmelterPump c0_smelter2;
    
    // Circuit 1
    Trigger c1_w1_trigger;
    Spawner[] c1_w1_surprise_guards;
    Spawner[] arena_guards_w1;
    Spawner[] arena_guards_w2;
    Spawner[] arena_rewards;
    Door c6_door;

    // Circuit 2
    WorkerController worker1;
    
    // Circuit lava
    Switch c1_door_switch;
    Door c1_door;
    
    // Circuit trap
    FlameTrap flame_trap1;
    FlameTrap flame_trap2;
    FlameTrap flame_trap3;
    FlameTrap flame_trap4;
    Door c2_door2;
    Switch c2_flames_switch;
    
    // Circuit elevator
    Switch c2_elevator_switch1;
    Switch c2_elevator_switch2;
    Door c2_elevator;
    
    // Circuit ninja
    Trigger c2_ninja_trigger;
    Spawner[] c2_ninjas;
    
    // Circuit final
    Switch c2_door_switch;
    Door c2_door;
    
    // Circuit secret
    Trigger secret_exit_trigger;
    Door secret_exit_door;
    #endregion Members
    
    #region Constructor
    public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
        new h1m2_script (level, callbacks);
    }
    #endregion
    
    #region Private Methods
    public h1m2_script(LevelAPI level, ScriptCallbacks callbacks) {
        //Store
        this.level = level;
        this.callbacks = callbacks;
        
        // Play song
        level.Music.Play("levels/hideouts/ironworks_facility");
        
        if (ScriptEnvironment.IsSpeedrunning) {
            level.player.GiveWeapon(WeaponName.Shotgun);
            level.player.GiveWeapon(WeaponName.FLAME_GUN);
        }
        
        // All spawners whose names start with "guard" or "ninja", with the "i" option, are spawned
        // before any wiring.
        level.SpawnAllNow (level.spawners.FindAll (UnityShared.Common.Utils.Regex (@"^guard", "i")));
        level.SpawnAllNow (level.spawners.FindAll (UnityShared.Common.Utils.Regex (@"^ninja", "i")));
        
        // C0
        // Store elevator
        c0_elevator_switch1 = level.objects.Find<Switch>("c0_elevator_switch1");
        c0_elevator_switch2 = level.objects.Find<Switch>("c0_elevator_switch2");
        c0_elevator = level.objects.Find<Door>("c0_elevator");
        // Connect elevator signals
        c0_elevator_switch1.ConnectTo(CircuitFlow.NOT(c0_elevator_switch2));
        c0_elevator_switch2.ConnectTo(CircuitFlow.NOT(c0_elevator_switch1));
        
        // Store smelter door
        c0_smelters_switch = level.objects.Find<Switch>("smelters_switch");
        c0_smelters_door = level.objects.Find<Door>("smelters_door");
        pump_door1 = level.objects.Find<Door>("pump_door1");
        pump_door2 = level.objects.Find<Door>("pump_door2");
        // Connect smelters door signals
        c0_smelters_switch.ConnectTo(c0_smelters_door);
        
        // Store smelter 1
        c0_smelter1_switch = level.objects.Find<Switch>("smelter1_switch");
        c0_smelter1 = level.objects.Find<SmelterPump>("smelter1");
        // Connect smelter 1 signals
        c0_smelter1_switch.ConnectTo(c0_smelter1);
        c0_smelter1_switch.ConnectTo(pump_door1);
        // On job completed
        Events.OnEvent(c0_smelter1, "finished_job", (owner, data) => {
            //Unlock
            c0_smelter1_switch.IsActive = true;
            //Lower gate
            c0_smelter1_switch.UpdateSignal(0);
            pump_door1.Close();
        });
        
        // Store smelter 2
        c0_smelter2_switch = level.objects.Find<Switch>("smelter2_switch");
        c0_smelter2 = level.objects.Find<SmelterPump>("smelter2");
        // Connect smelter 2 signals
        c0_smelter2_switch.ConnectTo(c0_smelter2);
        c0_smelter2_switch.ConnectTo(pump_door2);
        Events.OnEvent(c0_smelter2, "finished_job", (owner, data) => {
            //Unlock
            c0_smelter2_switch.IsActive = true;
            //Lower gate
            c0_smelter2_switch.UpdateSignal(0);
            pump_door2.Close();
        });
        
        // Store wave 1 component
        c1_w1_trigger = level.objects.Find<Trigger>("c1_w1_trigger");
        // The pattern is unanchored and needs a digit, an underscore, at least one more character,
        // then "_c1_w1"; for example "2_guard_c1_w1" matches.
        c1_w1_surprise_guards = level.spawners.FindAll(UnityShared.Common.Utils.Regex(@"[0-9]_.+_c1_w1", "i"));
        c6_door = level.objects.Find<Door>("c6_door");
        
        // C1
        // React to trigger
        Events.OnEvent(c1_w1_trigger, "change_state", (owner, data) => {
            level.RunWave("c1_w1_surprise", c1_w1_surprise());
        });
        
        // Store arena components
        arena_guards_w1 = level.spawners.FindAll("arena_guard_w1");
        arena_guards_w2 = level.spawners.FindAll("arena_guard_w2");
        arena_rewards = level.spawners.FindAll("arena_reward");
        
        // Arena starter
        Events.OnEvent(c0_elevator_switch1, "change_state", (owner, data) => {
            if(!arena_complete){
                level.RunWave("arena", arena());
            }
        });
        
        // C2
        level.SpawnAllNow (level.spawners.FindAll (UnityShared.Common.Utils.Regex (@"^worker", "i")));
        worker1 = level.objects.Find<WorkerController>("worker1");
        // The schedule uses both smelter switches, which are assigned above, so this call must
        // come after those lookups.
        worker1.StartWorkSchedule(worker_schedule());
        
        // Lava
        c1_door_switch = level.objects.Find<Switch>("c1_door_switch");
        c1_door = level.objects.Find<Door>("c1_door");
        
        c1_door_switch.ConnectTo(c1_door);
        
        // Trap
        flame_trap1 = level.objects.Find<FlameTrap>("flame_trap1");
        flame_trap2 = level.objects.Find<FlameTrap>("flame_trap2");
        flame_trap3 = level.objects.Find<FlameTrap>("flame_trap3");
        flame_trap4 = level.objects.Find<FlameTrap>("flame_trap4");
        
        c2_door2 = level.objects.Find<Door>("c2_door2");
        c2_flames_switch = level.objects.Find<Switch>("c2_flames_switch");
        
        // One switch signals all four flame traps and also drives c2_door2 through
        // CircuitFlow.NOT.
        c2_flames_switch.ConnectTo(flame_trap1);
        c2_flames_switch.ConnectTo(flame_trap2);
        c2_flames_switch.ConnectTo(flame_trap3);
        c2_flames_switch.ConnectTo(flame_trap4);
        c2_flames_switch.ConnectTo(CircuitFlow.NOT(c2_door2));
        
        // Run wave
        level.RunWave("flame_trap", flame_wave());
        
        // Elevator
        c2_elevator_switch1 = level.objects.Find<Switch>("c2_elevator_switch");
        c2_elevator_switch2 = level.objects.Find<Switch>("c2_elevator_switch2");
        c2_elevator = level.objects.Find<Door>("c2_elevator");
        
        c2_elevator_switch1.ConnectTo(c2_elevator);
        c2_elevator_switch1.ConnectTo(CircuitFlow.NOT(c2_elevator_switch2));
        c2_elevator_switch2.ConnectTo(CircuitFlow.NOT(c2_elevator_switch1));
        
        // Ninja wave
        c2_ninja_trigger = level.objects.Find<Trigger>("c2_ninja_trigger");
        c2_ninjas = level.spawners.FindAll("c2_ninja");
        // The ninja spawners are shuffled once here, and c2_ninja does not shuffle them again.
        UnityShared.Common.Utils.Shuffle(c2_ninjas);
        
        Events.OnEvent(c2_ninja_trigger, "change_state", (owner, data) => {
            level.RunWave("c2_ninja", c2_ninja());
        });

        // Final
        c2_door_switch = level.objects.Find<Switch>("c2_door_switch");
        c2_door = level.objects.Find<Door>("c2_door");
        
        c2_door_switch.ConnectTo(c2_door);
        
        // SECRET
        // Store trigger
        secret_exit_trigger = level.objects.Find<Trigger>("secret_exit_trigger");
        secret_exit_door = level.objects.Find<Door>("secret_exit_door");
        // Connect trigger
        secret_exit_trigger.ConnectTo(secret_exit_door);
    }
    
    /// <summary>
    /// Runs forever. It walks to smelter 2's switch, works facing left, turns the switch on and
    /// locks it, then waits 7 s, and repeats this for smelter 1 facing right with another 7 s wait.
    /// Each cycle therefore has two walks, two work actions and 14 s of fixed waiting.
    /// </summary>
    IEnumerator worker_schedule() {
        while(true){
            yield return worker1.WalkToPosition(c0_smelter2_switch.transform.position);
            yield return worker1.Work(CharacterDirection.Left);
            // The signal is sent only after Work completes, and the switch then stays inactive
            // until the matching finished_job handler sets IsActive back to true.
            c0_smelter2_switch.UpdateSignal(1);
            c0_smelter2_switch.IsActive = false;

            yield return level.WaitSec(7f);

            yield return worker1.WalkToPosition(c0_smelter1_switch.transform.position);
            yield return worker1.Work(CharacterDirection.Right);
            c0_smelter1_switch.UpdateSignal(1);
            c0_smelter1_switch.IsActive = false;

            yield return level.WaitSec(7f);
        }
    }
    
    IEnumerator c1_w1_surprise() {
        yield return level.WaitSec(1f);
        yield return level.SpawnAllTimed(c1_w1_surprise_guards, 1.5f);
    }
    
    /// <summary>
    /// Runs three waves: w1, then w2, then both groups together. Each wave starts the wave counter
    /// and waits for the wave kills before the next delay, and rewards drop only after wave 2.
    /// </summary>
    IEnumerator arena() {
        //Start
        level.StartArena();
        
        //disable starter
        c0_elevator_switch1.IsActive = false;
        //close arena gate
        c6_door.Close();
        
        //Wave 1
        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(arena_guards_w1);
        yield return level.SpawnAllTimed(arena_guards_w1, 1.5f);
        yield return level.WaitForWaveKills(1f);
        
        yield return level.WaitSec(1.5f);

        //Wave 2
        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(arena_guards_w2);
        yield return level.SpawnAllTimed(arena_guards_w2, 1.5f);
        yield return level.WaitForWaveKills(1f);

        yield return level.WaitSec(0.5f);
        yield return level.SpawnAllTimed(arena_rewards, 0.25f);

        yield return level.WaitSec(1.5f);
        
        //Final wave
        level.StartWaveCounter();
        // Both arrays are shuffled again. All of w1 spawns 1.5 s apart before w2 begins, and a
        // single kill wait covers both groups.
        UnityShared.Common.Utils.Shuffle(arena_guards_w1);
        UnityShared.Common.Utils.Shuffle(arena_guards_w2);
        yield return level.SpawnAllTimed(arena_guards_w1, 1.5f);
        yield return level.SpawnAllTimed(arena_guards_w2, 1.5f);
        yield return level.WaitForWaveKills(1f);

        // The flag is set before the switch signal is reset below, so any change_state raised by
        // that reset finds arena_complete already true.
        arena_complete = true;
        
        //End
        level.EndArena();
        
        //trigger elevator
        c0_elevator_switch1.ConnectTo(c0_elevator);
        c0_elevator_switch1.UpdateSignal(0);
        c0_elevator.Close();
        
        //wait for elavator
        yield return level.WaitSec(4f);
        
        //enable switch
        c0_elevator_switch1.IsActive = true;
    }
    
    IEnumerator c2_ninja() {
        yield return level.WaitSec(1.5f);
        yield return level.SpawnAllTimed(c2_ninjas, 1f);
    }
    
    /// <summary>
    /// Runs forever. It yields false until the switch reads ON, then locks the switch, waits 4 s,
    /// resets the signal to 0, which reaches the four traps and c2_door2, and unlocks the switch.
    /// For example, the switch is hit, the traps get signal 1 for 4 s, and then they get 0 and the
    /// switch can be used again.
    /// </summary>
    IEnumerator flame_wave() {
        while (true) {
            while (!c2_flames_switch.State.IsON()) yield return false;
            c2_flames_switch.IsActive = false;
            yield return level.WaitSec(4f);
            c2_flames_switch.UpdateSignal(0);
            c2_flames_switch.IsActive = true;
        }
    }
    #endregion
}
