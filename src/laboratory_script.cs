/*
 * Runs a laboratory level with a scripted arena. lab_switch is linked to lab_door. When the
 * wave_start switch changes state, the animal traps and the arena door open, each animal found is
 * given a new init point, and a three-phase arena wave starts. The spawner arrays and exit_door
 * are kept on the instance for that wave, which opens wave_exit2 only after the last phase.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityShared.Common;
using UnityShared.Input;
using UnityShared.Sound;
using Butcher.Core;
using Butcher.CameraUtils;
using Butcher.Game;
using Butcher.Game.AI;
using Butcher.Game.Actors;
using Butcher.Game.Camp;
using Butcher.Game.Components;
using Butcher.Game.Effects;
using Butcher.Game.Environment;
using Butcher.Game.Flow;
using Butcher.Game.Guns;
using Butcher.Game.Inventory;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Level.TileMaps;
using Butcher.Game.Objects;
using Butcher.Game.Particles;
using Butcher.Game.UI;
using Butcher.Game.Debug;
using Butcher.Game.Weapons;
using Butcher.Game.Weapons.Projectiles;

public class laboratory_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;

    Spawner[] arena_guards;
    Spawner[] arena_rewards;
    Spawner[] suiciders;

    Door exit_door;
    
    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        new laboratory_script(level, callbacks);
    }

    public laboratory_script(LevelAPI level, ScriptCallbacks callbacks)
    {

        this.level = level;
        this.callbacks = callbacks;

        var parallax1 = LevelManager.Instance.parallax1; var parallax2 = LevelManager.Instance.parallax2;

        parallax1.Rotation = 0f;
        parallax2.Rotation = 0f;
        // Same spin as the gate level: 0.1 is added to each layer per update call.
        callbacks.update = () =>
        {
            parallax1.Rotation += 0.1f;
            parallax2.Rotation += 0.1f;
        };

        var lab_door = level.objects.Find<Door>("lab_door");

        level.objects.Find<Switch>("lab_switch").ConnectTo(lab_door);

        var trigger = level.objects.Find<Switch>("wave_start");

        arena_guards = level.spawners.FindAll("wave_guard");
        suiciders = level.spawners.FindAll("suicider");
        arena_rewards = level.spawners.FindAll("reward");
        
        var animals_trap1 = level.objects.Find<Door>("animals_trap1");
        var animals_trap2 = level.objects.Find<Door>("animals_trap2");
        var animals = level.objects.FindAll<VultureController>("animal");
        var init_point = level.spawners.Find("new_init_point");
        var arena_door = level.objects.Find<Door>("wave_exit");

        exit_door = level.objects.Find<Door>("wave_exit2");

        Events.OnEvent(trigger, "change_state",
            (sender, data) =>
            {
                animals_trap1.Open();
                animals_trap2.Open();
                arena_door.Open();

                // Each VultureController found at load gets the position of new_init_point, read
                // at the moment the switch fires.
                for(int i = 0; i < animals.Length; i++)
                {
                    animals[i].initPoint = init_point.transform.position;
                }

                level.RunWave("arena", arena_wave());
            }
        );
    }
    
    IEnumerator arena_wave()
    {
        level.StartArena();
        level.StartWaveCounter();
        // Shuffle is applied to the stored array, so each pass spawns the same guards in a new
        // order. Guards come in twice per phase.
        Utils.Shuffle(arena_guards);
        yield return level.SpawnAllTimed(arena_guards, 1f);
        Utils.Shuffle(arena_guards);
        yield return level.SpawnAllTimed(arena_guards, 1f);
        // Each phase opens with StartWaveCounter and closes on WaitForWaveKills before the next
        // one begins.
        yield return level.WaitForWaveKills(0.8f);

        yield return level.WaitSec(1f);

        level.StartWaveCounter();
        Utils.Shuffle(suiciders);
        yield return level.SpawnAllTimed(suiciders, 2f);
        yield return level.WaitForWaveKills(1f);

        // Rewards spawn after the suicider phase, 0.2 s apart, with no kill wait.
        yield return level.SpawnAllTimed(arena_rewards, 0.2f);

        level.StartWaveCounter();
        Utils.Shuffle(arena_guards);
        // The third phase repeats the first, with 0.5 passed in place of 1.
        yield return level.SpawnAllTimed(arena_guards, 0.5f);
        Utils.Shuffle(arena_guards);
        yield return level.SpawnAllTimed(arena_guards, 0.5f);
        yield return level.WaitForWaveKills(0.8f);

        // The exit opens only after EndArena, once the last phase's kill wait returns.
        level.EndArena();
        exit_door.Open();
    }
}
