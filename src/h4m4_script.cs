/*
 * Runs a lava-themed level. At construction it looks up named doors, switches, lamps, spawners and
 * the lava object, spawns the first guards, and registers switch and trigger handlers that start
 * coroutine waves through level.RunWave. Some waves activate the next switch when they end, which
 * chains mech_switch1 to mech_switch2 to mech_switch3, and elevator_switch1 to elevator_switch4.
 * The waves share state with the per-frame update delegate through the lava_flowing flags: a wave
 * sets a flag, and the update then raises the lava toward a stop height or pins it below the
 * moving elevator. A teleport kill event ends the level with an eruption, an achievement and the
 * explosive ending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Butcher.Game;
using Butcher;
using Butcher.CameraUtils;
using Butcher.Common;
using Butcher.Core;
using Butcher.External_Platforms;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using Butcher.Particles;
using Butcher.PostEffects;
using Butcher.Prefs;
using SteamworksWrapper;
using UnityEngine;
using UnityShared.Common;

/// <summary>
/// Holds the looked-up level objects as fields so that the constructor's handlers, the update
/// delegate and the wave coroutines can all reach the same instances.
/// </summary>
public class h4m4_script {
    LevelAPI level;
    ScriptCallbacks callbacks;

    Door lava_door1;
    Door lava_door2;

    Door entrance_door;
    Door escape_door1;

    Switch lava_start_switch;

    /// <summary>
    /// Set once by lava_wave1 and never cleared, so the first rise block in the update runs every
    /// frame after that.
    /// </summary>
    Boolean lava_flowing = false;

    Lava lava;

    Door[] lava_trapdoor;

    Lamp flood_alarm;

    Spawner lava_stop1;
    Spawner lava_check1;
    Spawner rumble_ambient;
    /// <summary>
    /// Top of the lava surface, which is its centre y plus half its height. It is recomputed every
    /// frame before each comparison, and the first two update blocks share it.
    /// </summary>
    float lava_position;
    /// <summary>
    /// Vertical gap between the elevator and lava_stop2, measured once at construction and reused
    /// to keep the lava trailing the elevator.
    /// </summary>
    float last_lava_difference;

    Spawner[] w1_guards;
    Door entrance_door2;
    Door vent_door;
    Switch secret_door_switch;
    Door secret_door;
    Spawner[] stop1_guards;
    Door[] mech_door;
    Switch mech_switch1;
    Switch mech_switch2;
    Switch mech_switch3;
    Spawner[] mechwarrior;
    Spawner[] w2_guards;
    Spawner[] w2_guards_b;
    Spawner[] w2_ninjas;
    Spawner[] w2_rewards;

    Lamp flood_alarm2;
    Door[] lava_trapdoor2;
    Spawner lava_stop2;
    Spawner lava_check2;
    Boolean lava_flowing2 = false;

    Door[] escape_trapdoor;
    Door escape_door2;

    Door entrance_door3;
    Spawner[] mechwarrior1;
    Spawn[] mechs;
    Door mech_door1;

    Door[] elevator_trapdoor1;
    Switch elevator_switch1;

    Door mech_door2;
    Door[] elevator_trapdoor2;
    Door[] elevator_trapdoor3;
    Switch elevator_switch4;
    Door elevator;

    Boolean lava_flowing3 = false;
    Door[] lava_trapdoor3;
    Spawner lava_stop3;

    Spawner[] elevator_guards;
    Spawner[] elevator_rewards;

    Trigger secret_trigger;
    Trigger secret_trigger2;
    Door secret_door2;
    Spawner volcano_eruption;

    /// <summary>
    /// Keeps no reference to the instance. It stays reachable only through the delegates the
    /// constructor hands to Events and to callbacks.update, all of which capture it.
    /// </summary>
    public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
        new h4m4_script(level, callbacks);
    }

    public h4m4_script(LevelAPI level, ScriptCallbacks callbacks) {
        this.level = level;
        this.callbacks = callbacks;

        this.level.Music.Play ("levels/hideouts/lava_action");

        // Speedrun mode hands out the full arsenal up front instead of leaving pickups to be
        // found.
        if (ScriptEnvironment.IsSpeedrunning) {
            level.player.GiveWeapon(WeaponName.Katana);
            level.player.GiveWeapon(WeaponName.Revolver);
            level.player.GiveWeapon(WeaponName.Rifle);
            level.player.GiveWeapon(WeaponName.Shotgun);
            level.player.GiveWeapon(WeaponName.NadeLauncher);
       }
        lava_door1 = level.objects.Find<Door>("lava_door1");
        lava_door2 = level.objects.Find<Door>("lava_door2");


        entrance_door = level.objects.Find<Door>("entrance_door");
        escape_door1 = level.objects.Find<Door>("escape_door1");

        flood_alarm = level.objects.Find<Lamp>("flood_alarm");
        // Both alarms start dark. The lava waves light them with 1.0, and the update turns them
        // off again once the lava reaches its check height.
        flood_alarm.UpdateSignal(0);

        lava = level.objects.Find<Lava>("lava");
        lava_trapdoor = level.objects.FindAll<Door>("lava_trapdoor");

        lava_start_switch = level.objects.Find<Switch>("lava_start_switch");
        lava_stop1 = level.spawners.Find("lava_stop1");
        lava_check1 = level.spawners.Find("lava_check1");

        w1_guards = level.spawners.FindAll("w1_guard");
        // The first guards are spawned immediately at level start, before any switch is used.
        level.SpawnAllNow(w1_guards);
        Events.OnEvent(lava_start_switch, "change_state", delegate
        (EventObject owner, object data) {
            level.RunWave("lava_wave1", lava_wave1());
        });

        entrance_door2 = level.objects.Find<Door>("entrance_door2");
        secret_door = level.objects.Find<Door>("secret_door");
        vent_door = level.objects.Find<Door>("vent_door");
        secret_door_switch = level.objects.Find<Switch>("secret_door_switch");
        stop1_guards = level.spawners.FindAll("stop1_guard");
        Events.OnEvent(secret_door_switch, "change_state", delegate
        (EventObject owner, object data) {
            level.RunWave("stop1", stop1());
        });

        secret_door2 = level.objects.Find<Door>("secret_door2");
        mech_door = level.objects.FindAll<Door>("mech_door");
        mech_switch1 = level.objects.Find<Switch>("mech_switch1");
        mech_switch2 = level.objects.Find<Switch>("mech_switch2");
        mech_switch3 = level.objects.Find<Switch>("mech_switch3");
        mechwarrior = level.spawners.FindAll("mechwarrior");
        w2_guards = level.spawners.FindAll("w2_guard");
        w2_guards_b = level.spawners.FindAll("w2_guard_b");
        w2_ninjas = level.spawners.FindAll("w2_ninja");
        w2_rewards = level.spawners.FindAll("w2_reward");

        flood_alarm2 = level.objects.Find<Lamp>("flood_alarm2");
        flood_alarm2.UpdateSignal(0);

        lava_stop2 = level.spawners.Find("lava_stop2");
        lava_check2 = level.spawners.Find("lava_check2");
        lava_trapdoor2 = level.objects.FindAll<Door>("lava_trapdoor2");

        escape_trapdoor = level.objects.FindAll<Door>("escape_trapdoor");

        Events.OnEvent(mech_switch1, "change_state", delegate
        (EventObject owner, object data) {
            level.RunWave("mech_wave1", mech_wave1());
        });
        Events.OnEvent(mech_switch2, "change_state", delegate
        (EventObject owner, object data) {
            level.RunWave("mech_wave2", mech_wave2());
        });
        Events.OnEvent(mech_switch3, "change_state", delegate
        (EventObject owner, object data) {
            level.RunWave("lava_wave2", lava_wave2());
        });
        escape_door2 = level.objects.Find<Door>("escape_door2");

        entrance_door3 = level.objects.Find<Door>("entrance_door3");

        mech_door1 = level.objects.Find<Door>("mech_door1");
        elevator_trapdoor1 = level.objects.FindAll<Door>("elevator_trapdoor1");
        elevator_switch1 = level.objects.Find<Switch>("elevator_switch1");
        Events.OnEvent(elevator_switch1, "change_state", delegate
        (EventObject owner, object data) {
            level.RunWave("elevator_wave1", elevator_wave1());
        });

        mech_door2 = level.objects.Find<Door>("mech_door2");
        elevator_trapdoor2 = level.objects.FindAll<Door>("elevator_trapdoor2");
        elevator_trapdoor3 = level.objects.FindAll<Door>("elevator_trapdoor3");
        elevator_switch4 = level.objects.Find<Switch>("elevator_switch4");
        elevator = level.objects.Find<Door>("elevator");
        // Links the switch to the elevator door, so flipping it moves the elevator. The handler
        // below then starts pinning the lava under the elevator.
        elevator_switch4.ConnectTo(elevator);
        rumble_ambient = level.spawners.Find("rumble_ambient");
        Events.OnEvent(elevator_switch4, "change_state", delegate
        (EventObject owner, object data) {
            mech_door1.Close();
            mech_door2.Close();
            // From this point the third update block overrides the lava position every frame.
            lava_flowing3 = true;
            rumble_ambient.SpawnNow();
        });
        mechwarrior1 = level.spawners.FindAll("mechwarrior1");
        elevator_guards = level.spawners.FindAll("elevator_guard");
        elevator_rewards = level.spawners.FindAll("elevator_reward");

        lava_stop3 = level.spawners.Find("lava_stop3");
        lava_trapdoor3 = level.objects.FindAll<Door>("lava_trapdoor3");

        volcano_eruption = level.spawners.Find("volcano_eruption");

        // Example: with the elevator at y=50 and lava_stop2 at y=30 this stores 20. Because of how
        // the third update block places the lava, its top then sits 20 below the elevator, which
        // at the start is exactly the lava_stop2 height.
        last_lava_difference = elevator.transform.position.y - lava_stop2.transform.position.y;

        callbacks.update = delegate{
            if (lava_flowing) {
                // Uses the top before this frame's step, so the equality test below compares
                // against the previous height.
                lava_position = lava.transform.position.y + lava.Height/2f;
                if (lava_position < lava_stop1.transform.position.y) {
                    // Raises 0.25 units per update call. The rise stops on the first frame whose
                    // pre-step top is at or above the stop spawner, so the top can overshoot that
                    // spawner by up to one step.
                    lava.transform.position += Vector3.up * 0.25f;
                    // Fires only if the check height is hit exactly, meaning the starting top plus
                    // a whole number of 0.25 steps. When it fires, the escape door is sealed and
                    // the alarm goes dark.
                    if (lava_position == lava_check1.transform.position.y) {
                        SideScroller.Instance.Shake(2f);
                        escape_door1.Close();
                        flood_alarm.UpdateSignal(0);
                    }
                }
            }

            // Shares the same lava and lava_position as the first block. Both blocks stay enabled
            // once set, and each one rises only while the top is below its own stop spawner.
            if (lava_flowing2) {
                lava_position = lava.transform.position.y + lava.Height/2f;
                if (lava_position < lava_stop2.transform.position.y) {
                    lava.transform.position += Vector3.up * 0.25f;
                    if (lava_position == lava_check2.transform.position.y) {
                        SideScroller.Instance.Shake(2f);
                        escape_door2.Close();
                        flood_alarm2.UpdateSignal(0);
                    }
                }
            }
            if (lava_flowing3) {
                SideScroller.Instance.Shake(2f);
                // Runs after the two rise blocks, so this assignment replaces any rise made
                // earlier in the same frame. The lava centre is set to elevator y minus (Height/2
                // + difference). With Height 10 and difference 20 under an elevator at y=50, the
                // centre is 25 and the top is 30. The lava also takes the elevator's x and z.
                lava.transform.position = elevator.transform.position + Vector3.down
                    * (lava.Height * 0.5f + last_lava_difference);
            }
        };

        secret_trigger2 = level.objects.Find<Trigger>("secret_trigger2");
            Events.OnEvent(secret_trigger2, "change_state", delegate
        (EventObject owner, object data) {
            secret_door2.Open();
        });

        Teleport teleport = level.objects.Find<Teleport>("teleport");

        // The eruption spawner stays inactive until the teleport kill event spawns it.
        volcano_eruption.gameObject.SetActive(false);

        Events.OnEvent(teleport, "teleport_player_kill", delegate (EventObject owner, object data)
        {
            // Removes the third set of elevator trapdoors outright before the eruption.
            for (int i=0; i < elevator_trapdoor3.Length; i++) {
                UnityEngine.Object.Destroy(elevator_trapdoor3[i].gameObject);
            }

            volcano_eruption.SpawnNow();

            // Unlocks the Steam achievement for finishing the level, then hands control to the
            // shared explosive-ending coroutine.
            SteamworksWrapper.Steam.UserStats.UnlockAchievement("volcano_clear");
            level.RunWave("explosive ending", Common.ExplosiveEnding(level, "volcano", "gate1"));
        });
    }

    IEnumerator lava_wave1()
    {
        // Seals the way in and opens the escape route before the lava starts, giving the player
        // 1.5 seconds of alarm warning.
        entrance_door.Close();
        lava_door1.Close();
        escape_door1.Open();
        flood_alarm.UpdateSignal(1.0);

        yield return level.WaitSec(1.5f);

        for (int i = 0; i < lava_trapdoor.Length; i++) {
            lava_trapdoor[i].Open();
        }
        lava_flowing = true;

        // The lava is already rising when lava_door2 opens, and secret_door shuts 12 seconds
        // later.
        yield return level.WaitSec(1f);
        lava_door2.Open();

        yield return level.WaitSec(12f);
        secret_door.Close();

    }

    IEnumerator stop1()
    {
        // Opens the secret and vent passages first, then spawns stop1_guards half a second later,
        // spaced 0.25 seconds apart.
        secret_door.Open();
        vent_door.Open();
        yield return level.WaitSec(0.5f);
        yield return level.SpawnAllTimed(stop1_guards, 0.25f);
    }

    IEnumerator mech_wave1()
    {
        // Arena mode encloses the fight. The mech doors stay shut while the mechs spawn, and open
        // 3 seconds after the last one appears.
        level.StartArena();
        entrance_door2.Close();
        for (int i = 0; i < mech_door.Length; i++) {
            mech_door[i].Close();
        }
        level.StartWaveCounter();

        yield return level.WaitSec(2f);
        yield return level.SpawnAllTimed(mechwarrior, 0.1f);
        yield return level.WaitSec(3f);

        for (int i = 0; i < mech_door.Length; i++) {
            mech_door[i].Open();
        }

        yield return level.WaitForWaveKills(1f);

        // Shuffles the guard array in place so that each run spawns guards in a different order.
        // Later waves reuse this same array.
        Utils.Shuffle(w2_guards);
        level.StartWaveCounter();
        yield return level.SpawnAllTimed(w2_guards, 1f);
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1f);
        yield return level.WaitForWaveKills(0.8f);
        // Unlocks the next switch only after the kill waits finish, which is what makes mech_wave2
        // reachable.
        mech_switch2.IsActive = true;
        level.EndArena();
    }

    IEnumerator mech_wave2()
    {
        level.StartArena();
        for (int i = 0; i < mech_door.Length; i++) {
            mech_door[i].Close();
        }
        // Rewards, mechs and the b guards all spawn while the mech doors are closed. The doors
        // open only before the final w2_guards group.
        Utils.Shuffle(w2_rewards);
        yield return level.SpawnAllTimed(w2_rewards, 0.2f);

        yield return level.SpawnAllTimed(mechwarrior, 0.1f);

        Utils.Shuffle(w2_guards_b);
        yield return level.SpawnAllTimed(w2_guards_b, 1f);

        for (int i = 0; i < mech_door.Length; i++) {
            mech_door[i].Open();
        }

        Utils.Shuffle(w2_guards);
        yield return level.SpawnAllTimed(w2_guards, 1f);

        // Looks up mechwarrior objects by name at this moment, so the wait covers only the mechs
        // that exist when the last guards have spawned.
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior"));
        yield return level.WaitSec(1f);
        mech_switch3.IsActive = true;
        level.EndArena();

    }

    IEnumerator lava_wave2()
    {
        // Closes the mech doors, lights the second alarm and spawns ninjas before the lava is
        // released. The doors and the escape trapdoors open 1.5 seconds after the lava starts.
        for (int i = 0; i < mech_door.Length; i++) {
            mech_door[i].Close();
        }

        flood_alarm2.UpdateSignal(1.0);

        yield return level.WaitSec(1f);

        Utils.Shuffle(w2_ninjas);
        yield return level.SpawnAllTimed(w2_ninjas, 0.25f);
        yield return level.WaitSec(1f);

        for (int i = 0; i < lava_trapdoor2.Length; i++) {
            lava_trapdoor2[i].Open();
        }
        lava_flowing2 = true;

        yield return level.WaitSec(1.5f);
        for (int i = 0; i < mech_door.Length; i++) {
            mech_door[i].Open();
        }

        for (int i = 0; i < escape_trapdoor.Length; i++) {
            escape_trapdoor[i].Open();
        }

        yield return level.WaitSec(20f);
        // Closes secret_door2, which the secret_trigger2 handler opens, 20 seconds after the
        // escape route opens.
        secret_door2.Close();
    }


    IEnumerator elevator_wave1()
    {
        level.StartArena();

        entrance_door3.Close();

        // First of two mech rounds. Each round spawns the mechs behind closed doors, opens the
        // doors after 3 seconds, and then nudges every found mech.
        yield return level.SpawnAllTimed(mechwarrior1, 0.1f);
        yield return level.WaitSec(3f);
        mech_door1.Open();
        mech_door2.Open();

        // Mechs are found after the doors open. Entries that are null are skipped, and each
        // remaining one is sent the OnBecameVisible message.
        mechs = level.objects.FindAll("mechwarrior1");
        for (int i = 0; i < mechs.Length; i++) {
            if (mechs[i] != null) {
                mechs[i].SendMessage("OnBecameVisible");
            }
        }
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior1"));
        yield return level.WaitSec(1f);
        yield return level.SpawnAllTimed(elevator_rewards, 0.2f);

        Utils.Shuffle(elevator_guards);
        yield return level.SpawnAllTimed(elevator_guards, 1f);

        // Opens the first trapdoors, then shuts the mech doors again 1 second later for the second
        // round.
        for (int i = 0; i < elevator_trapdoor1.Length; i++) {
            elevator_trapdoor1[i].Open();
        }

        yield return level.WaitSec(1f);
        mech_door1.Close();
        mech_door2.Close();

        yield return level.SpawnAllTimed(mechwarrior1, 0.1f);
        yield return level.WaitSec(3f);
        mech_door1.Open();
        mech_door2.Open();

        mechs = level.objects.FindAll("mechwarrior1");
        for (int i = 0; i < mechs.Length; i++) {
            if (mechs[i] != null) {
                mechs[i].SendMessage("OnBecameVisible");
            }
        }

        Utils.Shuffle(elevator_guards);
        yield return level.SpawnAllTimed(elevator_guards, 1f);
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior1"));
        yield return level.WaitSec(1f);

        // Also indexes elevator_trapdoor3 with elevator_trapdoor2's indices, so it needs at least
        // as many entries as elevator_trapdoor2.
        for (int i = 0; i < elevator_trapdoor2.Length; i++) {
            elevator_trapdoor2[i].Open();
            elevator_trapdoor3[i].Open();
        }

        // Activating this switch lets the player start the elevator. That in turn sets
        // lava_flowing3 and begins the rising-lava escape.
        elevator_switch4.IsActive = true;

        for (int i = 0; i < lava_trapdoor3.Length; i++) {
            lava_trapdoor3[i].Open();
        }

        level.EndArena();
    }
}
