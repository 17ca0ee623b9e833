/*
 * Level script that finds scene objects by name, links them to each other and starts timed
 * sequences when triggers and switches fire. Run creates the instance, and the constructor does
 * all the setup: it plays music, spawns guards, caches object references in fields and registers
 * event handlers. Most handlers pass a coroutine to level.RunWave under a wave name, and those
 * coroutines read the fields the constructor filled in. When the teleport finishes, the ironworks
 * hideout is recorded as complete and the "gate1" level is loaded.
 */
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.AI;
using Butcher.Game.Actors;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Objects;
using System.Collections;
using UnityEngine;

public class h1m4_b_script
{
    /// <summary>
    /// The caller does not keep the new instance, but the delegates registered in the constructor
    /// use its fields, so they capture it.
    /// </summary>
    static public void Run(LevelAPI level, Butcher.Game.Level.ScriptEnvironment.ScriptCallbacks callbacks)
    {
        new h1m4_b_script(level, callbacks);
    }

    private LevelAPI level;
    private Butcher.Game.Level.ScriptEnvironment.ScriptCallbacks callbacks;

    Butcher.Game.Level.Spawner[] guards;

    Switch elevator2_switch;
    Door elevator2;
    Vector3 elevator2_stop1;
    Vector3 elevator2_stop2;

    Butcher.Game.Level.Spawner[] jetpack_guards;
    Trigger jetpack_guards_trigger;

    Trigger bulldozer_trigger2;
    Door[] bulldozer2;

    Trigger bulldozer_trigger3;
    Door[] bulldozer3;

    Trigger flame_trap_trigger2;
    FlameTrap[] flame_traps2;

    Trigger bulldozer_trigger4;
    Door[] bulldozer4;
    Lamp bulldozer_alarm;

    Trigger ninja_trapdoor_trigger2;
    Door[] ninja_trapdoor2;
    Door ninja_bulldozer;

    SmelterPump smelter1;
    SmelterPump smelter2;

    Trigger lava_elevator_trigger1;
    Door lava_elevator1;

    Trigger lava_elevator_trigger2;
    Door lava_elevator2;

    Door lava_elevator3;
    Trigger lava_elevator_trigger3;
    Door elevator3_door1;
    Door elevator3_door2;

    Trigger elevator3_trigger;
    Door elevator3;
    Door elevator3b;
    Vector3 elevator3_stop1;

    Door elevator3_door3;
    Door elevator3_door4;
    Switch elevator3b_switch1;

    Butcher.Game.Level.Spawner[] final_guards_spawners;
    Butcher.Game.Level.Spawn[] final_guards;

    Trigger elevator3_stop_trigger;

    WorkerController bulldozer4_worker;

    Teleport teleport;


