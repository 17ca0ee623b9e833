/*
 * Runs one level: the constructor finds named switches, doors, triggers and spawners, links some
 * switches straight to doors and gives others change_state handlers, and starts the naughty worker
 * wave at load. After that, everything happens from those handlers, which start coroutines through
 * level.RunWave. Two arenas spawn timed enemy waves and then open doors, mech_surprise spawns
 * mechs and then opens doors, elevators cycles two door groups forever, and ending plays the fall
 * sequence and loads the next level. Handlers and coroutines share state through the fields
 * trapdoor_opened, naughty_worker_dead, final_arena_complete and the naughty_worker reference.
 */
using System.Collections;
using System.Linq;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.AI;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using SteamworksWrapper;
using UnityEngine;
using CameraUtils = Butcher.CameraUtils;

public class h5m4_script
{
    //LEVEL
    private LevelAPI level;

    private ScriptCallbacks callbacks; // Script callbacks for IMPORTANT events

    //OBJECTS
    private Door elevator;
    private Door elevator2;
    private Door[] door;
    private Door[] trapdoor;

    private Switch elevator_switch;
    private Switch elevator2_switch1;
    private Switch elevator2_switch2;

    private Door bridge_door;
    private Switch door_switch;
    private Switch trapdoor_switch;

    private Switch arena_switch;
    private Door arena_door;

    private Spawner[] arena_guards_w1;
    private Spawner[] arena_guards_w2;
    private Spawner[] arena_rewards;

