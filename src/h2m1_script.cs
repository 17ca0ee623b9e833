/*
 * Scripts one level: it plays the level music, wires switches to doors, and registers trigger and
 * switch callbacks that start spawn waves and an arena sequence. It also installs a per-frame
 * update that swings two saws back and forth. The constructor does all the setup, and the
 * coroutines below run only when the level starts them through RunWave. The level API and
 * callbacks are stored in fields that the registered delegates and coroutines read later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Player;
using Butcher.Game.Objects;
using UnityShared.Common;

public class h2m1_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;

    Switch elevator_switch1a, elevator_switch1b;
    Door elevator1;

    Switch ch1_switch1;
    Door ch1_door1, ch1_door2;

    Switch ch1_switch2;
    Door ch1_door3;

    Switch elevator_switch2a, elevator_switch2b;
    Door elevator2;

    Switch elevator_switch3b, elevator_switch3a;
    Door elevator3;

    Saw sawspider1;
    float sawspider1_start_x;
    Vector3 sawspider1_pos;

    Saw sawspider2;
    float sawspider2_start_y;
    Vector3 sawspider2_pos;

    float frames;

    Trigger secret_trigger;

    Trigger surprise_trigger;
    Spawner[] surprise_guards;

    Trigger surprise_trigger2;
    Spawner[] surprise_guards2;

    Spawner[] arena_guards_w1;
    Spawner[] arena_guards_w2;
    Spawner[] arena_rewards;

    Trigger surprise_trigger3;
    Spawner[] surprise_guards3;

    Door skull_door;

    /// <summary>
    /// Entry point; the new instance is not kept here, and its fields are used only through the
    /// delegates and waves it registers with the level.
    /// </summary>
    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        new h2m1_script(level, callbacks);
    }

	public h2m1_script(LevelAPI level, ScriptCallbacks callbacks)
	{
        this.level = level;
        this.callbacks = callbacks;

        level.Music.Play("levels/hideouts/old_military_base");

        // In speedrun mode the player gets three weapons at the start.
        if (ScriptEnvironment.IsSpeedrunning)
        {
            level.player.GiveWeapon(Butcher.Game.WeaponName.Launcher);
            level.player.GiveWeapon(Butcher.Game.WeaponName.Slavedriver);
            level.player.GiveWeapon(Butcher.Game.WeaponName.Daggers);
        }

        // ELEVATOR 1

        elevator_switch1a = level.objects.Find<Switch>("elevator_switch1a");
        elevator_switch1b = level.objects.Find<Switch>("elevator_switch1b");
        elevator1 = level.objects.Find<Door>("elevator1");
        // Each elevator pair is cross-linked through CircuitFlow.NOT, and only the "a" switch is
        // connected to the door. The same pattern repeats for elevators 2 and 3.
        elevator_switch1a.ConnectTo(CircuitFlow.NOT(elevator_switch1b));
        elevator_switch1b.ConnectTo(CircuitFlow.NOT(elevator_switch1a));
        elevator_switch1a.ConnectTo(elevator1);

        ch1_switch1 = level.objects.Find<Switch>("ch1_switch1");
        ch1_door1 = level.objects.Find<Door>("ch1_door1");
        ch1_door2 = level.objects.Find<Door>("ch1_door2");
        // One switch drives both doors; the arena coroutine also closes and reopens these two
        // doors directly.
        ch1_switch1.ConnectTo(ch1_door1);
        ch1_switch1.ConnectTo(ch1_door2);

        ch1_switch2 = level.objects.Find<Switch>("ch1_switch2");
        // ch1_door3 gets no switch connection; it opens only at the end of the arena coroutine.
        ch1_door3 = level.objects.Find<Door>("ch1_door3");

        surprise_guards = level.spawners.FindAll("surprise_guard");
        surprise_trigger = level.objects.Find<Trigger>("surprise_trigger");
        surprise_trigger.OnEvent("change_state", delegate (EventObject owner, object data) {
            level.RunWave("surprise", surprise());
        });

        surprise_guards2 = level.spawners.FindAll("surprise_guard2");
        surprise_trigger2 = level.objects.Find<Trigger>("surprise_trigger2");
        surprise_trigger2.OnEvent("change_state", delegate (EventObject owner, object data) {
            level.RunWave("surprise2", surprise2());
        });

        arena_guards_w1 = level.spawners.FindAll("arena_guard_w1");
        arena_guards_w2 = level.spawners.FindAll("arena_guard_w2");
        arena_rewards = level.spawners.FindAll("arena_reward");
        // A state change on ch1_switch2 starts the arena wave rather than moving a door.
        ch1_switch2.OnEvent("change_state", delegate (EventObject owner, object data) {
            level.RunWave("arena", arena());
        });

        // ELEVATOR 2

        elevator_switch2a = level.objects.Find<Switch>("elevator_switch2a");
        elevator_switch2b = level.objects.Find<Switch>("elevator_switch2b");
        elevator2 = level.objects.Find<Door>("elevator2");
        elevator_switch2a.ConnectTo(CircuitFlow.NOT(elevator_switch2b));
        elevator_switch2b.ConnectTo(CircuitFlow.NOT(elevator_switch2a));
        elevator_switch2a.ConnectTo(elevator2);

        // ELEVATOR 3

        elevator_switch3a = level.objects.Find<Switch>("elevator_switch3a");
        elevator_switch3b = level.objects.Find<Switch>("elevator_switch3b");
        elevator3 = level.objects.Find<Door>("elevator3");
        elevator_switch3a.ConnectTo(CircuitFlow.NOT(elevator_switch3b));
        elevator_switch3b.ConnectTo(CircuitFlow.NOT(elevator_switch3a));
        elevator_switch3a.ConnectTo(elevator3);

        surprise_guards3 = level.spawners.FindAll("surprise_guard3");
        surprise_trigger3 = level.objects.Find<Trigger>("surprise_trigger3");
        surprise_trigger3.OnEvent("change_state", delegate (EventObject owner, object data) {
            level.RunWave("surprise3", surprise3());
        });

        // SAWSPIDER

        sawspider1 = level.objects.Find<Saw>("sawspider1");
        sawspider1_start_x = sawspider1.transform.position.x;
        // The full starting position is cached so the update changes only one axis and keeps the
        // saw's other coordinates.
        sawspider1_pos = sawspider1.transform.position;

        sawspider2 = level.objects.Find<Saw>("sawspider2");
        sawspider2_start_y = sawspider2.transform.position.y;
        sawspider2_pos = sawspider2.transform.position;

        frames = 0f;
        callbacks.update = delegate {
            // The sine argument is LevelFrames times pi/360, so each full swing takes 720 frames.
            // For example, at frame 180 the sine is 1: sawspider1 is 150 right of its start x, and
            // sawspider2 is 165 below its start y.
            frames = level.LevelFrames * Mathf.Deg2Rad;
            sawspider1_pos.x = sawspider1_start_x + Mathf.Sin(frames * 0.5f) * 150f;
            sawspider1.transform.position = sawspider1_pos;
            // The minus sign keeps the two saws in phase but moving in opposite directions along
            // their axes.
            sawspider2_pos.y = sawspider2_start_y - Mathf.Sin(frames * 0.5f) * 165f;
            sawspider2.transform.position = sawspider2_pos;
        };

        secret_trigger = level.objects.Find<Trigger>("secret_trigger");
        skull_door = level.objects.Find<Door>("skull_door");
        secret_trigger.OnEvent("change_state", delegate (EventObject owner, object data) {
            // Spawns at once every spawner matched by the "^secret" pattern with option "i".
            level.SpawnAllNow(level.spawners.FindAll(UnityShared.Common.Utils.Regex("^secret", "i")));
        });
	}

    /// <summary>
    /// Each surprise coroutine spawns its guard group with a 0.25f timing value.
    /// </summary>
    IEnumerator surprise()
    {
        yield return level.SpawnAllTimed(surprise_guards, 0.25f);
    }

    IEnumerator surprise2()
    {
        yield return level.SpawnAllTimed(surprise_guards2, 0.25f);
    }

    IEnumerator surprise3()
    {
        yield return level.SpawnAllTimed(surprise_guards3, 0.25f);
    }

    IEnumerator arena()
    {
        // The arena closes the entry doors, runs three waves and then reopens them.
        level.StartArena();

        ch1_door1.Close();
        ch1_door2.Close();
        // A new wave counter is started before each wave's spawns, and the kill wait after each
        // wave follows it.
        level.StartWaveCounter();
        // The array is shuffled in place, so each run and each reuse spawns these guards in a
        // different order.
        UnityShared.Common.Utils.Shuffle(arena_guards_w1);
        yield return level.SpawnAllTimed(arena_guards_w1, 1f);
        // The first two waves wait with 0.8f and the final wave with 1f.
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(arena_guards_w2);
        yield return level.SpawnAllTimed(arena_guards_w2, 1f);
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(0.5f);
        // Rewards spawn after the second wave, before the final combined wave.
        yield return level.SpawnAllTimed(arena_rewards, 0.25f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(arena_guards_w1);
        UnityShared.Common.Utils.Shuffle(arena_guards_w2);
        // The last wave reuses both groups, reshuffled, with a shorter 0.75f timing.
        yield return level.SpawnAllTimed(arena_guards_w1, 0.75f);
        yield return level.SpawnAllTimed(arena_guards_w2, 0.75f);
        yield return level.WaitForWaveKills(1f);
        level.EndArena();
        ch1_door1.Open();
        ch1_door2.Open();
        // ch1_door3 opens only here, after the final wave's kill wait has finished.
        ch1_door3.Open();
    }
}
