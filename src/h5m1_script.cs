/*
 * Scripts a city hideout. It starts music and, when speedrunning, gives weapons up front. It wires
 * pickups, switches and triggers to doors. Two elevators each use a pair of switches cross-linked
 * through NOT. The arena switch starts a three-wave arena and sets two saws looping around a
 * name-sorted ring of waypoints. The update callback and next_saw_point share the saw state
 * through captured locals passed by ref. The exit switch runs a second arena that opens the
 * trapdoors, spawns police cars and finally opens the exit doors.
 */
using UnityEngine;
using Butcher.Core;
using Butcher;
using Butcher.Game.Actors;
using System.Collections;
using System.Collections.Generic;
using Butcher.Game.Objects;
using UnityShared.Common;
using Butcher.Game.Components;
using System.Text.RegularExpressions;
using UnityShared.GUI;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;

public class h5m1_script {
    private LevelAPI level;
    private ScriptCallbacks callbacks;

    private Butcher.Game.Objects.Switch mall_elevator_switch1;
    private Butcher.Game.Objects.Switch mall_elevator_switch2;
    private Door mall_elevator;
    private Butcher.Game.Objects.Switch basement_elevator_switch1;
    private Butcher.Game.Objects.Switch basement_elevator_switch2;
    private Door basement_elevator;

    private Butcher.Game.Objects.Switch arena_switch;
    private Door arena_door;
    private Spawner[] arena_guards_w1;
    private Spawner[] arena_guards_w2;
    private Spawner[] arena_rewards;
    
    private Butcher.Game.Objects.Switch exit_switch;
    private Door[] trapdoor;
    private Door[] exit_door;
    private Spawner[] exit_guards_w1;
    private Spawner[] exit_guards_w2;
    private Spawner[] exit_rewards;
    private Spawner[] first_exit_rewards;
    private Spawner[] exit_police_cars;
    private Vehicle police_car;

    private Butcher.Game.Objects.Trigger secret_door_trigger;
    private Door secret_door;

    private Butcher.Game.PickUps.WeaponPickUp railgun;
    private Door railgun_door;

    private Butcher.Game.Objects.Trigger trapdoor_trigger;

    public static void Run(LevelAPI level, ScriptCallbacks callbacks){
        new h5m1_script(level, callbacks);
    }

