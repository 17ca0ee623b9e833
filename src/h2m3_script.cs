/*
 * Runs one level's script: the constructor looks up doors, switches, trigger, lamps and spawners
 * by name, wires switches to doors, and registers handlers that start coroutines through
 * level.RunWave. The c0 trigger starts a guard wave, and the c1 wave switch starts an arena of
 * three waves in which each wave ends by starting the next. The spawner arrays are fields filled
 * in the constructor and read later by the wave coroutines. SetupSaws replaces callbacks.update
 * with a per-frame closure that moves two saws, and SetupSecrets wires two hidden areas.
 */
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using Butcher.Game.Weapons;
using Butcher.Core;
using UnityEngine;
using UnityShared;
using UnityShared.Common;
using System.Collections;
using System.Collections.Generic;

public class h2m3_script {
    private LevelAPI level;
    private ScriptCallbacks callbacks;
    private Saw c0_saw;
    private Saw c1_saw;
    private Door c0_door;
    private Switch c0_switch;
    private Door c1_door_left;
    private Switch c1_switch_left;
    private Switch c1_wave_switch;
    private Door c1_door_right1;
    private Door c1_door_right2;
    private Door c1_door_right3;
    private Door c1_door_right4;
    private Trigger c0_wave_trigger;
    private Spawner[] c0_guards_spawners;
    private Spawner[] c1_w1_guards_spawners;
    private Spawner[] c1_w2_guards_spawners;
    private Spawner[] c1_w3_guards_spawners;
    private Spawner[] c1_w1_health;
    private Spawner[] c1_w1_armor;
    private Spawner[] c1_w1_weapons;
    private Spawner[] c1_w2_health;
    private Spawner[] c1_w2_armor;
    private Spawner[] c1_w2_weapons;
    private Spawner[] c1_w3_armor;
    private Spawner[] c1_w3_health;
    private Lamp alarm;

    /// <summary>
    /// The new instance is not stored; the handlers registered in the constructor call instance
    /// methods, so they capture it.
    /// </summary>
    public static void Run (LevelAPI level, ScriptCallbacks callbacks)
    {
        new h2m3_script (level, callbacks);
    }

    public h2m3_script (LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;

        // When speedrunning, the player gets these weapons at the start instead of collecting
        // them.
        if (ScriptEnvironment.IsSpeedrunning) {
            level.player.GiveWeapon (WeaponName.Minigun);
            level.player.GiveWeapon (WeaponName.RocketLauncher);
            level.player.GiveWeapon (WeaponName.Pistol);
        }

        level.Music.Play ("levels/hideouts/old_military_base");

        c0_door = level.objects.Find<Door>("c0_door");
        c0_switch = level.objects.Find<Switch>("c0_switch");
        c1_door_left = level.objects.Find<Door>("c1_door_left");
        c1_switch_left = level.objects.Find<Switch>("c1_switch_left");
        c1_wave_switch = level.objects.Find<Switch>("c1_wave_switch");
        c1_door_right1 = level.objects.Find<Door>("c1_door_right1");
        c1_door_right2 = level.objects.Find<Door>("c1_door_right2");
        c1_door_right3 = level.objects.Find<Door>("c1_door_right3");
        c1_door_right4 = level.objects.Find<Door>("c1_door_right4");

        c0_switch.ConnectTo (c0_door);
        c1_switch_left.ConnectTo (c1_door_left);

        c0_wave_trigger = level.objects.Find<Trigger>("c0_wave_trigger");
        // The regex is a case-insensitive prefix match. The array is shuffled once here, so every
        // run of ninja_wave spawns in that one order.
        c0_guards_spawners = level.spawners.FindAll (Utils.Regex ("^c0_guard", "i"));
        Utils.Shuffle (c0_guards_spawners);
        // The handler ignores the trigger's new state and starts wave "c0" on every change_state
        // event.
        Events.OnEvent (c0_wave_trigger, "change_state", (owner, data) => {
            level.RunWave ("c0", ninja_wave ());
        });

        c1_w1_guards_spawners = level.spawners.FindAll (Utils.Regex ("^c1_w1_guard", "i"));
        c1_w2_guards_spawners = level.spawners.FindAll (Utils.Regex ("^c1_w2_guard", "i"));
        c1_w3_guards_spawners = level.spawners.FindAll (Utils.Regex ("^c1_w3_guard", "i"));

        c1_w1_health = level.spawners.FindAll (Utils.Regex ("^c1_w1_health", "i"));
        c1_w1_armor = level.spawners.FindAll (Utils.Regex ("^c1_w1_armor", "i"));
        c1_w1_weapons = level.spawners.FindAll (Utils.Regex ("^c1_w1_gun", "i"));

        c1_w2_health = level.spawners.FindAll (Utils.Regex ("^c1_w2_health", "i"));
        c1_w2_armor = level.spawners.FindAll (Utils.Regex ("^c1_w2_armor", "i"));
        c1_w2_weapons = level.spawners.FindAll (Utils.Regex ("^c1_w2_gun", "i"));

        c1_w3_health = level.spawners.FindAll (Utils.Regex ("^c1_w3_health", "i"));
        c1_w3_armor = level.spawners.FindAll (Utils.Regex ("^c1_w3_armor", "i"));

        alarm = level.objects.Find<Lamp>("alarm");
        // The alarm stays off until wave1 sets its signal to 1.
        alarm.UpdateSignal(0d);

        Events.OnEvent (c1_wave_switch, "change_state", (owner, data) => {
            level.RunWave ("c1_w1", wave1 ());
        });

        SetupSaws (level, callbacks);
        SetupSecrets (level);
    }