    public h1m4_b_script(LevelAPI level, Butcher.Game.Level.ScriptEnvironment.ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;

        level.Music.Play("levels/hideouts/ironworks_facility");

        // Regular guards are spawned at load time instead of by a trigger.
        guards = level.spawners.FindAll("guard");
        level.SpawnAllNow(guards);

        elevator2_switch = level.objects.Find<Butcher.Game.Objects.Switch>("elevator2_switch");

        elevator2_stop1 = level.spawners.Find("elevator2_stop1").transform.position;
        elevator2_stop2 = level.spawners.Find("elevator2_stop2").transform.position;
        elevator2 = level.objects.Find<Door>("elevator2");
        // Both stops are taken from spawner positions and queued in this order, stop1 then stop2.
        elevator2.SetNextStop(elevator2_stop1);
        elevator2.SetNextStop(elevator2_stop2);

        // OnEvent is used here, so each change_state from the switch calls Open again.
        Events.OnEvent(elevator2_switch, "change_state", delegate (EventObject owner, object data) {
            elevator2.Open();
        });


        jetpack_guards = level.spawners.FindAll("jetpack_guard");
        jetpack_guards_trigger = level.objects.Find<Trigger>("jetpack_guards_trigger");
        // Waves are keyed by name; this handler only starts jetpack_guards_wave, which does the
        // spawning.
        Events.OnEvent(jetpack_guards_trigger, "change_state", delegate (EventObject owner, object data) {
            level.RunWave("jetpack_guards", jetpack_guards_wave());
        });

        bulldozer_trigger2 = level.objects.Find<Trigger>("bulldozer_trigger2");
        bulldozer2 = level.objects.FindAll<Door>("bulldozer2");

        Events.OnEvent(bulldozer_trigger2, "change_state", delegate (EventObject owner, object data) {
            level.RunWave("bulldozer2", bulldozer2_wave());
        });

        bulldozer_trigger3 = level.objects.Find<Trigger>("bulldozer_trigger3");
        bulldozer3 = level.objects.FindAll<Door>("bulldozer3");

        Events.OnEvent(bulldozer_trigger3, "change_state", delegate (EventObject owner, object data) {
            level.RunWave("bulldozer3", bulldozer3_wave());
        });

        flame_trap_trigger2 = level.objects.Find<Trigger>("flame_trap_trigger2");
        flame_traps2 = level.objects.FindAll<FlameTrap>("flamer2");

        Events.OnEvent(flame_trap_trigger2, "change_state", delegate (EventObject owner, object data) {
            level.RunWave("flame_traps2", flame_traps2_wave());
        });

        bulldozer_trigger4 = level.objects.Find<Trigger>("bulldozer_trigger4");
        bulldozer4 = level.objects.FindAll<Door>("bulldozer4");
        bulldozer_alarm = level.objects.Find<Lamp>("bulldozer_alarm");
        bulldozer4_worker = level.objects.Find<WorkerController>("bulldozer4_worker");

        // The alarm lamp starts at signal 0; bulldozer4_wave raises it to 1 and sets it back to 0
        // at the end.
        bulldozer_alarm.UpdateSignal(0);

        Events.OnEvent(bulldozer_trigger4, "change_state", delegate (EventObject owner, object data) {
            level.RunWave("bulldozer4", bulldozer4_wave());
        });

        ninja_trapdoor_trigger2 = level.objects.Find<Trigger>("ninja_trapdoor_trigger2");
        ninja_trapdoor2 = level.objects.FindAll<Door>("ninja_trapdoor2");
        ninja_bulldozer = level.objects.Find<Door>("ninja_bulldozer");

        Events.OnEvent(ninja_trapdoor_trigger2, "change_state", delegate (EventObject owner, object data) {
            level.RunWave("ninja_trapdoor2", ninja_trapdoor2_wave());
        });


        smelter1 = level.objects.Find<SmelterPump>("smelter1");
        smelter2 = level.objects.Find<SmelterPump>("smelter2");

        lava_elevator_trigger1 = level.objects.Find<Trigger>("lava_elevator_trigger1");
        lava_elevator1 = level.objects.Find<Door>("lava_elevator1");
        // This trigger gets no handler: ConnectTo links it directly to the lava elevator and the
        // first smelter pump.
        lava_elevator_trigger1.ConnectTo(lava_elevator1);
        lava_elevator_trigger1.ConnectTo(smelter1);

        lava_elevator_trigger2 = level.objects.Find<Trigger>("lava_elevator_trigger2");
        lava_elevator2 = level.objects.Find<Door>("lava_elevator2");
        lava_elevator_trigger2.ConnectTo(lava_elevator2);
        lava_elevator_trigger2.ConnectTo(smelter2);


        lava_elevator_trigger3 = level.objects.Find<Trigger>("lava_elevator_trigger3");
        lava_elevator3 = level.objects.Find<Door>("lava_elevator3");
        // The third lava trigger drives its elevator through ConnectTo and also has a handler that
        // opens the two elevator3 side doors.
        lava_elevator_trigger3.ConnectTo(lava_elevator3);

        elevator3_door1 = level.objects.Find<Door>("elevator3_door1");
        elevator3_door2 = level.objects.Find<Door>("elevator3_door2");

        Events.OnEvent(lava_elevator_trigger3, "change_state", delegate (EventObject owner, object data) {
            elevator3_door1.Open();
            elevator3_door2.Open();
        });




        elevator3_trigger = level.objects.Find<Trigger>("elevator3_trigger");
        elevator3 = level.objects.Find<Door>("elevator3");
        elevator3b = level.objects.Find<Door>("elevator3b");
        elevator3_stop1 = level.spawners.Find("elevator3_stop1").transform.position;
        // Unlike elevator2, this stop is passed as a Vector2 built from x and y, so the z of the
        // spawner position is dropped.
        elevator3.SetNextStop(new UnityEngine.Vector2(elevator3_stop1.x, elevator3_stop1.y));

        elevator3_door3 = level.objects.Find<Door>("elevator3_door3");
        elevator3_door4 = level.objects.Find<Door>("elevator3_door4");

        elevator3b_switch1 = level.objects.Find<Switch>("elevator3b_switch1");
        elevator3b_switch1.ConnectTo(elevator3b);

        final_guards_spawners = level.spawners.FindAll("final_guard");
        // The spawners must run before the lookup on the next line, because final_guards is filled
        // by finding the spawned objects under the same "final_guard" name.
        level.SpawnAllNow(final_guards_spawners);
        final_guards = level.objects.FindAll("final_guard");

        // This handler is registered with OnceEvent, unlike the OnEvent handlers used elsewhere.
        Events.OnceEvent(elevator3b_switch1, "change_state", delegate (EventObject owner, object data) {
            level.RunWave("final_elevator", final_elevator_wave());
        });

        Events.OnEvent(elevator3_trigger, "change_state", delegate (EventObject owner, object data) {
            level.RunWave("elevator3", elevator3_wave());
        });

        elevator3_stop_trigger = level.objects.Find<Trigger>("elevator3_stop_trigger");
        // When the elevator3 stop trigger fires, the two doors at the elevator3 stop are opened.
        Events.OnEvent(elevator3_stop_trigger, "change_state", delegate (EventObject owner, object data) {
            elevator3_door3.Open();
            elevator3_door4.Open();
        });

        teleport = level.objects.Find<Teleport>("teleport");
        // Progress is saved before NextLevel is called, so the completion is recorded before the
        // level changes.
        Events.OnEvent(teleport, "teleport_end", delegate (EventObject owner, object data) {
            SaveGame.saveData.CompleteHideout("ironworks");
            level.NextLevel("gate1");
        });
    }