    public h5m1_script(LevelAPI level, ScriptCallbacks callbacks){
        this.level = level;
        this.callbacks = callbacks;

        level.Music.Play("levels/hideouts/city");

        // Five weapons are granted at once when the speedrun mode is on.
        if (ScriptEnvironment.IsSpeedrunning){
            level.player.GiveWeapon(Butcher.Game.WeaponName.AK);
            level.player.GiveWeapon(Butcher.Game.WeaponName.ENERGY_PISTOL);
            level.player.GiveWeapon(Butcher.Game.WeaponName.M45);
            level.player.GiveWeapon(Butcher.Game.WeaponName.ON_SWITCH);
            level.player.GiveWeapon(Butcher.Game.WeaponName.M_79);
        }
        
        railgun = level.objects.Find<Butcher.Game.PickUps.WeaponPickUp>("railgun");
        railgun_door = level.objects.Find<Door>("railgun_door");
        railgun.OnEvent("picked_up", (owner, data) => {
            railgun_door.Open();
        });
        
        mall_elevator_switch1 = level.objects.Find<Butcher.Game.Objects.Switch>("mall_elevator_switch1");
        mall_elevator_switch2 = level.objects.Find<Butcher.Game.Objects.Switch>("mall_elevator_switch2");
        mall_elevator = level.objects.Find<Door>("mall_elevator");

        // Each switch drives the inverse into the other, so the pair always shows opposite states.
        // Only switch1 feeds the elevator, which follows switch1 whether it is flipped directly or
        // through the NOT link from switch2.
        mall_elevator_switch1.ConnectTo(CircuitFlow.NOT(mall_elevator_switch2));
        mall_elevator_switch2.ConnectTo(CircuitFlow.NOT(mall_elevator_switch1));
        mall_elevator_switch1.ConnectTo(mall_elevator);

        basement_elevator_switch1 = level.objects.Find<Butcher.Game.Objects.Switch>("basement_elevator_switch1");
        basement_elevator_switch2 = level.objects.Find<Butcher.Game.Objects.Switch>("basement_elevator_switch2");
        basement_elevator = level.objects.Find<Door>("basement_elevator");

        basement_elevator_switch1.ConnectTo(CircuitFlow.NOT(basement_elevator_switch2));
        basement_elevator_switch2.ConnectTo(CircuitFlow.NOT(basement_elevator_switch1));
        basement_elevator_switch1.ConnectTo(basement_elevator);

        arena_switch = level.objects.Find<Butcher.Game.Objects.Switch>("arena_switch");
        arena_door = level.objects.Find<Door>("arena_door");
        arena_guards_w1 = level.spawners.FindAll("arena_guard_w1");
        arena_guards_w2 = level.spawners.FindAll("arena_guard_w2");
        arena_rewards = level.spawners.FindAll("arena_reward");

        // The regex is unanchored, so any spawner name containing "_bs_saw_point" matches.
        Spawner[] saw_points = level.spawners.FindAll(new Regex("[0-9]*_bs_saw_point"));
        Saw saw1 = level.objects.Find<Saw>("bs_saw_1");
        Saw saw2 = level.objects.Find<Saw>("bs_saw_2");
        // These locals are captured by both the update closure and the arena handler, and
        // next_saw_point changes them by ref.
        bool saw_enabled = false;
        float progress = 0;
        float max = 0;
        float progress2 = 0;
        float max2 = 0;

        Utils.SortByName(saw_points);
        // Saw1 starts before point 0, and saw2 starts half the ring away. With 8 points, index2 =
        // 3 and next_index2 = 4; with 7 points, 2 and 3.
        int index = -1;
        int next_index = index + 1;
        int index2 = (saw_points.Length / 2) - 1;
        int next_index2 = index2 + 1;

        Vector3 saw_from = Vector3.zero;
        Vector3 saw_to = Vector3.zero;
        Vector3 saw_from2 = Vector3.zero;
        Vector3 saw_to2 = Vector3.zero;

        // At least one saw point is needed, or indexing points[0] fails.
        saw1.transform.position = saw_points[next_index].transform.position;
        saw2.transform.position = saw_points[next_index2].transform.position;

        callbacks.update = () => {
            if (saw_enabled){
                // progress counts frames and max is the segment length, so each saw moves about
                // one unit per frame. For a segment from (0,0,0) to (3,4,0), max is 5 and t steps
                // 0, 0.2, 0.4, 0.6 and 0.8.
                saw1.transform.position = Vector3.Lerp(saw_from, saw_to, progress / max);
                saw2.transform.position = Vector3.Lerp(saw_from2, saw_to2, progress2 / max2);
                
                progress ++;
                // When a segment finishes, the next one starts at its end point with progress 0,
                // so the end point is drawn as the next segment's first frame.
                if (progress >= max){
                    next_saw_point(saw_points, ref index, ref next_index, ref max, ref saw_from, ref saw_to);   
                    progress = 0;
                }

                progress2 ++;
                if (progress2 >= max2){
                    next_saw_point(saw_points, ref index2, ref next_index2, ref max2, ref saw_from2, ref saw_to2);   
                    progress2 = 0;
                }
            }
        };
        
        // Each change_state event restarts the arena wave and advances both saws one segment
        // before enabling movement. The first event moves saw1 onto segment 0 to 1.
        arena_switch.OnEvent("change_state", (owner, data) => {
            level.RunWave("arena", arena());

            next_saw_point(saw_points, ref index, ref next_index, ref max, ref saw_from, ref saw_to);
            next_saw_point(saw_points, ref index2, ref next_index2, ref max2, ref saw_from2, ref saw_to2);
            progress = 0;
            progress2 = 0;

            saw_enabled = true;
        });

        exit_switch = level.objects.Find<Butcher.Game.Objects.Switch>("exit_switch");
        trapdoor = level.objects.FindAll<Door>("trapdoor");
        exit_door = level.objects.FindAll<Door>("exit_door");
        exit_guards_w1 = level.spawners.FindAll("exit_guard_w1");
        exit_guards_w2 = level.spawners.FindAll("exit_guard_w2");
        exit_rewards = level.spawners.FindAll("exit_reward");
        first_exit_rewards = level.spawners.FindAll("first_exit_reward");

        exit_switch.OnEvent("change_state", (owner, data) => {
            level.RunWave("exit_arena", exit_arena());
        });

        exit_police_cars = level.spawners.FindAll("exit_police_car");
        police_car = level.objects.Find<Vehicle>("police_car");

        trapdoor_trigger = level.objects.Find<Butcher.Game.Objects.Trigger>("trapdoor_trigger");
        trapdoor_trigger.OnEvent("change_state", (owner, data) => {
            for (int i = 0; i < trapdoor.Length; i++){
                trapdoor[i].Open();
            }
        });
        
        secret_door_trigger = level.objects.Find<Butcher.Game.Objects.Trigger>("secret_door_trigger");
        secret_door = level.objects.Find<Door>("secret_door");

        secret_door_trigger.OnEvent("change_state", (owner, data) => {
            secret_door.Open();
        });
    }

