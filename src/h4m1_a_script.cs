/*
 * Runs a volcano level. A switch opens three doors at once, lights the alarm and spawns door
 * guards. An arena trigger closes door2 and door3 and starts arena_wave, which opens door3 again
 * after the second mech group dies. An exit switch loads h4m2, and three triggers each resolve one
 * secret out of a total of three.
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

public class h4m1_a_script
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

    public static void Run(LevelAPI level, ScriptCallbacks callbacks) => new h4m1_a_script(level, callbacks);

    public h4m1_a_script(LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;

        level.Music.Play("levels/hideouts/volcano_research");

        alarm = level.objects.Find<Lamp>("alarm");
        alarm.UpdateSignal(0);

        door1a = level.objects.Find<Door>("door1a");
        door1b = level.objects.Find<Door>("door1b");
        secret_door = level.objects.Find<Door>("secret_door");
        door1_switch = level.objects.Find<Switch>("door1_switch");
        door1_switch.ConnectTo(door1a);
        // One switch drives door1a, door1b and secret_door together.
        door1_switch.ConnectTo(door1b);
        door1_switch.ConnectTo(secret_door);

        door_guards = level.spawners.FindAll("door_guard");

        // Lights the alarm and spawns the door guards 0.1 s apart through a separate wave.
        door1_switch.OnEvent("change_state", (owner, data) =>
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
        // Closing door2 and door3 traps the player in the arena; only door3 is opened again, at
        // the end of arena_wave.
        arena_trigger.OnEvent("change_state", (owner, data) =>
        {
            door2.Close();
            door3.Close();
            level.RunWave("arena_wave", arena_wave());
        });
        
        exit_switch = level.objects.Find<Switch>("exit_switch");
        exit_switch.OnEvent("change_state", (owner, data) =>
        {
            level.NextLevel("h4m2");
        });

        // The total of 3 matches the three secret triggers registered below, and each of them
        // calls ResolveSecret.
        level.TotalSecrets = 3;

        secret_trigger = level.objects.Find<Trigger>("secret_trigger");
        secret_trigger.OnEvent("change_state", (owner, data) =>
        {
            level.ResolveSecret();
        });
        
        secret_trigger2 = level.objects.Find<Trigger>("secret_trigger2");
        secret_trigger2.OnEvent("change_state", (owner, data) =>
        {
            level.ResolveSecret();
        });
        
        secret_trigger3 = level.objects.Find<Trigger>("secret_trigger3");
        secret_trigger3.OnEvent("change_state", (owner, data) =>
        {
            level.ResolveSecret();
        });
    }

    IEnumerator door_guards_wave()
    {
        yield return level.SpawnAllTimed(door_guards, 0.1f);
    }

    IEnumerator arena_wave()
    {
        yield return level.SpawnAllTimed(mechwarriors1, 1f);
        // Waits on the objects found under the name mechwarrior1 once the spawning has finished,
        // then pauses 2 s before the rewards.
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior1"));
        yield return level.WaitSec(2);

        // The rewards spawn in shuffled order 0.625 s apart, followed by the ammo stacks.
        Utils.Shuffle(arena_rewards);
        yield return level.SpawnAllTimed(arena_rewards, 0.625f);
        yield return level.SpawnAllTimed(ammo_stack, 0.1f);
        
        Utils.Shuffle(arena_guards);
        yield return level.SpawnAllTimed(arena_guards, 1.5f);
        
        // The second mech group spawns almost at once after the guards; the guards are not waited
        // on.
        yield return level.SpawnAllTimed(mechwarriors2, 0.01f);
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mechwarrior2"));
        yield return level.WaitSec(2);

        // door3 opens once every mechwarrior2 object has died, even if some guards are still
        // alive.
        door3.Open();
    }
}
