/*
 * Runs a jungle level that has a cougar cage, an elevator arena and a teleport finale. The
 * constructor plays music, gives the weapons when speedrunning, finds the level objects by name
 * and registers event handlers. Pressing the arena switch starts two coroutines side by side
 * through level.RunWave: arena() runs the enemy and reward waves, and cages() opens cage doors on
 * a timer. The arena_complete flag is shared between them: the switch handler reads it, and
 * arena() sets it at the end so that later presses do not start the waves again. The teleport
 * handler runs the finale: it swaps the lights, spawns fire and window effects, unlocks an
 * achievement and starts the ending wave.
 */
using Butcher.Core;
using Butcher.Game.Actors;
using Butcher.Game;
using Butcher.Game.Objects;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using UnityShared.Common;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SteamworksWrapper;

public class h3m4_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;

    Door elevator;
    Switch elevator_switch;
    Door exit_elevator;
    Door[] exit_trapdoor;

    Switch arena_switch;

    Trigger cougar_trigger;
    Door[] cougar_door1;
    Door[] cougar_door;

    Lamp[] alarm1;
    Lamp[] alarm;

    Spawner[] arena_guards1;
    Spawner[] arena_guards2;

    Spawner[] mechwarrior1; 
    Spawner[] mechwarrior2; 

    Spawner[] ammo_rewards1;
    Spawner[] ammo_rewards2;
    Spawner[] armor_rewards1;
    Spawner[] armor_rewards2;
    Spawner[] health_rewards1;
    Spawner[] health_rewards2;

    Vector3 elevator_stop1; 
    Vector3 elevator_stop2; 
    Vector3 elevator_stop3; 
    Vector3 elevator_stop4;

    /// <summary>
    /// Set to true only in the last steps of arena(); the arena switch handler checks it before
    /// starting any waves.
    /// </summary>
    bool arena_complete = false;

    public static void Run(LevelAPI level, ScriptCallbacks callbacks) => new h3m4_script(level, callbacks);

    public h3m4_script(LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;
        level.Music.Play("levels/hideouts/jungle-action");

        // Speedrun weapons
        if (ScriptEnvironment.IsSpeedrunning)
        {
            level.player.GiveWeapon(WeaponName.Pistol);
            level.player.GiveWeapon(WeaponName.Shotgun);
            level.player.GiveWeapon(WeaponName.Rifle);
            level.player.GiveWeapon(WeaponName.ChainGun);
        }

        // Cages
        cougar_door1 = level.objects.FindAll<Door>("cougar_door1");
        cougar_door = level.objects.FindAll<Door>("cougar_door");

        alarm1 = level.objects.FindAll<Lamp>("alarm1");
        // Both alarm groups start at signal 0: alarm1 is switched on by cougar_trigger, and alarm
        // is switched on one lamp at a time by cages().
        for (int i = 0; i <= alarm1.Length - 1; i++)
        {
            alarm1[i].UpdateSignal(0);
        }

        alarm = level.objects.FindAll<Lamp>("alarm");
        for (int i = 0; i <= alarm.Length - 1; i++)
        {
            alarm[i].UpdateSignal(0);
        }

        cougar_trigger = level.objects.Find<Trigger>("cougar_trigger");
        // Lights the alarm1 lamps and opens every cougar_door1 door; the timed cougar_door cages
        // are handled separately in cages().
        cougar_trigger.OnEvent("change_state", (owner, data) =>
        {
            for (int i = 0; i <= alarm1.Length - 1; i++)
            {
                alarm1[i].UpdateSignal(1);
            }

            for (int i = 0; i <= cougar_door1.Length - 1; i++)
            {
                cougar_door1[i].Open();
            }
        });


        // Arena

        // Elevator stops
        elevator_stop1 = level.spawners.Find("elevator_stop1").transform.position;
        elevator_stop2 = level.spawners.Find("elevator_stop2").transform.position;
        elevator_stop3 = level.spawners.Find("elevator_stop3").transform.position;
        elevator_stop4 = level.spawners.Find("elevator_stop4").transform.position;

        elevator = level.objects.Find<Door>("elevator");
        elevator_switch = level.objects.Find<Switch>("elevator_switch");
        elevator_switch.ConnectTo(elevator);

        exit_elevator = level.objects.Find<Door>("exit_elevator");
        // The stops are queued in the order stop1 to stop4; arena() clears them after its final
        // wave.
        exit_elevator.SetNextStop(new Vector2(elevator_stop1.x, elevator_stop1.y));
        exit_elevator.SetNextStop(new Vector2(elevator_stop2.x, elevator_stop2.y));
        exit_elevator.SetNextStop(new Vector2(elevator_stop3.x, elevator_stop3.y));
        exit_elevator.SetNextStop(new Vector2(elevator_stop4.x, elevator_stop4.y));

        exit_trapdoor = level.objects.FindAll<Door>("exit_trapdoor");

        arena_switch = level.objects.Find<Switch>("arena_switch");
        // The switch drives the elevator through this connection and also starts the arena through
        // the change_state handler below.
        arena_switch.ConnectTo(exit_elevator);

        // Spawners
        arena_guards1 = level.spawners.FindAll("arena_guard1");
        arena_guards2 = level.spawners.FindAll("arena_guard2");

        mechwarrior1 = level.spawners.FindAll("mechwarrior1");
        mechwarrior2 = level.spawners.FindAll("mechwarrior2");

        ammo_rewards1 = level.spawners.FindAll("ammo_reward1");
        ammo_rewards2 = level.spawners.FindAll("ammo_reward2");
        armor_rewards1 = level.spawners.FindAll("armor_reward1");
        armor_rewards2 = level.spawners.FindAll("armor_reward2");
        health_rewards1 = level.spawners.FindAll("health_reward1");
        health_rewards2 = level.spawners.FindAll("health_reward2");

        // Both coroutines start together, so the cage doors open while the arena waves run.
        arena_switch.OnEvent("change_state", (owner, data) =>
        {
            if (!arena_complete)
            {
                level.RunWave("arena", arena());
                level.RunWave("cages", cages());
            }
        });

        // Finale
        Teleport teleport = level.objects.Find<Teleport>("teleport");
        
        Spawner final_fire = level.spawners.Find("jungle_fire");
        Spawner final_window = level.spawners.Find("final_window");

        Light2D[] final_lights = level.lights.FindAll("final_light");
        Light2D[] off_final_lights = level.lights.FindAll("off_final_light");

        // The final lights start off and stay off until the teleport event switches them on and
        // switches the off_final_light group off.
        for (int i = 0; i < final_lights.Length; i++)
        {
            final_lights[i].IsOn = false;
        }
        
        teleport.OnEvent("teleport_player_kill", (EventObject owner, object data) =>
        {
            final_fire.SpawnNow();
            final_window.SpawnNow();

            for (int i = 0; i < off_final_lights.Length; i++)
            {
                off_final_lights[i].IsOn = false;
            }

            for (int i = 0; i < final_lights.Length; i++)
            {
                final_lights[i].IsOn = true;
            }

            Steam.UserStats.UnlockAchievement("jungle_clear");
            level.RunWave("explosive ending", Common.ExplosiveEnding(level, "jungle", "gate1"));
        });
    }

    /// <summary>
    /// Waits 5 s, then opens cage i and lights alarm[i] together, 15 s apart; with three doors they
    /// open at 5, 20 and 35 s. alarm is indexed with the door index, so it needs at least as many
    /// lamps as cougar_door has doors.
    /// </summary>
    IEnumerator cages()
    {
        yield return level.WaitSec(5);

        for (int i = 0; i <= cougar_door.Length - 1; i++)
        {
            alarm[i].UpdateSignal(1);
            cougar_door[i].Open();
            yield return level.WaitSec(15);
        }
    }

    /// <summary>
    /// Runs the whole arena as one coroutine: it locks the exits, runs alternating guard and mech
    /// waves with two reward drops that each open the elevator, then restores the switch and the
    /// trapdoors.
    /// </summary>
    IEnumerator arena()
    {
        // Start
        level.StartArena();
        // The switch stays inactive for the whole arena and is turned back on at the end.
        arena_switch.IsActive = false;

        for (int i = 0; i <= exit_trapdoor.Length - 1; i++)
        {
            exit_trapdoor[i].Close();
        }

        yield return level.WaitSec(1);

        // Shuffles the array in place, so each wave spawns the guards in a new random order.
        Utils.Shuffle(arena_guards1);
        // Each StartWaveCounter call comes before the spawns that the following WaitForWaveKills
        // waits on.
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(arena_guards1, 1.5f);
        yield return level.WaitForWaveKills(0.8f);

        Utils.Shuffle(arena_guards2);
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(arena_guards2, 1f);
        yield return level.WaitForWaveKills(0.8f);

        // This counter covers the rewards and mechwarrior1, which spawn after the elevator opens;
        // the wait at the 1f call covers them all.
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(health_rewards1, 0.1f);
        yield return level.SpawnAllTimed(armor_rewards1, 0.1f);
        yield return level.SpawnAllTimed(ammo_rewards1, 0.1f);

        exit_elevator.Open();

        yield return level.SpawnAllTimed(mechwarrior1, 1f);

        yield return level.WaitForWaveKills(1f);

        Utils.Shuffle(arena_guards1);
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(arena_guards1, 1f);
        yield return level.WaitForWaveKills(0.8f);

        level.StartWaveCounter();
        yield return level.SpawnAllTimed(mechwarrior2, 1f);
        yield return level.WaitForWaveKills(1f);

        level.StartWaveCounter();
        Utils.Shuffle(arena_guards2);
        yield return level.SpawnAllTimed(arena_guards2, 1f);
        yield return level.WaitForWaveKills(0.8f);

        level.StartWaveCounter();
        yield return level.SpawnAllTimed(health_rewards2, 0.1f);
        yield return level.SpawnAllTimed(armor_rewards2, 0.1f);
        yield return level.SpawnAllTimed(ammo_rewards2, 0.1f);

        exit_elevator.Open();

        // This last wave starts no new counter, so its WaitForWaveKills relies on the counter
        // started before the second reward drop.
        Utils.Shuffle(arena_guards1);
        yield return level.SpawnAllTimed(arena_guards1, 1f);

        Utils.Shuffle(arena_guards2);
        yield return level.SpawnAllTimed(arena_guards2, 1f);

        yield return level.SpawnAllTimed(mechwarrior1, 1f);
        yield return level.SpawnAllTimed(mechwarrior2, 1f);

        yield return level.WaitForWaveKills(0.8f);

        // The queued elevator stops are cleared only after the final wave's kills.
        exit_elevator.ClearAllStops();

        // End
        arena_complete = true;

        arena_switch.UpdateSignal(0);
        arena_switch.IsActive = true;

        for (int i = 0; i <= exit_trapdoor.Length - 1; i++)
        {
            exit_trapdoor[i].Open();
        }

        // EndArena runs only after the trapdoors have reopened.
        level.EndArena();
    }
}
