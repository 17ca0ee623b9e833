/*
 * Sets up the old military base level. The constructor finds objects and spawners by name, spawns
 * the standing guards and registers handlers on triggers and switches that start named waves
 * through level.RunWave. The waves are coroutines that share this script's fields. Once the
 * corridor guards are dead, the naughty worker trigger is activated, and its handler sends the
 * spawned worker to flip the corridor press switch, which closes and reopens the corridor presses.
 * The press room loop runs from the start until press_room_guards_wave clears its flag after three
 * guard batches, and the teleport handler moves the camera to the nuke room and starts the
 * explosive ending.
 */
using System.Collections;
using Butcher.Game.AI;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using Butcher.Game.PickUps;
using UnityEngine;
using UnityShared.Common;

using Butcher;
using Butcher.Core;
using Butcher.Game;

public class h2m4_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;

    /// <summary>
    /// Set by naughty_worker_wave once the worker has spawned; the trigger handler and
    /// worker_schedule both drive it.
    /// </summary>
    WorkerController naughty_worker;
    /// <summary>
    /// Becomes true only after the worker dies, so the trigger handler stops giving it new work
    /// schedules.
    /// </summary>
    bool naughty_worker_dead;
    Trigger exit_trigger;
    Spawner[] guards;
    Door[] corridor_press;
    Switch press_switch;
    Spawner naughty_worker_spawner;
    Trigger naughty_worker_trigger;

    bool corridor_guards_dead;
    Spawner[] corridor_guards;

    //Trapdoor
    Switch trapdoor_switch;
    Door trapdoor;

    //Elevator
    Switch elevator_switch;
    Door elevator;

    //Press room
    Switch press_room_switch;
    Door press_room_door;
    Door press_room_entry_door;
    Door press1, press2, press3, press4;
    /// <summary>
    /// Loop condition of press_room_wave; press_room_guards_wave clears it to let the final cycle
    /// finish.
    /// </summary>
    bool press_room_active;
    Spawner[] press_room_guards;
    Lamp alarm1;
    Lamp alarm2;
    Spawner[] w1_reward;
    Spawner[] w2_reward;

    //Teleport to nuke
    Door teleport_trapdoor;
    Trigger secret_trigger;
    Teleport teleport;

    //Jetpacks
    Trigger jetpacks_trigger;
    Trigger saw_jetpacks_trigger;
    Spawner[] jetpack_guards;
    Spawner[] saw_jetpack_guards;

    public static void Run (LevelAPI level, ScriptCallbacks callbacks)
    {
        new h2m4_script(level, callbacks);
    }

    public h2m4_script (LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;

        level.Music.Play("levels/hideouts/old_military_base");

        // Speedrun runs start with three weapons already given.
        if (ScriptEnvironment.IsSpeedrunning)
        {
            level.player.GiveWeapon(WeaponName.Pistol_2);
            level.player.GiveWeapon(WeaponName.AK);
            level.player.GiveWeapon(WeaponName.RocketLauncher);
        }


        exit_trigger = level.objects.Find<Trigger>("exit_trigger");

        guards = level.spawners.FindAll("guard");
        level.SpawnAllNow(guards);

        corridor_press = level.objects.FindAll<Door>("corridor_press");
        press_switch = level.objects.Find<Switch>("press_switch");

        // On IMPOSSIBLE each corridor press crushes four times as hard, for example a
        // CrushingAmount of 10 becomes 40.
        if(SaveGame.saveData.storyDifficulty == Difficulty.IMPOSSIBLE)
        {
            for (int i = 0; i < corridor_press.Length; ++i)
                corridor_press[i].CrushingAmount *= 4;
        }



        /* Naughty worker wave */

        naughty_worker_dead = false;
        naughty_worker_spawner = level.spawners.Find("naughty_worker");
        naughty_worker_trigger = level.objects.Find<Trigger>("naughty_worker_trigger");
        // The worker wave spawns the worker and then waits for its death, so naughty_worker stays
        // null until the spawn finishes.
        level.RunWave("naughty_worker", naughty_worker_wave());

        /* Corridor guard wave */

        corridor_guards_dead = false;
        corridor_guards = level.spawners.FindAll("corridor_guard");
        level.RunWave("corridor_guard", corridor_guard_wave());

        // corridor_guard_wave and press_wave both activate this trigger. While the worker lives,
        // the handler clears its panic and restarts worker_schedule, which walks it back to the
        // press switch.
        Events.OnEvent(naughty_worker_trigger, "change_state", (owner, data) => {
            if (!naughty_worker_dead)
            {
                naughty_worker.isPanicked = false;
                naughty_worker.StartWorkSchedule(worker_schedule());
            }
        });

        /* Jetpack traps*/

        jetpacks_trigger = level.objects.Find<Trigger>("jetpacks_trigger");
        saw_jetpacks_trigger = level.objects.Find<Trigger>("saw_jetpacks_trigger");
        jetpack_guards = level.spawners.FindAll("jetpack_guard");
        saw_jetpack_guards = level.spawners.FindAll("saw_jetpack_guard");

        // Each jetpack trigger starts a wave that spawns its own group of jetpack guards, 0.1 s
        // apart.
        Events.OnEvent(jetpacks_trigger, "change_state", 
            (owner, data) => { level.RunWave("jetpacks", jetpacks_wave());});


        Events.OnEvent(saw_jetpacks_trigger, "change_state", 
            (owner, data) => { level.RunWave("saw_jetpacks", saw_jetpacks_wave());});


        /* Corridor Press Trap */
        Events.OnEvent(press_switch, "change_state", 
            (owner, data) => { level.RunWave("press", press_wave());});



        /* Trapdoor */

        trapdoor_switch = level.objects.Find<Switch>("trapdoor_switch");
        trapdoor = level.objects.Find<Door>("trapdoor");
        // The trapdoor and the elevator are plain switch-to-door links, with no wave behind them.
        trapdoor_switch.ConnectTo(trapdoor);



        /* Elevator */

        elevator_switch = level.objects.Find<Switch>("elevator_switch");
        elevator = level.objects.Find<Door>("elevator");
        elevator_switch.ConnectTo(elevator);

         


        /* Press Room */
        press_room_switch = level.objects.Find<Switch>("press_room_switch");
        press_room_door = level.objects.Find<Door>("press_room_door");
        press_room_entry_door = level.objects.Find<Door>("press_room_entry_door");
        press1 = level.objects.Find<Door>("press1");
        press2 = level.objects.Find<Door>("press2");
        press3 = level.objects.Find<Door>("press3");
        press4 = level.objects.Find<Door>("press4");

        press_room_active = true;

        // The press loop starts at load, so the presses keep cycling before the arena is
        // triggered.
        level.RunWave("press_room", press_room_wave());

        press_room_guards = level.spawners.FindAll("press_room_guard");

        alarm1 = level.objects.Find<Lamp>("alarm1");
        alarm2 = level.objects.Find<Lamp>("alarm2");
        // The alarms stay off until press_room_guards_wave switches them on.
        alarm1.UpdateSignal(0f);
        alarm2.UpdateSignal(0f);
        // The case-insensitive prefix pattern picks every spawner whose name starts with
        // w1_reward, for example w1_reward_2.
        w1_reward = level.spawners.FindAll(UnityShared.Common.Utils.Regex("^w1_reward", "i"));
        w2_reward = level.spawners.FindAll(UnityShared.Common.Utils.Regex("^w2_reward", "i"));

        Events.OnEvent(press_room_switch, "change_state", 
            (owner, data) => {
                level.RunWave("press_room_guards", press_room_guards_wave());
            }
        );


        /* Teleport to nuke room */
        teleport = level.objects.Find<Teleport>("teleport");
        Light2D[] final_lights = level.lights.FindAll("final_light");
        
        Spawner nuke = level.spawners.Find("nuclear");
        Spawner nuke_ambient = level.spawners.Find("nuclear_ambient");
        Spawner nuke_camera = level.spawners.Find("final_center");

        // The final lights stay dark until the teleport handler turns them on in the nuke room.
        for (int i = 0; i < final_lights.Length; i++)
            final_lights[i].IsOn = false;

        
        // The handler enables the first parallax layer and moves both the camera target and the
        // teleport to the final_center spawner. It then spawns the ambient effect, lights the
        // room, spawns the nuke, unlocks the clear achievement and starts the explosive ending
        // wave.
        Events.OnEvent(teleport, "teleport_player_kill",
            (owner, data) => {
                LevelManager.Instance.parallax1.gameObject.SetActive(true);
                Butcher.CameraUtils.SideScroller.Instance.Following = nuke_camera.transform;
                teleport.transform.position = nuke_camera.transform.position;

                nuke_ambient.SpawnNow();
                for (int i = 0; i < final_lights.Length; i++)
                    final_lights[i].IsOn = true;
                nuke.SpawnNow();
                SteamworksWrapper.Steam.UserStats.UnlockAchievement("military_clear");
                level.RunWave("explosive ending", Common.ExplosiveEnding(level, "military", "gate1"));
            }
        );
    }

    IEnumerator worker_schedule()
    {
            // The worker walks to the switch, sets its signal to 1 and makes it inactive.
            // press_wave makes the switch active again after the presses close.
            yield return naughty_worker.WalkToPosition(press_switch.transform.position);
            press_switch.UpdateSignal(1);
            press_switch.IsActive = false;
            yield return naughty_worker.Work(CharacterDirection.Left);
    }

    IEnumerator naughty_worker_wave()
    {
        yield return naughty_worker_spawner.SpawnNow();
        naughty_worker = level.objects.Find<WorkerController>("naughty_worker");
        // Waits on every object named naughty_worker, not only the reference stored above.
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("naughty_worker"));


        naughty_worker_dead = true;
    }

    IEnumerator corridor_guard_wave()
    {
        // The guards spawn 0.1 s apart. After all of them die, the naughty worker trigger is
        // activated, which sets the worker walking to the press switch.
        yield return level.SpawnAllTimed(corridor_guards, 0.1f);

        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("corridor_guard"));
        corridor_guards_dead = true;
        naughty_worker_trigger.Activate();
    }

    IEnumerator press_wave()
    {
        //Aviod repeat trigger
        press_switch.UpdateSignal(0);

        // The presses close from the last array entry to the first, 0.2 s apart, so five presses
        // take about 1 s to close.
        for (int i = corridor_press.Length - 1; i >= 0; i--)
        {
            corridor_press[i].Close();
            yield return level.WaitSec(0.2f);
        }


        // After a 2 s pause the switch is usable again and the worker trigger is re-activated, so
        // a living worker heads back to the switch. The presses then reopen in the same reverse
        // order.
        yield return level.WaitSec(2);
        press_switch.IsActive = true;
        naughty_worker_trigger.Activate();
        //Reopen doors
        for (int i = corridor_press.Length - 1; i >= 0; i--)
        {
            corridor_press[i].Open();
            yield return level.WaitSec(0.2f);
        }
    }

    IEnumerator press_room_wave()
    {
        // Presses 1 and 3 open while 2 and 4 close, then the pairs swap. Each half takes 0.1 + 0.1
        // + 0.1 + 0.6 = 0.9 s.
        while (press_room_active)
        {
            press1.Open();
            yield return level.WaitSec(0.1f);
            press2.Close();
            yield return level.WaitSec(0.1f);
            press3.Open();
            yield return level.WaitSec(0.1f);
            press4.Close();
            yield return level.WaitSec(0.6f);
            press1.Close();
            yield return level.WaitSec(0.1f);
            press2.Open();
            yield return level.WaitSec(0.1f);
            press3.Close();
            yield return level.WaitSec(0.1f);
            press4.Open();
            yield return level.WaitSec(0.6f);

        }
    }

    IEnumerator press_room_guards_wave()
    {
        // Starting the arena, turning on the alarms and closing the entry door shut the player in
        // until EndArena.
        level.StartArena();
        alarm1.UpdateSignal(1f);
        alarm2.UpdateSignal(1f);


        press_room_entry_door.Close();

        yield return level.WaitSec(0.5f);

        // Shuffling before each batch changes the order in which the guards spawn, 1 s apart.
        UnityShared.Common.Utils.Shuffle(press_room_guards);
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(press_room_guards, 1f);
        yield return level.WaitForWaveKills(0.9f);
        // This counter restart comes before the first reward spawn and is the one the second guard
        // batch is waited on by.
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(w1_reward, 0.1f);
        yield return level.WaitSec(3);


        UnityShared.Common.Utils.Shuffle(press_room_guards);
        yield return level.SpawnAllTimed(press_room_guards, 1f);
        yield return level.WaitForWaveKills(0.9f);
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(w2_reward, 0.1f);
        yield return level.WaitSec(3);

        UnityShared.Common.Utils.Shuffle(press_room_guards);
        yield return level.SpawnAllTimed(press_room_guards, 1f);
        // The third round spawns the whole guard group twice.
        yield return level.SpawnAllTimed(press_room_guards, 1f);

        yield return level.WaitForWaveKills(0.9f);
        // Stops the press loop after its current cycle, at most 1.8 s later. The 1.8 s wait lets
        // that cycle end, so the opens below leave all four presses open.
        press_room_active = false;

        yield return level.WaitSec(1.8f);


        press1.Open();
        press2.Open();
        press3.Open();
        press4.Open();

        press_room_door.Open();
        level.EndArena();
        
    }

    IEnumerator jetpacks_wave()
    {
        yield return level.SpawnAllTimed(jetpack_guards, 0.1f);
    }

    IEnumerator saw_jetpacks_wave()
    {
        yield return level.SpawnAllTimed(saw_jetpack_guards, 0.1f);
    }
}