    private void SetupSaws (LevelAPI level, ScriptCallbacks callbacks) {
        c0_saw = level.objects.Find<Saw>("c0_saw");
        c1_saw = level.objects.Find<Saw>("c1_saw");

        // Start positions are read once. c0_pos and c1_pos are Vector3 struct copies that the
        // closure edits and writes back each frame.
        var c0_start_x = c0_saw.transform.position.x;
        var c1_start_x = c1_saw.transform.position.x;
        var c1_start_y = c1_saw.transform.position.y;
        var c0_pos = c0_saw.transform.position;
        var c1_pos = c1_saw.transform.position;

        // Phases are in radians, and the c1 cycle is 10π. Over [1.5π,2.5π] and [6.5π,7.5π], x is
        // pinned, so y alone sweeps between -72 and +72. Over [4π,5π] and [9π,10π], y is pinned,
        // so x alone sweeps between +72 and -72. Elsewhere the saw circles with radius 72. Each
        // boundary falls where the pinned cosine or sine is 0, so the motion has no jump.
        var c1_saw_full_cycle = Mathf.PI * 10f;
        var c1_saw_vertical_slide1_a = Mathf.PI * 1.5f;
        var c1_saw_vertical_slide1_b = Mathf.PI * 2.5f;
        var c1_saw_horizontal_slide1_a = Mathf.PI * 4;
        var c1_saw_horizontal_slide1_b = Mathf.PI * 5;
        var c1_saw_vertical_slide2_a = Mathf.PI * 6.5f;
        var c1_saw_vertical_slide2_b = Mathf.PI * 7.5f;
        var c1_saw_horizontal_slide2_a = Mathf.PI * 9f;
        var c1_saw_horizontal_slide2_b = Mathf.PI * 10f;

        float frames = 0f;
        float c1_saw_frames = 0f;

        var c0_saw_transform = c0_saw.transform;
        var c1_saw_transform = c1_saw.transform;

        callbacks.update = () => {
            // Treats the frame count as degrees, giving about 57.3 frames per radian. With the
            // factor 0.5, c0 swings ±56 over a 720-frame period. With the factor 0.7, c1 repeats
            // every 1800/0.7 ≈ 2571 frames.
            frames = level.LevelFrames * Mathf.Deg2Rad;

            c0_pos.x = c0_start_x + Mathf.Sin (frames * 0.5f) * 56f;

            // Mathf.Repeat wraps the phase into [0,10π), so the slide ranges above are tested
            // against one cycle.
            c1_saw_frames = Mathf.Repeat (frames * 0.7f, c1_saw_full_cycle);

            if ((c1_saw_frames >= c1_saw_vertical_slide1_a && c1_saw_frames <= c1_saw_vertical_slide1_b) ||
                (c1_saw_frames >= c1_saw_vertical_slide2_a && c1_saw_frames <= c1_saw_vertical_slide2_b))
            {
                c1_pos.x = c1_start_x;
            } else {
                c1_pos.x = c1_start_x + Mathf.Cos (c1_saw_frames) * 72f;
            }

            if ((c1_saw_frames >= c1_saw_horizontal_slide1_a && c1_saw_frames <= c1_saw_horizontal_slide1_b) ||
                (c1_saw_frames >= c1_saw_horizontal_slide2_a && c1_saw_frames <= c1_saw_horizontal_slide2_b))
            {
                c1_pos.y = c1_start_y;
            } else {
                c1_pos.y = c1_start_y + Mathf.Sin (c1_saw_frames) * 72f;
            }

            // Assigning the edited copies is what actually moves the saws.
            c0_saw_transform.position = c0_pos;
            c1_saw_transform.position = c1_pos;
        };
    }