    IEnumerator jetpack_guards_wave()
    {
        // The shuffle reorders the shared array in place, so the spawn order differs between runs.
        // With 5 spawners and 0.1 s between them, the last guard appears about 0.4 s after the
        // first.
        UnityShared.Common.Utils.Shuffle(jetpack_guards);
        yield return level.SpawnAllTimed(jetpack_guards, 0.1f);
    }

    IEnumerator bulldozer2_wave()
    {
        // The 3 second delay gives the player time to move before the bulldozer doors open.
        yield return level.WaitSec(3);

        // i <= Length - 1 is the same as i < Length, so an empty array opens nothing.
        for (int i = 0; i <= bulldozer2.Length - 1; i++)
        {
            bulldozer2[i].Open();
        }
    }

    IEnumerator bulldozer3_wave()
    {
        yield return level.WaitSec(3);

        for (int i = 0; i <= bulldozer3.Length - 1; i++)
        {
            bulldozer3[i].Open();
        }
    }

    IEnumerator flame_traps2_wave()
    {
        // All flame traps turn on at once, stay open for 20 seconds, then all turn off together.
        for (int i = 0; i <= flame_traps2.Length - 1; i++)
        {
            flame_traps2[i].Open();
        }

        yield return level.WaitSec(20);

        for (int i = 0; i <= flame_traps2.Length - 1; i++)
        {
            flame_traps2[i].Close();
        }
    }

    IEnumerator bulldozer4_wave()
    {
        // Timeline: the worker starts working facing left and the alarm turns on. After 1 s the
        // bulldozers open, after 2 more seconds they close, and 1 s later the alarm turns off.
        // About 4 s after the trigger, elevator2 opens.
        bulldozer4_worker.Work(CharacterDirection.Left);
        bulldozer_alarm.UpdateSignal(1);

        yield return level.WaitSec(1);

        for (int i = 0; i <= bulldozer4.Length - 1; i++)
        {
            bulldozer4[i].Open();
        }

        yield return level.WaitSec(2);

        for (int i = 0; i <= bulldozer4.Length - 1; i++)
        {
            bulldozer4[i].Close();
        }

        yield return level.WaitSec(1);
        bulldozer_alarm.UpdateSignal(0);
        // The speed is set before Open so elevator2 uses it for this move. elevator2 is the same
        // door that the elevator2 switch opens.
        elevator2.OpeningSpeed = 1;
        elevator2.Open();
          UnityEngine.Debug.Log("falling down");
    }

    IEnumerator ninja_trapdoor2_wave()
    {
      // The 0.25 s delay lets the trigger finish firing before the trapdoors drop.
      yield return level.WaitSec(0.25f);

        for (int i = 0; i <= ninja_trapdoor2.Length - 1; i++)
        {

            ninja_trapdoor2[i].Open();
        }

        // The bulldozer starts 1 second after the trapdoors open.
        yield return level.WaitSec(1);

        ninja_bulldozer.Open();
    }

    IEnumerator final_elevator_wave()
    {
        yield return level.WaitSec(0.5f);

        // Entries that are null are skipped. Every other final guard gets an OnBecameVisible
        // message through Unity's SendMessage, 0.5 s after the switch.
        for (int i = 0; i <= final_guards.Length - 1; i++)
        {
            if (final_guards[i] != null)
                final_guards[i].SendMessage("OnBecameVisible");
        }
    }

    IEnumerator elevator3_wave()
    {
        // These are the doors opened by the lava_elevator_trigger3 handler. They are closed first,
        // and elevator3 only moves toward its stop 1 second later.
        elevator3_door1.Close();
        elevator3_door2.Close();

        yield return level.WaitSec(1);

        elevator3.Open();
    }

}
