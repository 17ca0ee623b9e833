/*
 * Sets up the jungle level. The constructor plays music, spawns the vultures, finds objects and
 * spawners by name and registers handlers that start waves when switches change state, triggers
 * fire or the flamethrower is picked up. The waves share the door fields in a fixed order:
 * doorwave briefly opens door1b, picking up the flamethrower starts mechwave, which opens door1a
 * and, after the kills, door1c. door2_switch then starts the arena, which closes door1c and opens
 * door2a, door2b and door2c as each round is cleared. worker_trap lengthens and then shortens the
 * corpse hook, and SortByDistanceToPlayer orders the cave ambush.
 */
using System.Collections;
using Butcher.Game.AI;
using Butcher.Game.Actors;
using Butcher.Game.Components;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using Butcher.Game.PickUps;
using UnityEngine;
using UnityShared.Common;

using Butcher;
using Butcher.Core;
using Butcher.Game;

public class h3m1_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;

    //Corpse trap
    Switch corpse_switch;
    Hook corpse_hook;

    //Cave
    Spawner[] cave_guards;

    //Surprise trigger
    Trigger surprise_trigger;
    Trigger surprise_trigger2;
    Spawner[] surprise_guards;
    

    //First wave
    Door door1a;
    Door door1b;
    Door door1c;
    Switch door1_switch;
    Spawn[] mech1;

    //Second wave
    Door door2a;
    Door door2b;
    Door door2c;
    Switch door2_switch;
    Spawner[] arena_guards;
    Spawner[] mechwarriors2;
    Spawner[] mechwarriors3;
    Spawner[] arena_rewards;

    //Secret trigger
    Trigger secret_trigger;
    Trigger secret_trigger2;
    WeaponPickUp flamethrower;

    public static void Run (LevelAPI level, ScriptCallbacks callbacks)
    {
        new h3m1_script(level, callbacks);
    }

    public h3m1_script (LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;

        level.Music.Play("levels/hideouts/jungle");

        if (ScriptEnvironment.IsSpeedrunning)
        {
            level.player.GiveWeapon(WeaponName.Pistol_2);
            level.player.GiveWeapon(WeaponName.AK);
            level.player.GiveWeapon(WeaponName.RocketLauncher);
        }

        level.SpawnAllNow(level.spawners.FindAll("vulture"));

        /* Corpse trap */
        corpse_switch = level.objects.Find<Switch>("corpse_switch");
        corpse_hook = level.objects.Find<Hook>("corpse_hook");

        Events.OnEvent(corpse_switch, "change_state",
            (owner, data) => {
                // The trap starts only while the switch reports active; worker_trap makes it
                // active again after the hook has returned.
                if (corpse_switch.IsActive)
                    level.RunWave("worker_trap", worker_trap());
            }
        );



        /* Cave guards ambush */
        cave_guards = level.spawners.FindAll("cave_guard");

        surprise_trigger = level.objects.Find<Trigger>("surprise_trigger");
        Events.OnEvent(surprise_trigger, "change_state",
            (owner, data) => {
            level.RunWave("surprise", surprise());
            }
        );

        surprise_guards = level.spawners.FindAll("surprise_guard");

        surprise_trigger2 = level.objects.Find<Trigger>("surprise_trigger2");
        Events.OnEvent(surprise_trigger2, "change_state",
            (owner, data) => {
            level.RunWave("surprise2", surprise2());
            }
        );
        /* First wave */

        door1a = level.objects.Find<Door>("door1a");
        door1b = level.objects.Find<Door>("door1b");
        door1c = level.objects.Find<Door>("door1c");
        door1_switch = level.objects.Find<Switch>("door1_switch");

        Events.OnEvent(door1_switch, "change_state", 
            (owner, data) => {
            level.RunWave("doorwave", doorwave());
            }
        );

        flamethrower = level.objects.Find<WeaponPickUp>("flamethrower");
        Events.OnEvent(flamethrower, "picked_up",
            (owner, data) => {
            level.RunWave("mechwave", mechwave());
            }
        );


        /* Second wave */

        door2a = level.objects.Find<Door>("door2a");
        door2b = level.objects.Find<Door>("door2b");
        door2c = level.objects.Find<Door>("door2c");
        door2_switch = level.objects.Find<Switch>("door2_switch");

        arena_guards = level.spawners.FindAll("arena_guard");
        mechwarriors2 = level.spawners.FindAll("mechwarrior2");
        mechwarriors3 = level.spawners.FindAll("mechwarrior3");
        arena_rewards = level.spawners.FindAll("arena_reward");

        Events.OnEvent(door2_switch, "change_state", 
            (owner, data) => {
            level.RunWave("arena", arena());
            }
        );
    }

    IEnumerator worker_trap()
    {
        // An existing start_corpse is reused. If none is found, one is spawned from the
        // start_corpse spawner and attached to the hook's core.
        Spawn corpse_spawn = level.objects.Find("start_corpse");
        PlatformerActor corpse = corpse_spawn == null ? null : corpse_spawn.GetComponent<PlatformerActor>();
        if (corpse == null)
        {
            corpse = level.spawners.Find("start_corpse").SpawnNow<PlatformerActor>();
            corpse_hook.GetComponentInChildren<HookCore>().AttachCorpse(corpse);
        }

        // The hook grows by one unit per frame up to 96. Starting from 8, that takes 88 frames.
        while (corpse_hook.Length < 96)
        {
            corpse_hook.Length++;
            corpse_hook.UpdateLength();
            yield return new WaitForEndOfFrame();
        }

        // The corpse stays at full length for 8 s before it is pulled back.
        yield return level.WaitSec(8f);

        // The hook shrinks one unit every two frames down to 8, so going back from 96 takes 176
        // frames, twice as long as going out.
        while (corpse_hook.Length > 8)
        {
            corpse_hook.Length--;
            corpse_hook.UpdateLength();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }

        // Resetting the signal and reactivating the switch lets the trap be triggered again.
        corpse_switch.UpdateSignal(0f);
        corpse_switch.IsActive = true;
    }

    IEnumerator surprise()
    {
        // Guards nearest the player spawn first, 0.5 s apart.
        level.SpawnAllTimed(SortByDistanceToPlayer(cave_guards), 0.5f);
        yield return level.WaitSec(1);
    }

    IEnumerator surprise2()
    {
        yield return level.SpawnAllTimed(surprise_guards, 0.25f);
    }

    IEnumerator doorwave()
    {
        // door1b stays open for 1 s. The switch is then reset so it can be used again, and the
        // door closes.
        door1b.Open();
        yield return level.WaitSec(1f);
        door1_switch.UpdateSignal(0f);
        door1_switch.IsActive = true;
        door1b.Close();
    }

    IEnumerator mechwave()
    {
        // The counter restarts before the mechwarrior1 group spawns, so door1c opens only after
        // the kills for this wave.
        level.StartWaveCounter();
        level.SpawnAllTimed(level.spawners.FindAll("mechwarrior1"), 0.1f);
        yield return level.WaitSec(3);
        door1a.Open();

        yield return level.WaitForWaveKills(1);
        door1c.Open();
    }

    IEnumerator arena()
    {
        // Closing door1c shuts the player in the arena until EndArena. The rounds then open
        // door2a, door2b and door2c in turn as each is cleared.
        level.StartArena();
        door1c.Close();
        door2a.Open();

        level.StartWaveCounter();
        // With a 0.01 s gap the mechwarriors appear almost at once.
        yield return level.SpawnAllTimed(mechwarriors2, 0.01f);
        yield return level.WaitForWaveKills(1);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(arena_guards);
        yield return level.SpawnAllTimed(arena_guards, 1.5f);
        yield return level.SpawnAllTimed(mechwarriors2, 0.01f);
        yield return level.WaitForWaveKills(1);

        door2a.OpeningSpeed = 0.5f;
        door2b.Open();

        yield return level.SpawnAllTimed(arena_rewards, 0.25f);
        yield return level.WaitSec(0.5f);


        // This guard batch spawns before the counter restart below, so the final WaitForWaveKills
        // counts from after these guards appear.
        UnityShared.Common.Utils.Shuffle(arena_guards);
        yield return level.SpawnAllTimed(arena_guards, 0.5f);

        level.StartWaveCounter();
        yield return level.WaitSec(1.5f);
        yield return level.SpawnAllTimed(mechwarriors2, 0.01f);
        yield return level.SpawnAllTimed(mechwarriors3, 0.01f);
        yield return level.WaitForWaveKills(1);
        door2b.OpeningSpeed = 0.5f;
        door2c.Open();
        level.EndArena();
    }

    /// <summary>
    /// Sorts the given array in place, nearest to the player first, and returns that same array.
    /// Comparing squared distances gives the same order as real distances without taking square
    /// roots, for example 9 against 16 orders the same as 3 against 4.
    /// </summary>
    T[] SortByDistanceToPlayer<T>(T[] items) where T : UnityEngine.Component
    {
        System.Array.Sort(items, (itemA, itemB) =>
        {
            float distA = (level.player.CenterPosition - itemA.transform.position).sqrMagnitude;
            float distB = (level.player.CenterPosition - itemB.transform.position).sqrMagnitude;
            return distA.CompareTo(distB);
        });

        return items;
    }
}