    private static void SetupSecrets(LevelAPI level)
    {
        var secret_lamp = level.objects.Find<Lamp>("secret1_lamp");
        // The pattern has no anchor, so any name containing "secret_door" followed by digits
        // matches. The sorted order is the order in which secret1 opens the doors.
        var secret_door = level.objects.FindAll<Door>(Utils.Regex("secret_door[0-9]+", "i"));
        Utils.SortByName(secret_door);

        // Starts polling the lamp as soon as the level loads.
        level.RunWave("secret1", secret1(secret_lamp, secret_door));

        var secret2_trigger = level.objects.Find<Trigger>("secret2_trigger");
        var secret2_switch = level.objects.Find<Switch>("secret2_switch");
        var secret2_doors = level.objects.FindAll<Door>(Utils.Regex("secret2_door[0-9]+", "i"));
        var secret2_lamp_on = level.objects.Find<Lamp>("secret2_lamp_on");
        var secret2_lamp_off = level.objects.Find<Lamp>("secret2_lamp_off");
        var secret2_door = level.objects.Find<Door>("secret2_switch_door");

        Utils.SortByName(secret2_doors);

        // Links each door to the next through a 0.5s delay. The last door gets no outgoing link,
        // and with a single door the loop does not run.
        for (int i = 0; i <= secret2_doors.Length - 2; ++i) {
            secret2_doors[i].ConnectTo(CircuitFlow.DELAY(secret2_doors[i+1], 0.5f));
        }

        // A signal from the switch enters the first door and cascades along the chain, one door
        // every 0.5s.
        secret2_switch.ConnectTo(secret2_doors[0]);
        secret2_trigger.ConnectTo(secret2_door);

        // The initial lamp signals match the state the handler below sets when the trigger is off.
        secret2_lamp_on.UpdateSignal(0);
        secret2_lamp_off.UpdateSignal(1);

        Events.OnEvent(secret2_trigger, "change_state", (sender, data) => {
            // The handler reads the trigger's current State and ignores the event data.
            if (CircuitSignal.IsON(secret2_trigger.State)) {
                secret2_lamp_on.UpdateSignal(1);
                secret2_lamp_off.UpdateSignal(0);
            } else {
                secret2_lamp_on.UpdateSignal(0);
                secret2_lamp_off.UpdateSignal(1);
            }
        });
    }

    /// <summary>
    /// Checks every 0.2s until the lamp's life reaches 0 or below. It then opens the doors in array
    /// order, 0.5s apart, and breaks out, so the coroutine finishes. The WaitForSeconds interval is
    /// built once and reused on every poll.
    /// </summary>
    private static IEnumerator secret1(Lamp secret_lamp, Door[] secret_door)
    {
        var interval = new WaitForSeconds(0.2f);
        while (true) {
            if (secret_lamp.life <= 0) {
                for (int j = 0; j < secret_door.Length; ++j) {
                    secret_door[j].Open();

                    yield return new WaitForSeconds(0.5f);
                }

                break;
            }

            yield return interval;
        }
    }

