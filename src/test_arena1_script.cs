/*
 * Scripts a small test arena in which music intensity is driven through the "action" parameter. A
 * trigger raises that parameter, a switch starts one coroutine of guard and mech waves, and a
 * teleport loads the next level. The coroutine spawns each group, waits for every actor of that
 * name to die and drops rewards, and at the end it opens final_door.
 */
using System.Collections;
using UnityEngine;
using UnityShared.Common;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Actors;
using Butcher.Game.Level.Terrain;
using Butcher.Game.Objects;

public class test_arena1_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;
    Spawner[] mechs1, mechs2, guards_wave1, guards_wave2;
    Switch wave1_switch;
    Spawner[] rewards_wave1, rewards_wave2;
    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        new test_arena1_script(level, callbacks);
    }
    public test_arena1_script(LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;
        level.Music.Play("levels/arenas/test_arena");
        level.Music.SetParam("action", 0);

        mechs1 = level.spawners.FindAll("mech1");
        mechs2 = level.spawners.FindAll("mech2");
        guards_wave1 = level.spawners.FindAll("guards1");
        // Matches names that are exactly guards1 or guards2, so wave 2 includes the wave 1
        // spawners as well.
        guards_wave2 = level.spawners.FindAll(Utils.Regex("^(?:guards1|guards2)$", "i"));
        // rewards_wave1 takes names ending in reward, and rewards_wave2 also accepts a trailing 2.
        // For example, a name ending in reward2 is only in the second set.
        rewards_wave1 = level.spawners.FindAll(Utils.Regex("reward$", "i"));
        rewards_wave2 = level.spawners.FindAll(Utils.Regex("reward(?:2){0,1}$", "i"));

        level.objects.Find<Trigger>("suspense_trigger").OnEvent ("change_state", (owner, data)=> 
        {
            level.Music.SetParam("action", 1);
        });
        wave1_switch = level.objects.Find<Switch>("wave1_switch");
        // Starts the whole wave sequence through RunWave.
        wave1_switch.OnEvent ("change_state", (owner, data)=> 
        {
            level.RunWave ("wave1", mech_wave1());
        });
        level.objects.Find<Teleport>("teleport").OnEvent ("teleport_end", (owner, data)=> 
        {
            level.NextLevel("gate1");
        });


    }

    IEnumerator mech_wave1()
    {
        // The action value steps up as the fight grows, drops back to 2 between groups and falls
        // to 1 at the end.
        level.Music.SetParam("action", 2);
        yield return new WaitForSeconds(0.5f);
        level.Music.SetParam("action", 3);
        Utils.Shuffle(guards_wave1);
        yield return level.SpawnAllTimed(guards_wave1, 1.0f);
        // Waits on the live objects named guards1 rather than on the spawners, so the next group
        // follows only once all of them are dead.
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("guards1"));
        yield return level.SpawnAllTimed(rewards_wave1, 0.1f);
        Utils.Shuffle(guards_wave2);
        yield return level.SpawnAllTimed(guards_wave2, 1.0f);
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll(Utils.Regex("^(?:guards1|guards2)$", "i")));
        level.Music.SetParam("action", 2);
        yield return level.SpawnAllTimed(rewards_wave2, 0.1f);
        yield return new WaitForSeconds(0.5f);
        level.Music.SetParam("action", 4);
        Utils.Shuffle(mechs1);
        Utils.Shuffle(guards_wave1);
        yield return level.SpawnAllTimed(mechs1, 4.0f);
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("mech1"));
        yield return level.SpawnAllTimed(rewards_wave1, 0.1f);
        yield return level.SpawnAllTimed(guards_wave2, 1.0f);
        yield return level.SpawnAllTimed(mechs1, 4.0f);
        // The last group mixes guards and mechs, and all three names must be cleared before
        // final_door opens.
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll(Utils.Regex("^(?:guards1|guards2|mech1)$", "i")));

        level.objects.Find<Door>("final_door").Open();
        level.Music.SetParam("action", 1);
    }
}
