/*
 * Drives level h4m1 by tying named scene objects to event handlers when an instance is built. The
 * constructor starts the music, stores doors, switches, triggers and spawner groups in fields,
 * connects switches to doors and registers change_state handlers. The first door switch lights the
 * alarm and spawns the door guards. The arena trigger seals door2 and door3 and runs a staged wave
 * that reopens door3 once two mech groups are dead. The exit switch moves on to h4m2, and three
 * triggers each resolve a secret.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityShared.Common;

using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;

// Level: h4m1

public class h4m1_alt_a_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;
    Lamp alarm;
    Door door1a;
    Door door1b;
    Door secret_door;
    Switch door1_switch;
    Spawner[] door_guards;
    Door door2;
    Switch door2_switch;
    Trigger arena_trigger;
    Spawner[] arena_guards;
    Spawner[] arena_rewards;
    Spawner[] ammo_stack;
    Spawner[] mechwarriors1;
    Spawner[] mechwarriors2;
    Door door3;
    Switch exit_switch;
    Trigger secret_trigger;
    Trigger secret_trigger2;
    Trigger secret_trigger3;

    /// <summary>
    /// Entry point: the new instance is not stored here, but the handlers its constructor registers
    /// capture it.
    /// </summary>
    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        new h4m1_alt_a_script(level, callbacks);
    }

    public h4m1_alt_a_script(LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;
        level.Music.Play("levels/hideouts/volcano_research");
        alarm = level.objects.Find<Lamp>("alarm");
        // The alarm starts at signal 0 and is set to 1 only by the door1 switch handler.
        alarm.UpdateSignal(0);
        door1a = level.objects.Find<Door>("door1a");
        door1b = level.objects.Find<Door>("door1b");
        secret_door = level.objects.Find<Door>("secret_door");
        door1_switch = level.objects.Find<Switch>("door1_switch");
        // All three doors hang on one switch, so secret_door follows the same switch as door1a and
        // door1b.
        door1_switch.ConnectTo(door1a);
        door1_switch.ConnectTo(door1b);
        door1_switch.ConnectTo(secret_door);
        door_guards = level.spawners.FindAll("door_guard");
        Events.OnEvent(door1_switch, "change_state", delegate(EventObject owner, object data)
        {
            alarm.UpdateSignal(1);
            level.RunWave("door_guards", door_guards_wave());
        });
        door2 = level.objects.Find<Door>("door2");
        door2_switch = level.objects.Find<Switch>("door2_switch");
        door2_switch.ConnectTo(door2);
        door3 = level.objects.Find<Door>("door3");
        arena_guards = level.spawners.FindAll("arena_guard");
        arena_rewards = level.spawners.FindAll("arena_reward");
        ammo_stack = level.spawners.FindAll("ammo_stack");
        mechwarriors1 = level.spawners.FindAll("mechwarrior1");
        mechwarriors2 = level.spawners.FindAll("mechwarrior2");
        arena_trigger = level.objects.Find<Trigger>("arena_trigger");
        Events.OnEvent(arena_trigger, "change_state", delegate(EventObject owner, object data)
        {
            // Both arena doors close before the wave starts, and only door3 is reopened, at the
            // end of arena_wave.
            door2.Close();
            door3.Close();
            level.RunWave("arena_wave", arena_wave());
        });
        exit_switch = level.objects.Find<Switch>("exit_switch");
        Events.OnEvent(exit_switch, "change_state", delegate(EventObject owner, object data)
        {
            level.NextLevel("h4m2");
        });
        // The total of 3 matches the three secret triggers registered below, each of which calls
        // ResolveSecret on every change_state.
        level.TotalSecrets = 3;
        secret_trigger = level.objects.Find<Trigger>("secret_trigger");
        Events.OnEvent(secret_trigger, "change_state", delegate(EventObject owner, object data)
        {
            level.ResolveSecret();
        });
        secret_trigger2 = level.objects.Find<Trigger>("secret_trigger2");
        Events.OnEvent(secret_trigger2, "change_state", delegate(EventObject owner, object data)
        {
            level.ResolveSecret();
        });
        secret_trigger3 = level.objects.Find<Trigger>("secret_trigger3");
        Events.OnEvent(secret_trigger3, "change_state", delegate(EventObject owner, object data)
        {
            level.ResolveSecret();
        });
    }

    IEnumerator door_guards_wave()
    {
        yield return level.SpawnAllTimed(door_guards, 0.1f);
    }

    /// <summary>
    /// Staged fight: spawn mechwarriors1 with step 1, wait until every object named mechwarrior1 is
    /// dead and pause 2 seconds. Then spawn rewards, ammo, guards and mechwarriors2, wait for those
    /// mechs to die, pause again and reopen door3.
    /// </summary>
    IEnumerator arena_wave()
    {
        yield return level.SpawnAllTimed(mechwarriors1, 1f);
        // This lookup runs only after the spawn step above has finished, so it finds the
        // mechwarrior1 objects that step created.
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior1"));
        yield return level.WaitSec(2);
        Utils.Shuffle(arena_rewards);
        yield return level.SpawnAllTimed(arena_rewards, 0.625f);
        yield return level.SpawnAllTimed(ammo_stack, 0.1f);
        Utils.Shuffle(arena_guards);
        yield return level.SpawnAllTimed(arena_guards, 1.5f);
        yield return level.SpawnAllTimed(mechwarriors2, 0.01f);
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior2"));
        yield return level.WaitSec(2);
        door3.Open();
    }
}
