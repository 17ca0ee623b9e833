/*
 * Scripts one level's events: the constructor looks up named doors, switches, lamps, triggers and
 * spawners through the LevelAPI and registers handlers for their "change_state" events. Each
 * handler either acts at once or starts a coroutine through level.RunWave, and those coroutines
 * pace their steps with level.WaitSec and level.SpawnAllTimed. Fields hold the looked-up objects
 * so that handlers and coroutines can reach them later. A few flags carry state between handlers:
 * two for the stage-4 switches, one for the first elevator's descent, and three local flags for
 * the lava elevators.
 */
using System.Collections.Generic;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using UnityEngine;
using Door = Butcher.Game.Objects.Door;
using Switch = Butcher.Game.Objects.Switch;
using Lamp = Butcher.Game.Objects.Lamp;
using Butcher.Game.AI;
using Butcher.Game.Actors;
using Trigger = Butcher.Game.Objects.Trigger;
using UnityShared.Common;
using Butcher.Game.Objects;
using System.Collections;
using SteamworksWrapper;

/// <summary>
/// Each call to Run builds a separate instance, and the handler lambdas capture that instance's
/// fields.
/// </summary>
public class h1m4_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;

    /// <summary>
    /// Guards spawned as soon as the level loads, unlike the jetpack spawners, which spawn only
    /// when their waves run.
    /// </summary>
    Spawner[] guards;

    Switch elevator_switch_stage2;
    Switch elevator_switch;
    Switch elevator_switch_stage3;

    Switch elevator_switch_stage4b;
    Switch elevator_switch_stage4a;

    Vector3 elevator_stop1;
    Vector3 elevator_stop2;
    Vector3 elevator_stop3;
    Vector3 elevator_stop4;
    Door elevator;
    Transform elevator_transform;
    Lamp elevator1_lamp1;
    Switch elevator_trigger_stage2;
    Door secret_vent_door;
    Trigger elevator_trigger_stage3_secret;


    Lamp elevator1_lamp2;
    Switch elevator_trigger_stage3;
    Switch elevator_trigger_stage4;

    /// <summary>
    /// These two flags are set by the two stage-4 switches. Only when both are true is the stage-4
    /// trigger enabled, its lamps lit and the c4 wave started.
    /// </summary>
    bool switch_a_active = false;
    bool switch_b_active = false;

    Lamp elevator1_lamp3;
    Lamp elevator1_lamp4;

    Trigger door_trigger;
    Door door1a;
    Door door2a;

    Trigger door_trigger2;
    Door door3a;
    Door door3b;
    Door door3c;
    Door door3d;

    Trigger elevator2_door_trigger;
    Switch elevator2_switch;

    Door elevator2;
    Door[] ninja_trapdoor;
    Vector3 elevator2_stop1;

    Spawner[] jetpack_guards;
    Trigger jetpack_guards_trigger;
    Trigger bulldozer_trigger2;
    Door[] bulldozer2;
    Trigger bulldozer_trigger3;
    Door[] bulldozer3;
    Trigger flame_trap_trigger2;
    FlameTrap[] flame_traps2;
    Trigger bulldozer_trigger4;
    Door[] bulldozer4;
    Lamp bulldozer_alarm;
    Vector3 elevator2_stop2;
    Trigger ninja_trapdoor_trigger2;
    Door[] ninja_trapdoor2;
    Door ninja_bulldozer;
    SmelterPump smelter1;
    SmelterPump smelter2;
    Trigger lava_elevator_trigger1;
    Door lava_elevator1;
    Trigger lava_elevator_trigger2;
    Door lava_elevator2;

    Door lava_elevator3;
    Trigger lava_elevator_trigger3;

    Door elevator3_door1;
    Door elevator3_door2;

    Trigger elevator3_trigger;
    Door elevator3;
    Door elevator3b;
    Vector3 elevator3_stop1;
    Door elevator3_door3;
    Door elevator3_door4;
    Switch elevator3b_switch1;
    Spawner[] final_guards_spawners;
    Spawn[] final_guards;
    Trigger elevator3_stop_trigger;

    Switch blue_switch;
    WorkerController bulldozer4_worker;
    Teleport teleport;

    Spawner[] jetpacks_stage2;
    Spawner[] jetpacks_stage3;
    Spawner[] jetpacks_stage4;

    Spawner[] jetpacks_mid_chamber;

    /// <summary>
    /// Shared by the secret trigger and the stage-3 trigger, so only the first of them to fire
    /// opens the elevator. Nothing here sets it back to false after the constructor.
    /// </summary>
    bool elevator_sent_down = false;

    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        // The instance is not returned; everything it does afterwards runs through the handlers
        // its constructor registers.
        new h1m4_script(level, callbacks);
    }

    

    public h1m4_script(LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;
        level.Music.Play("levels/hideouts/lava_action");
		
		// In a speedrun the player gets these three weapons at the start.
		if(ScriptEnvironment.IsSpeedrunning)
		{
			level.player.GiveWeapon(WeaponName.Sniper);
			level.player.GiveWeapon(WeaponName.Rifle);
			level.player.GiveWeapon(WeaponName.Crossbow);
		}

        guards = level.spawners.FindAll("guard");
        level.SpawnAllNow(guards);

        elevator_switch = level.objects.Find<Switch>("elevator_switch");
        elevator_switch_stage2 = level.objects.Find<Switch>("elevator_switch_stage2");
		jetpacks_stage2 = level.spawners.FindAll("c2_jetpack_guard");
       

        elevator_switch_stage3 = level.objects.Find<Switch>("elevator_switch_stage3");
        jetpacks_stage3 = level.spawners.FindAll("c3_jetpack_guard");

        elevator_switch_stage4a = level.objects.Find<Switch>("elevator_switch_stage4a");
        elevator_switch_stage4b = level.objects.Find<Switch>("elevator_switch_stage4b");
        jetpacks_stage4 = level.spawners.FindAll("c4_jetpack_guard");

        // Stop positions come from spawner transforms. Only x and y are used later, when the
        // Vector2 stops are built, so z is dropped.
        elevator_stop1 = level.spawners.Find("elevator_stop1").transform.position;
        elevator_stop2 = level.spawners.Find("elevator_stop2").transform.position;
        elevator_stop3 = level.spawners.Find("elevator_stop3").transform.position;
        elevator_stop4 = level.spawners.Find("elevator_stop4").transform.position;

        

        elevator = level.objects.Find<Door>("elevator");
        elevator_transform = elevator.transform;
        elevator_switch.ConnectTo(elevator);

        // The stops are handed to the door in the order stop1 to stop4; reordering these calls
        // changes the order the elevator receives them.
        elevator.SetNextStop(new Vector2(elevator_stop1.x, elevator_stop1.y));
        elevator.SetNextStop(new Vector2(elevator_stop2.x, elevator_stop2.y));
        elevator.SetNextStop(new Vector2(elevator_stop3.x, elevator_stop3.y));
        elevator.SetNextStop(new Vector2(elevator_stop4.x, elevator_stop4.y));

        elevator1_lamp1 = level.objects.Find<Lamp>("elevator1_lamp1");
        // Each stage lamp starts at signal 0 and is set to 1 when its stage is unlocked.
        elevator1_lamp1.UpdateSignal(0);
        elevator_trigger_stage2 = level.objects.Find<Switch>("elevator_trigger_stage2");
        elevator_trigger_stage2.ConnectTo(elevator);
        elevator_sent_down = false;
        
        // Unlocking stage 2 enables its elevator trigger, lights the first lamp and starts the
        // stage-2 jetpack wave.
        Events.OnEvent(elevator_switch_stage2, "change_state", (owner, data) =>
        {
            elevator_trigger_stage2.IsActive = true;
            elevator1_lamp1.UpdateSignal(1);
            level.RunWave("c2_jetpacks", c2_jetpacks_wave());
            
        });

        secret_vent_door = level.objects.Find<Door>("secret_vent_door");
        elevator_trigger_stage3_secret = level.objects.Find<Trigger>("elevator_trigger_stage3_secret");
        // The secret trigger and the stage-3 trigger share the elevator_sent_down guard. Whichever
        // fires first opens the elevator, and the other then does nothing.
        Events.OnEvent(elevator_trigger_stage3_secret, "change_state", (owner, data) =>
        {
            if(!elevator_sent_down)
            {
                elevator.Open();
                elevator_sent_down = true;
            }
        });


        
        
        elevator1_lamp2 = level.objects.Find<Lamp>("elevator1_lamp2");
        elevator1_lamp2.UpdateSignal(0);
        elevator_trigger_stage3 = level.objects.Find<Switch>("elevator_trigger_stage3");
        // The stage-3 trigger is not connected to the elevator with ConnectTo like the stage-2 and
        // stage-4 triggers; this handler opens the elevator directly.
        Events.OnEvent(elevator_trigger_stage3, "change_state", (owner, data) =>
        {
            if(!elevator_sent_down)
            {
                elevator.Open();
                elevator_sent_down = true;
            }
        });
        // The stage-3 switch also opens the secret vent door, so the secret route becomes
        // reachable at the same moment as the normal one.
        Events.OnEvent(elevator_switch_stage3, "change_state", (owner, data) =>
        {
            elevator_trigger_stage3.IsActive = true;
            elevator1_lamp2.UpdateSignal(1);
            secret_vent_door.Open();
            level.RunWave("c3_jetpacks", c3_jetpacks_wave());
            
        });

        elevator_trigger_stage4 = level.objects.Find<Switch>("elevator_trigger_stage4");
        elevator_trigger_stage4.ConnectTo(elevator);
        switch_a_active = false;
        switch_b_active = false;
        elevator1_lamp3 = level.objects.Find<Lamp>("elevator1_lamp3");
        elevator1_lamp3.UpdateSignal(0);
        elevator1_lamp4 = level.objects.Find<Lamp>("elevator1_lamp4");
        elevator1_lamp4.UpdateSignal(0);
        // A local action shared by both stage-4 handlers. For example, if switch a fires first, a
        // is true and b false, so nothing happens; when switch b fires, both are true and the
        // trigger is enabled with lamps 3 and 4 lit.
        System.Action elevator_trigger_stage4_activate = () =>
        {
            if (switch_a_active && switch_b_active)
            {
                elevator_trigger_stage4.IsActive = true;
                elevator1_lamp3.UpdateSignal(1);
                elevator1_lamp4.UpdateSignal(1);
            }
        };
        Events.OnEvent(elevator_switch_stage4a, "change_state", (owner, data) =>
        {
            switch_a_active = true;
            elevator_trigger_stage4_activate();
            // The same both-flags test as the action, repeated here to start the c4 wave only once
            // both switches have been used.
            if(switch_a_active && switch_b_active)
            {
                level.RunWave("c4_jetpacks", c4_jetpacks_wave());
            }
        });

        Events.OnEvent(elevator_switch_stage4b, "change_state", (owner, data) =>
        {
            switch_b_active = true;
            elevator_trigger_stage4_activate();
            if (switch_a_active && switch_b_active)
            {
                level.RunWave("c4_jetpacks", c4_jetpacks_wave());
            }
        });
        door_trigger = level.objects.Find<Trigger>("door_trigger");
        door1a = level.objects.Find<Door>("door1a");
        door2a = level.objects.Find<Door>("door2a");

        // Each door trigger opens its group of doors every time it changes state.
        Events.OnEvent(door_trigger, "change_state", (owner, data) =>
        {
            door1a.Open();
            door2a.Open();
        });

        door_trigger2 = level.objects.Find<Trigger>("door_trigger2");
        door3a = level.objects.Find<Door>("door3a");
        door3b = level.objects.Find<Door>("door3b");
        door3c = level.objects.Find<Door>("door3c");
        door3d = level.objects.Find<Door>("door3d");
        Events.OnEvent(door_trigger2, "change_state", (owner, data) =>
        {
            door3a.Open();
            door3b.Open();
            door3c.Open();
            door3d.Open();
        });

        elevator2_switch = level.objects.Find<Switch>("elevator2_switch");

        // These are locals rather than fields; after the constructor they are reachable only
        // through the lambdas that capture them.
        var elevator2_main_switch = level.objects.Find<Switch>("elevator2_main_switch");
        var elevator2_lamp = level.objects.Find<Lamp>("elevator2_lamp");
        elevator2_lamp.UpdateSignal(0);
        var mid_chamber_jetpack_trigger = level.objects.Find<Trigger>("mid_chamber_jetpack_trigger");
        jetpacks_mid_chamber = level.spawners.FindAll("mid_chamber_jetpack_guard");
        
            
        

        elevator2 = level.objects.Find<Door>("elevator2");
        ninja_trapdoor = level.objects.FindAll<Door>("ninja_trapdoor");
        elevator2_stop1 = level.spawners.Find("elevator2_stop1").transform.position;
        elevator2_stop2 = level.spawners.Find("elevator2_stop2").transform.position;

        elevator2.SetNextStop(new Vector2(elevator2_stop1.x, elevator2_stop1.y));
        elevator2.SetNextStop(new Vector2(elevator2_stop2.x, elevator2_stop2.y));

        // The main switch drives the lamp, not the elevator. Elevator2 moves when elevator2_switch
        // fires, which the main switch enables, or at the end of bulldozer4_wave.
        elevator2_main_switch.ConnectTo(elevator2_lamp);

        Events.OnEvent(mid_chamber_jetpack_trigger, "change_state", (owner, data) =>
        {
            level.RunWave("mid_chamber_jetpacks", mid_chamber_jetpacks_wave());
        });

        // The main switch enables the elevator2 switch and drops the ninjas through the trapdoors.
        Events.OnEvent(elevator2_main_switch, "change_state", (owner, data) =>
        {
            elevator2_switch.IsActive = true;
            level.RunWave("ninja_wave", ninja_wave());
        });

        Events.OnEvent(elevator2_switch, "change_state", (owner, data) =>
        {
            elevator2.Open();
        });

        jetpack_guards = level.spawners.FindAll("jetpack_guard");
        jetpack_guards_trigger = level.objects.Find<Trigger>("jetpack_guards_trigger");

        Events.OnEvent(jetpack_guards_trigger, "change_state", (owner, data) =>
        {
            level.RunWave("jetpack_guards", jetpack_guards_wave());
        });

        bulldozer_trigger2 = level.objects.Find<Trigger>("bulldozer_trigger2");
        bulldozer2 = level.objects.FindAll<Door>("bulldozer2");

        Events.OnEvent(bulldozer_trigger2, "change_state", (owner, data) =>
        {
            // Halves elevator2's opening speed. bulldozer4_wave sets it back to 1 before opening
            // elevator2.
            elevator2.OpeningSpeed = 0.5f;
            level.RunWave("bulldozer2", bulldozer2_wave());
        });

        bulldozer_trigger3 = level.objects.Find<Trigger>("bulldozer_trigger3");
        bulldozer3 = level.objects.FindAll<Door>("bulldozer3");

        Events.OnEvent(bulldozer_trigger3, "change_state", (owner, data) =>
        {
            level.RunWave("bulldozer3", bulldozer3_wave());
        });

        flame_trap_trigger2 = level.objects.Find<Trigger>("flame_trap_trigger2");
        // The flame traps are looked up as "flamer2", a name that differs from the trigger's.
        flame_traps2 = level.objects.FindAll<FlameTrap>("flamer2");

        Events.OnEvent(flame_trap_trigger2, "change_state", (owner, data) =>
        {
            level.RunWave("flame_traps2", flame_traps2_wave());
        });

        bulldozer_trigger4 = level.objects.Find<Trigger>("bulldozer_trigger4");
        bulldozer4 = level.objects.FindAll<Door>("bulldozer4");
        bulldozer_alarm = level.objects.Find<Lamp>("bulldozer_alarm");
        bulldozer4_worker = level.objects.Find<WorkerController>("bulldozer4_worker");
        // The alarm starts off; bulldozer4_wave sets it to 1 while the bulldozers run and back to
        // 0 afterwards.
        bulldozer_alarm.UpdateSignal(0);
        
        Events.OnEvent(bulldozer_trigger4, "change_state", (owner, data) =>
        {
            level.RunWave("bulldozer4", bulldozer4_wave());
        });

        ninja_trapdoor_trigger2 = level.objects.Find<Trigger>("ninja_trapdoor_trigger2");
        ninja_trapdoor2 = level.objects.FindAll<Door>("ninja_trapdoor2");
        ninja_bulldozer = level.objects.Find<Door>("ninja_bulldozer");
        Events.OnEvent(ninja_trapdoor_trigger2, "change_state", (owner, data) =>
        {
            level.RunWave("ninja_trapdoor2", ninja_trapdoor2_wave());
        });

        smelter1 = level.objects.Find<SmelterPump>("smelter1");
        smelter2 = level.objects.Find<SmelterPump>("smelter2");
        // These locals are captured by the lava trigger handlers and by the reset handler, which
        // is how the two sides share them.
        bool lava1_elevator_activated = false;
        bool lava2_elevator_activated = false;
        bool lava3_elevator_activated = false;

        lava_elevator_trigger1 = level.objects.Find<Trigger>("lava_elevator_trigger1");
        lava_elevator1 = level.objects.Find<Door>("lava_elevator1");

        lava_elevator_trigger2 = level.objects.Find<Trigger>("lava_elevator_trigger2");
        lava_elevator2 = level.objects.Find<Door>("lava_elevator2");

        lava_elevator_trigger3 = level.objects.Find<Trigger>("lava_elevator_trigger3");
        lava_elevator3 = level.objects.Find<Door>("lava_elevator3");

        var lava_elevator_reset_trigger = level.objects.Find<Trigger>("lava_elevator_reset_trigger");

        // Each lava trigger opens its elevator only once until the reset trigger fires. Triggers 1
        // and 2 also signal smelter1 and smelter2; trigger 3 drives no smelter.
        Events.OnEvent(lava_elevator_trigger1, "change_state", (owner, data) =>
        {
            // Logs the flag before it is tested, so repeated trigger events show up in the log.
            Debug.Log("1: " + lava1_elevator_activated);
            if(!lava1_elevator_activated)
            {
                lava_elevator1.Open();
                smelter1.UpdateSignal(1);
                lava1_elevator_activated = true;
            }
           

        });
        Events.OnEvent(lava_elevator_trigger2, "change_state", (owner, data) =>
        {
            Debug.Log("2: " + lava2_elevator_activated);
            if(!lava2_elevator_activated)
            {
                lava_elevator2.Open();
                smelter2.UpdateSignal(1);
                lava2_elevator_activated = true;
            }
        });

        Events.OnEvent(lava_elevator_trigger3, "change_state", (owner, data) =>
        {
            Debug.Log("3: " + lava3_elevator_activated);
            if(!lava3_elevator_activated)
            {
                lava_elevator3.Open();
                lava3_elevator_activated = true;
            }
        });

       


        // Closes all three lava elevators and clears their flags, so the next trigger event can
        // open each one again.
        Events.OnEvent(lava_elevator_reset_trigger, "change_state", (owner, data) =>
        {
            lava_elevator1.Close();
            lava1_elevator_activated = false;

            lava_elevator2.Close();
            lava2_elevator_activated = false;

            lava_elevator3.Close();
            lava3_elevator_activated = false;
        });


        elevator3_door1 = level.objects.Find<Door>("elevator3_door1");
        elevator3_door2 = level.objects.Find<Door>("elevator3_door2");
        
        // A second handler on lava_elevator_trigger3. Unlike the first, the lava3 flag does not
        // gate it, so it opens the elevator3 doors on every event.
        Events.OnEvent(lava_elevator_trigger3, "change_state", (owner, data) =>
        {
            elevator3_door1.Open();
            elevator3_door2.Open();
        });

        elevator3_trigger = level.objects.Find<Trigger>("elevator3_trigger");
        elevator3 = level.objects.Find<Door>("elevator3");
        elevator3b = level.objects.Find<Door>("elevator3b");
        elevator3_stop1 = level.spawners.Find("elevator3_stop1").transform.position;
        // Elevator3 gets only one stop.
        elevator3.SetNextStop(new Vector2(elevator3_stop1.x, elevator3_stop1.y));

        elevator3_door3 = level.objects.Find<Door>("elevator3_door3");
        elevator3_door4 = level.objects.Find<Door>("elevator3_door4");


        elevator3b_switch1 = level.objects.Find<Switch>("elevator3b_switch1");
        elevator3b_switch1.ConnectTo(elevator3b);
        final_guards_spawners = level.spawners.FindAll("final_guard");
        // The final guards spawn at load. Their Spawn objects are then found under the same name
        // so final_elevator_wave can address them.
        level.SpawnAllNow(final_guards_spawners);
        final_guards = level.objects.FindAll("final_guard");

        // This handler uses OnceEvent, unlike every other handler registered here.
        Events.OnceEvent(elevator3b_switch1, "change_state", (owner, data) =>
        {
            level.RunWave("final_elevator", final_elevator_wave());
        });

        // Runs elevator3_wave, which shuts doors 1 and 2 before moving elevator3.
        Events.OnEvent(elevator3_trigger, "change_state", (owner, data) =>
        {
            level.RunWave("elevator3", elevator3_wave());
        });

        elevator3_stop_trigger = level.objects.Find<Trigger>("elevator3_stop_trigger");
        // Opens the last two elevator3 doors when the elevator reaches this trigger.
        Events.OnEvent(elevator3_stop_trigger, "change_state", (owner, data) =>
        {
            elevator3_door3.Open();
            elevator3_door4.Open();
        });

        teleport = level.objects.Find<Teleport>("teleport");
        var final_lights = level.lights.FindAll("final_light");
        var final_lava = level.spawners.FindAll("final_lava");
        var final_lava_streams = level.spawners.FindAll("final_lava_stream");
        

        // The final lights start off and are turned on only by the teleport kill event below.
        for (int i = 0; i< final_lights.Length; i++)
        {
            final_lights[i].IsOn = false;
        }

        // On the teleport kill event the final lights turn on and the lava and lava-stream
        // spawners spawn. The achievement is unlocked through the Steam user stats, and the shared
        // explosive-ending coroutine runs with this level's two names.
        Events.OnEvent(teleport, "teleport_player_kill", (owner, data) =>
        {
            for(int i = 0; i < final_lights.Length; i++)
            {
                final_lights[i].IsOn = true; 
            }

            for(int i = 0; i < final_lava.Length; i++)
            {
                final_lava[i].SpawnNow();
            }

            for (int i = 0; i < final_lava_streams.Length; i++)
            {
                final_lava_streams[i].SpawnNow();
            }

            Steam.UserStats.UnlockAchievement("ironworks_clear");
            level.RunWave("explosive ending", Common.ExplosiveEnding(level, "ironworks", "gate1"));




        });


    }

    /// <summary>
    /// Waits half a second, shuffles the spawners so the spawn order varies between runs, then
    /// spawns them with 0.5 as the timing argument.
    /// </summary>
    IEnumerator mid_chamber_jetpacks_wave()
    {
        yield return level.WaitSec(0.5f);
        Utils.Shuffle(jetpacks_mid_chamber);
        yield return level.SpawnAllTimed(jetpacks_mid_chamber, 0.5f);
    }

    /// <summary>
    /// The stage-4 wave has the shortest timings of the staged waves: a 0.2 s delay and a 0.2
    /// timing argument.
    /// </summary>
    IEnumerator c4_jetpacks_wave()
    {
        yield return level.WaitSec(0.2f);
        Utils.Shuffle(jetpacks_stage4);
        yield return level.SpawnAllTimed(jetpacks_stage4, 0.2f);
    }

    /// <summary>
    /// Stage 3 and stage 2 use the same timings: a 1 s delay, then spawns with a 0.5 timing
    /// argument.
    /// </summary>
    IEnumerator c3_jetpacks_wave()
    {
        yield return level.WaitSec(1f);
        Utils.Shuffle(jetpacks_stage3);
        yield return level.SpawnAllTimed(jetpacks_stage3, 0.5f);
    }

    

    IEnumerator c2_jetpacks_wave()
    {
        yield return level.WaitSec(1f);
        Utils.Shuffle(jetpacks_stage2);
        yield return level.SpawnAllTimed(jetpacks_stage2, 0.5f);
    }

    /// <summary>
    /// Opens the trapdoors in pairs from the highest index down, 0.2 s apart. This assumes at least
    /// 8 doors named ninja_trapdoor, and the order depends on how FindAll orders them.
    /// </summary>
    IEnumerator ninja_wave()
    {
        // With fewer than eight doors this index throws an IndexOutOfRangeException before any
        // door opens. The four pairs, each followed by a 0.2 s wait, make the wave last about 0.8
        // s.
        ninja_trapdoor[7].Open();
        ninja_trapdoor[6].Open();
        yield return level.WaitSec(0.2f);
        ninja_trapdoor[5].Open();
        ninja_trapdoor[4].Open();
        yield return level.WaitSec(0.2f);
        ninja_trapdoor[3].Open();
        ninja_trapdoor[2].Open();
        yield return level.WaitSec(0.2f);
        ninja_trapdoor[1].Open();
        ninja_trapdoor[0].Open();
        yield return level.WaitSec(0.2f);
    }

    /// <summary>
    /// No initial delay. The spawn timing argument here is 0.1, the shortest in the script.
    /// </summary>
    IEnumerator jetpack_guards_wave()
    {
        Utils.Shuffle(jetpack_guards);
        yield return level.SpawnAllTimed(jetpack_guards, 0.1f);
    }

    IEnumerator bulldozer2_wave()
    {
        yield return level.WaitSec(3f);
        // The loop bound i <= Length - 1 is the same as i < Length; an empty array opens nothing.
        for (int i = 0; i <= bulldozer2.Length - 1; i++)
        {
            bulldozer2[i].Open();
        }
    }

    IEnumerator bulldozer3_wave()
    {
        yield return level.WaitSec(3f);
        for (int i = 0; i <= bulldozer3.Length - 1; i++)
        {
            bulldozer3[i].Open();
        }
    }

    /// <summary>
    /// Opens every flame trap, keeps them open for 20 s, then closes them all.
    /// </summary>
    IEnumerator flame_traps2_wave()
    {
        for (int i = 0; i <= flame_traps2.Length - 1; i++)
        {
            flame_traps2[i].Open();
        }
        yield return level.WaitSec(20f);
        for (int i = 0; i <= flame_traps2.Length - 1; i++)
        {
            flame_traps2[i].Close();
        }
    }

    /// <summary>
    /// The timeline from the trigger is: the worker starts and the alarm sounds at 0 s, the
    /// bulldozers open at 1 s and close at 3 s, and at 4 s the alarm stops and elevator2 opens at
    /// full speed.
    /// </summary>
    IEnumerator bulldozer4_wave()
    {
        bulldozer4_worker.Work(CharacterDirection.Left);
        bulldozer_alarm.UpdateSignal(1);
        yield return level.WaitSec(1f);
        for (int i = 0; i <= bulldozer4.Length - 1; i++)
        {
            bulldozer4[i].Open();
        }
        yield return level.WaitSec(2f);
        for (int i = 0; i <= bulldozer4.Length - 1; i++)
        {
            bulldozer4[i].Close();
        }
        yield return level.WaitSec(1f);
        bulldozer_alarm.UpdateSignal(0);
        // Restores the speed that bulldozer_trigger2 halved, so the final drop runs at speed 1.
        elevator2.OpeningSpeed = 1f;
        elevator2.Open();
        Debug.Log("falling down");
    }
    IEnumerator ninja_trapdoor2_wave()
    {
        // Trapdoors open 0.25 s after the trigger, and the ninja bulldozer follows 1 s later.
        yield return level.WaitSec(0.25f);
        for (int i = 0; i <= ninja_trapdoor2.Length - 1; i++)
        {
            ninja_trapdoor2[i].Open();
        }
        yield return level.WaitSec(1f);
        ninja_bulldozer.Open();
    }

    IEnumerator final_elevator_wave()
    {
        yield return level.WaitSec(0.5f);
        for(int i = 0; i <= final_guards.Length - 1; i++)
        {
            // Skips null entries. For Unity objects this includes guards destroyed before the
            // switch is used.
            if (final_guards[i] != null)
            {
                // SendMessage calls any OnBecameVisible method on the guard's components by name,
                // as if Unity's visibility callback had fired.
                final_guards[i].SendMessage("OnBecameVisible");
            }
        }
    }

    IEnumerator elevator3_wave()
    {
        // Closes the entry doors, waits a second, then sends elevator3 to its single stop.
        elevator3_door1.Close();
        elevator3_door2.Close();
        yield return level.WaitSec(1f);
        elevator3.Open();
    }
}