    /// <summary>
    /// Spawns each c0 spawner once, 1.5s apart. The loop bound i &lt;= Length-1 covers the same
    /// indices as i &lt; Length.
    /// </summary>
    private IEnumerator ninja_wave () {
        for (int i = 0; i <= c0_guards_spawners.Length - 1; i++) {
            c0_guards_spawners[i].Spawn ();
            yield return level.WaitSec (1.5f);
        }
    }

    private IEnumerator wave1 () {
        // Closes the left door behind the player and opens the first right door before any guard
        // spawns.
        level.StartArena ();
        c1_door_left.Close ();
        c1_door_right1.Open ();
        alarm.UpdateSignal(1d);

        Utils.Shuffle (c1_w1_guards_spawners);

        yield return level.WaitSec (1f);

        // The wave counter starts after the 1s pause and before the guards spawn.
        level.StartWaveCounter ();
        yield return level.SpawnAllTimed (c1_w1_guards_spawners, 1f);

        yield return level.WaitForWaveKills (0.8f);
        yield return level.WaitSec (2);

        // Health, armor and weapon pickups appear only after the kill wait and a 2s pause.
        yield return level.SpawnAllTimed (c1_w1_health, 0.1f);
        yield return level.SpawnAllTimed (c1_w1_armor, 0.1f);
        yield return level.SpawnAllTimed (c1_w1_weapons, 0.1f);

        c1_door_right1.OpeningSpeed = 0.5f;
        // wave2 is started from the last step of wave1, so the waves run strictly in sequence.
        level.RunWave ("c1_w2", wave2 ());
    }

    private IEnumerator wave2 () {
        c1_door_right2.Open ();

        Utils.Shuffle (c1_w2_guards_spawners);

        yield return level.WaitSec (1f);

        level.StartWaveCounter ();
        yield return level.SpawnAllTimed (c1_w2_guards_spawners, 1f);

        yield return level.WaitForWaveKills (0.8f);
        yield return level.WaitSec (2);

        yield return level.SpawnAllTimed (c1_w2_health, 0.1f);
        yield return level.SpawnAllTimed (c1_w2_armor, 0.1f);
        yield return level.SpawnAllTimed (c1_w2_weapons, 0.1f);

        c1_door_right2.OpeningSpeed = 0.5f;
        level.RunWave ("c1_w3", wave3 ());
    }

    private IEnumerator wave3 () {
        c1_door_right3.Open ();

        // Shuffles again the wave 1 and wave 2 guard spawners so those groups return in a new
        // order alongside the wave 3 group.
        Utils.Shuffle (c1_w1_guards_spawners);
        Utils.Shuffle (c1_w2_guards_spawners);
        Utils.Shuffle (c1_w3_guards_spawners);

        // Here the counter is started once, before the 1s pause, and stays running across all
        // three timed spawn groups.
        level.StartWaveCounter ();

        yield return level.WaitSec (1f);
        yield return level.SpawnAllTimed (c1_w1_guards_spawners, 0.5f);
        yield return level.WaitSec (2);

        yield return level.SpawnAllTimed (c1_w2_guards_spawners, 1f);
        yield return level.WaitSec (2);

        yield return level.SpawnAllTimed (c1_w3_guards_spawners, 1.5f);
        yield return level.WaitForWaveKills (0.8f);
        yield return level.WaitSec (2);

        // This wave drops only health and armor.
        yield return level.SpawnAllTimed (c1_w3_health, 0.1f);
        yield return level.SpawnAllTimed (c1_w3_armor, 0.1f);

        yield return level.WaitSec (2);

        c1_door_right3.OpeningSpeed = 0.5f;
        // Opens the exit door and ends the arena, which ends the chain started by c1_wave_switch.
        c1_door_right4.Open ();
        level.EndArena ();
    }
}