    /// <summary>
    /// Entry point; all setup happens in the constructor, and this method does not keep the
    /// instance it creates.
    /// </summary>
    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        new h5m4_script(level, callbacks);
    }

    /// <summary>
    /// Stays null until naughty_worker_wave has spawned the worker and looked it up by name.
    /// </summary>
    private WorkerController naughty_worker;
    private bool naughty_worker_dead = false;
    private bool trapdoor_opened = false;
    private Spawner naughty_worker_spawner;
    private Trigger naughty_worker_trigger;
    private Trigger naughty_worker_trigger2;

    private Door[] door2;
    private Switch door2_switch;
    private Spawner[] surprise_mechwarrior;
    private Door[] automatic_elevator;

    private Door[] automatic_elevator2;
    private Door final_elevator;
    private Switch final_elevator_switch;
    private Trigger automatic_elevator_trigger;
    private Door teleport_door;
    private Switch teleport_door_switch;

    private Spawner[] final_arena_guards_w1;
    private Spawner[] final_arena_guards_w2;
    private Spawner[] final_arena_guards_w3;
    private Spawner[] final_arena_rewards;

    private bool final_arena_complete = false;

    private Trigger elevator_safety_trigger;

    public h5m4_script(LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level; // Assign scripting API

        this.callbacks = callbacks; // Assign script callbacks to later use

        level.Music.Play("levels/hideouts/city");

        // In speedrun mode the player gets all six weapons at the start.
        if (ScriptEnvironment.IsSpeedrunning)
        {
            level.player.GiveWeapon(WeaponName.Stompbox);
            level.player.GiveWeapon(WeaponName.Flintlock);
            level.player.GiveWeapon(WeaponName.Combatgun);
            level.player.GiveWeapon(WeaponName.Lasergun);
            level.player.GiveWeapon(WeaponName.Powerfist);
            level.player.GiveWeapon(WeaponName.Shotgun);
        }

        // declare objects
        elevator_switch = level.objects.Find<Switch>("elevator_switch");

        elevator2_switch1 = level.objects.Find<Switch>("elevator2_switch1");

        elevator2_switch2 = level.objects.Find<Switch>("elevator2_switch2");

        door_switch = level.objects.Find<Switch>("door_switch");

        trapdoor_switch = level.objects.Find<Switch>("trapdoor_switch");

        elevator = level.objects.Find<Door>("elevator");

        elevator2 = level.objects.Find<Door>("elevator2");

        door = level.objects.FindAll<Door>("door");

        trapdoor = level.objects.FindAll<Door>("trapdoor");

        bridge_door = level.objects.Find<Door>("bridge_door");

        elevator_switch.ConnectTo(elevator);
        elevator_safety_trigger = level.objects.Find<Trigger>("elevator_safety_trigger");
        // Each time the safety trigger fires, it pushes signal 1 into elevator_switch, which is
        // connected to the elevator above.
        elevator_safety_trigger.OnEvent("change_state", (owner, data) => { elevator_switch.UpdateSignal(1); });

        // The two elevator2 switches are cross-linked through CircuitFlow.NOT gates built around
        // each other, and only elevator2_switch1 is connected to elevator2.
        elevator2_switch1.ConnectTo(
            CircuitFlow.NOT(elevator2_switch2)
        );
        elevator2_switch2.ConnectTo(
            CircuitFlow.NOT(elevator2_switch1)
        );
        elevator2_switch1.ConnectTo(elevator2);


        // declare others
        surprise_mechwarrior = level.spawners.FindAll("surprise_mechwarrior");

        // Each change_state on door_switch starts another "mech_surprise" wave, so each firing
        // spawns the surprise mechs again.
        door_switch.OnEvent("change_state", (owner, data) => { level.RunWave("mech_surprise", mech_surprise()); });

        door2_switch = level.objects.Find<Switch>("door2_switch");

        door2 = level.objects.FindAll<Door>("door2");

        // door2 only ever opens; nothing here closes it again.
        door2_switch.OnEvent("change_state", (owner, data) =>
        {
            foreach (var item in door2)
            {
                item.Open();
            }
        });

        // Toggle state for the trapdoor switch: false means the trapdoors are closed and the arena
        // and bridge doors are open.
        trapdoor_opened = false;
        // arena_door is assigned further down in the constructor; that works because this handler
        // only reads it once the event fires, after construction has finished.
        trapdoor_switch.OnEvent("change_state", (owner, data) =>
        {
            if (!trapdoor_opened)
            {
                foreach (var item in trapdoor)
                {
                    item.Open();
                }

                arena_door.Close();
                bridge_door.Close();
                trapdoor_opened = true;
            }
            else
            {
                foreach (var item in trapdoor)
                {
                    item.Close();
                }

                arena_door.Open();
                bridge_door.Open();
                trapdoor_opened = false;
                // With trapdoor_opened now false, the handler on naughty_worker_trigger2 passes
                // its check and can send the worker back to the trapdoor switch.
                naughty_worker_trigger2.Activate();
            }
        });

        arena_switch = level.objects.Find<Switch>("arena_switch");

        arena_door = level.objects.Find<Door>("arena_door");

        arena_guards_w1 = level.spawners.FindAll("arena_guard_w1");

        arena_guards_w2 = level.spawners.FindAll("arena_guard_w2");

        arena_rewards = level.spawners.FindAll("arena_reward");

        arena_switch.OnEvent("change_state", (owner, data) => { level.RunWave("arena", arena()); });

        //NAUGHTY WORKER

        naughty_worker_dead = false;
        naughty_worker_spawner = level.spawners.Find("naughty_worker");
        naughty_worker_trigger = level.objects.Find<Trigger>("naughty_worker_trigger");
        naughty_worker_trigger2 = level.objects.Find<Trigger>("naughty_worker_trigger2");
        // Started at load so that the worker exists and naughty_worker is set before either worker
        // trigger is likely to fire.
        level.RunWave("naughty_worker", naughty_worker_wave());

        naughty_worker_trigger.OnEvent("change_state", (owner, data) =>
        {
            // Checks the death flag so that schedules are never started on a worker that
            // naughty_worker_wave has seen die.
            if (!naughty_worker_dead)
            {
                naughty_worker.isPanicked = false;
                naughty_worker.StartWorkSchedule(worker_schedule());
            }
        });

        naughty_worker_trigger2.OnEvent("change_state", (owner, data) =>
        {
            // This trigger only sends the worker while the trapdoors are closed, and the worker's
            // schedule then sets the trapdoor switch's signal.
            if (!naughty_worker_dead && !trapdoor_opened)
            {
                naughty_worker.isPanicked = false;
                naughty_worker.StartWorkSchedule(worker_schedule());
            }
        });


        // FINAL ARENA

        final_elevator_switch = level.objects.Find<Switch>("final_elevator_switch");
        final_elevator = level.objects.Find<Door>("final_elevator");
        final_elevator_switch.ConnectTo(final_elevator);

        automatic_elevator = level.objects.FindAll<Door>("automatic_elevator");

        automatic_elevator2 = level.objects.FindAll<Door>("automatic_elevator2");

        automatic_elevator_trigger = level.objects.Find<Trigger>("automatic_elevator_trigger");
        // Each change_state starts another copy of the endless elevators loop.
        automatic_elevator_trigger.OnEvent("change_state", (owner, data) => { level.RunWave("elevators", elevators()); });

        teleport_door_switch = level.objects.Find<Switch>("teleport_door_switch");
        teleport_door = level.objects.Find<Door>("teleport_door");

        final_arena_guards_w1 = level.spawners.FindAll("final_arena_guard_w1");
        final_arena_guards_w2 = level.spawners.FindAll("final_arena_guard_w2");
        final_arena_guards_w3 = level.spawners.FindAll("final_arena_guard_w3");

        final_arena_rewards = level.spawners.FindAll("final_arena_reward");

        final_arena_complete = false;

        // Each press sets the final elevator to OpeningSpeed 10 and pushes signal 1 into its
        // switch; the arena runs only until final_arena_complete is set.
        teleport_door_switch.OnEvent("change_state", (owner, data) =>
        {
            final_elevator.OpeningSpeed = 10;

            final_elevator_switch.UpdateSignal(1);
            if (!final_arena_complete)
            {
                level.RunWave("final_arena", final_arena());
            }
        });

        Teleport teleport = level.objects.Find<Teleport>("teleport");

        // When the teleport kills the player, this unlocks the Steam achievement "city_clear" and
        // then plays the ending.
        teleport.OnEvent("teleport_player_kill", (owner, data) =>
        {
            SteamworksWrapper.Steam.UserStats.UnlockAchievement("city_clear");
            level.RunWave("falling", ending(teleport));
        });
    }


    private IEnumerator ending(Teleport teleport)
    {
        // The yield instructions are created once and reused on every iteration instead of being
        // allocated each time.
        var wait = new WaitForSeconds(0.0001f);
        var frame = new WaitForEndOfFrame();

        var velocity = Vector2.up * 2;
        var p1 = LevelManager.Instance.parallax1;
        var p2 = LevelManager.Instance.parallax2;

        // Counts down from 300, and every iteration waits at least until the end of a frame.
        int frames = 300;

        var top_village_background = level.spawners.Find("twins_fall");

        var final_light_flash = level.spawners.Find("final_light_flash");

        var final_camera = level.spawners.Find("final_camera");

        var twins_instance = top_village_background.SpawnNow();
        while (frames > 0)
        {
            // Fires on the frames that are multiples of 16 (288, 272, … 16), so 18 explosions in
            // all.
            if (frames % 16 == 0)
            {
                // Integer Random.Range leaves out its upper bound: x runs from -90 to 89 and y
                // from -110 to -81, so the explosions land below the camera.
                Vector2 offset = new Vector2(Random.Range(-90, 90), Random.Range(-110, -80));
                GameManager.Instance.Explosion((Vector2)CameraUtils.SideScroller.Instance.transform.position + offset,
                    2, Random.Range(32f, 48f));
            }

            // Each iteration moves both parallax layers down by 2 times their multiplier, 600
            // times the multiplier over the 300 iterations, which makes the background scroll as
            // if the player were falling.
            p1.Offset -= velocity * p1.MovementMultiplier;
            p2.Offset -= velocity * p2.MovementMultiplier;
            frames--;
            yield return wait;
            yield return frame;
        }

        Object.Destroy(twins_instance);
        // The camera follows final_camera, and the teleport is moved to the same spot.
        CameraUtils.SideScroller.Instance.Following = final_camera.transform;
        teleport.transform.position = final_camera.transform.position;
        GameManager.Instance.Explosion(CameraUtils.SideScroller.Instance.transform.position, 2, 64f);
        final_light_flash.SpawnNow();
        CameraUtils.SideScroller.Instance.Shake(20);
        yield return new WaitForSeconds(5);
        // The hideout is saved as complete before the next level loads, after the 5-second pause.
        SaveGame.saveData.CompleteHideout("city");
        level.NextLevel("gate1");
    }


    /// <summary>
    /// Two-wave arena; StartWaveCounter restarts the count before each wave, so WaitForWaveKills
    /// measures only the current wave.
    /// </summary>
    private IEnumerator arena()
    {
        level.StartArena();
        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(arena_guards_w1);
        // Spawns the shuffled first-wave guards one second apart, then waits on
        // WaitForWaveKills(0.8f) before the pause and the second wave.
        yield return level.SpawnAllTimed(arena_guards_w1, 1);
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(arena_guards_w2);
        yield return level.SpawnAllTimed(arena_guards_w2, 1);
        yield return level.WaitSec(3);
        // The first-wave spawners are shuffled and used again, 3 seconds after the second wave
        // starts, as part of the same counted wave.
        UnityShared.Common.Utils.Shuffle(arena_guards_w1);
        yield return level.SpawnAllTimed(arena_guards_w1, 1);
        // The second wave is gated by WaitForWaveKills(1f); rewards then spawn 0.25 s apart before
        // the arena ends and arena_door opens.
        yield return level.WaitForWaveKills(1f);
        yield return level.WaitSec(0.5f);
        yield return level.SpawnAllTimed(arena_rewards, 0.25f);

        level.EndArena();
        arena_door.Open();
    }

    private IEnumerator worker_schedule()
    {
        // The worker walks to the trapdoor switch and sets its signal before starting work facing
        // left.
        yield return naughty_worker.WalkToPosition(trapdoor_switch.transform.position);
        trapdoor_switch.UpdateSignal(1);
        yield return naughty_worker.Work(CharacterDirection.Left);
    }

    private IEnumerator naughty_worker_wave()
    {
        yield return naughty_worker_spawner.SpawnNow();

        naughty_worker = level.objects.Find<WorkerController>("naughty_worker");
        // Waits on every object named "naughty_worker" and then sets the flag that stops both
        // triggers from commanding the worker.
        yield return PlatformerActor.WaitForDeath(level.objects.FindAll("naughty_worker"));
        naughty_worker_dead = true;
    }

    private IEnumerator mech_surprise()
    {
        // Mechs spawn 0.25 s apart, and the "door" group opens 2 seconds after the last one.
        yield return level.SpawnAllTimed(surprise_mechwarrior, 0.25f);

        yield return level.WaitSec(2);
        foreach (var item in door)
        {
            item.Open();
        }
    }

    /// <summary>
    /// Endless 8-second cycle, 1 s after start: at 0 s both groups open, at 2 s group 2 closes, at
    /// 4 s group 2 opens and group 1 closes, at 6 s group 2 closes, and then it repeats.
    /// </summary>
    private IEnumerator elevators()
    {
        yield return level.WaitSec(1f);
        while (true)
        {
            foreach (var item in automatic_elevator)
            {
                item.Open();
            }

            foreach (var item in automatic_elevator2)
            {
                item.Open();
            }

            yield return level.WaitSec(2f);
            foreach (var item in automatic_elevator2)
            {
                item.Close();
            }

            yield return level.WaitSec(2f);


            foreach (var item in automatic_elevator2)
            {
                item.Open();
            }

            foreach (var item in automatic_elevator)
            {
                item.Close();
            }

            yield return level.WaitSec(2f);

            foreach (var item in automatic_elevator2)
            {
                item.Close();
            }

            yield return level.WaitSec(2f);
        }
    }

    private IEnumerator final_arena()
    {
        // Turns off the teleport door switch so that its handler cannot start a second arena
        // during the fight.
        teleport_door_switch.IsActive = false;
        level.StartArena();
        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(final_arena_guards_w1);
        yield return level.SpawnAllTimed(final_arena_guards_w1, 1.5f);
        // Set after the first wave has spawned, so from then on the final elevator opens at speed
        // 1 instead of the 10 that the switch handler set.
        final_elevator.OpeningSpeed = 1f;
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(final_arena_guards_w2);
        yield return level.SpawnAllTimed(final_arena_guards_w2, 1.5f);
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1.5f);

        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(final_arena_guards_w3);
        yield return level.SpawnAllTimed(final_arena_guards_w3, 1.5f);
        yield return level.WaitForWaveKills(0.8f);
        // These two waits add up to 2 seconds between the third wave's kill check and the rewards.
        yield return level.WaitSec(1.5f);
        yield return level.WaitSec(0.5f);
        yield return level.SpawnAllTimed(final_arena_rewards, 0.25f);
        yield return level.WaitSec(1.5f);

        // The last wave spawns both the first and second groups again, and all of it is counted
        // toward WaitForWaveKills(1f).
        level.StartWaveCounter();
        UnityShared.Common.Utils.Shuffle(final_arena_guards_w1);
        UnityShared.Common.Utils.Shuffle(final_arena_guards_w2);
        yield return level.SpawnAllTimed(final_arena_guards_w1, 1.5f);
        yield return level.SpawnAllTimed(final_arena_guards_w2, 1.5f);
        yield return level.WaitForWaveKills(1f);


        level.EndArena();

        // From here on the switch handler no longer starts the arena, and the switch is turned
        // back on and connected to teleport_door.
        final_arena_complete = true;

        teleport_door.Open();

        teleport_door_switch.IsActive = true;
        teleport_door_switch.ConnectTo(teleport_door);
    }
}