    /// <summary>
    /// Advances one saw to its next segment, wrapping with modulo. With 8 points, index 7 gives
    /// next_index 0. It stores the segment ends in a and b and its length in max.
    /// </summary>
    private void next_saw_point(Spawner[] points, ref int index, ref int next_index, ref float max, ref Vector3 a, ref Vector3 b){
        index = next_index;
        next_index = (index + 1) % points.Length;
        a = points[index].transform.position;
        b = points[next_index].transform.position;
        max = (b - a).magnitude;
    }

    /// <summary>
    /// Three waves, each preceded by StartWaveCounter. The first two spawn arena_guards_w1 quickly.
    /// The third spawns w2 a second apart, pauses, then spawns w1 again, with one kill wait
    /// covering both. The arena door opens after EndArena.
    /// </summary>
    private IEnumerator arena(){
        level.StartArena();
        level.StartWaveCounter();

        Utils.Shuffle(arena_guards_w1);
        yield return level.SpawnAllTimed(arena_guards_w1, 0.1f);
        yield return level.WaitForWaveKills(0.75f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();

        Utils.Shuffle(arena_guards_w1);
        yield return level.SpawnAllTimed(arena_guards_w1, 0.1f);
        yield return level.WaitForWaveKills(0.75f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();

        Utils.Shuffle(arena_guards_w2);
        Utils.Shuffle(arena_guards_w1);
        yield return level.SpawnAllTimed(arena_guards_w2, 1);
        yield return level.WaitSec(1.5f);

        yield return level.SpawnAllTimed(arena_guards_w1, 0.5f);
        yield return level.WaitForWaveKills(0.8f);

        level.EndArena();
        arena_door.Open();
    }

    /// <summary>
    /// The first rewards come before the first guard wave. The second guard wave is followed by
    /// more rewards. The last phase opens the trapdoors and spawns police cars, and only after its
    /// kill wait and EndArena do the exit doors open.
    /// </summary>
    private IEnumerator exit_arena(){
        level.StartArena();
        level.StartWaveCounter();
        Utils.Shuffle(exit_guards_w1);

        yield return level.SpawnAllTimed(first_exit_rewards, 0.15f);

        yield return level.SpawnAllTimed(exit_guards_w1, 1.5f);
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();
        Utils.Shuffle(exit_guards_w2);

        yield return level.SpawnAllTimed(exit_guards_w2, 1.5f);
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(0.5f);

        yield return level.SpawnAllTimed(exit_rewards, 0.15f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();
        Utils.Shuffle(exit_guards_w1);

        // These are the same doors trapdoor_trigger opens, so this step opens any the trigger has
        // not.
        for (int i = 0; i < trapdoor.Length; i++){
            trapdoor[i].Open();
        }

        yield return level.SpawnAllTimed(exit_police_cars, 1.5f);

        yield return level.WaitForWaveKills(0.8f);
        level.EndArena();

        for (int i = 0; i < exit_door.Length; i++){
            exit_door[i].Open();
        }
    }
}
