/*
 * Scripts the volcano research hideout level. The constructor looks up doors, switches, spawners
 * and the grenade launcher and stores them in fields, so the two wave coroutines that run later
 * can use them. The door1 switch opens the first doors and the secret door, turns the alarm on and
 * starts the door guard wave. Picking up the grenade launcher closes door2 and runs the arena. The
 * arena spawns two mechwarrior groups with rewards, ammo and guards between them, then opens
 * door3.
 */
using System.Collections;
using System.Collections.Generic;
using Butcher.Core;
using UnityEngine;
using UnityShared.Common;


using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;

using PickUp = Butcher.Game.PickUps.PickUp;
using PickUpHealth = Butcher.Game.PickUps.PickUpHealth;
using WeaponName = Butcher.Game.WeaponName;
using WeaponPickUp = Butcher.Game.PickUps.WeaponPickUp;

using Door = Butcher.Game.Objects.Door;
using Lamp = Butcher.Game.Objects.Lamp;
using Switch = Butcher.Game.Objects.Switch;
using Trigger = Butcher.Game.Objects.Trigger;

public class h4m1_script {

  //the starter script calls the static method Run and passes api object instances to it
  public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
    new h4m1_script(level, callbacks);
  }
  
  //properties let you access them using the level object, e.g. 'level.size'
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

  Spawner[] arena_guards;

  Spawner[] arena_rewards;

  Spawner[] ammo_stack;

  Spawner[] mechwarriors1;

  Spawner[] mechwarriors2;

  Door door3;

  Trigger secret_trigger;

  Trigger secret_trigger2;

  Trigger secret_trigger3;

  WeaponPickUp grenade_launcher;

  //contructor of the script, here the events should be handled
  public h4m1_script(LevelAPI level, ScriptCallbacks callbacks) {
    {
      this.level = level;
      this.callbacks = callbacks;

      // Speedrun sessions start with four weapons already given.
      if (ScriptEnvironment.IsSpeedrunning) {
        level.player.GiveWeapon(WeaponName.PulseGun);
        level.player.GiveWeapon(WeaponName.Bazooka);
        level.player.GiveWeapon(WeaponName.Shotgun);
        level.player.GiveWeapon(WeaponName.PyronesGun);
      }

      level.Music.Play("levels/hideouts/volcano_research");

      alarm = level.objects.Find<Lamp>("alarm");
      // The alarm starts at signal 0; only the door1 switch handler raises it to 1.
      alarm.UpdateSignal(0);

      door1a = level.objects.Find<Door>("door1a");
      door1b = level.objects.Find<Door>("door1b");
      secret_door = level.objects.Find<Door>("secret_door");

      door1_switch = level.objects.Find<Switch>("door1_switch");
      door1_switch.ConnectTo(door1a);
      door1_switch.ConnectTo(door1b);
      door1_switch.ConnectTo(secret_door);
      
      // Matched by the plain name "door_guard"; door_guards_wave spawns this array.
      door_guards = level.spawners.FindAll("door_guard");

      Events.OnEvent(door1_switch, "change_state", (owner, data) => {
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

      grenade_launcher = level.objects.Find<WeaponPickUp>("grenade_launcher");

      // door2 is closed before the arena wave starts, so the arena begins with that door shut.
      Events.OnEvent(grenade_launcher, "picked_up", (owner, data) => {
        door2.Close();
        level.RunWave("arena_wave", arena_wave());
      });
    }
  }

  /// <summary>
  /// Spawns every door guard spawner, with 0.1 passed as the timing value.
  /// </summary>
  IEnumerator door_guards_wave() {
    yield return level.SpawnAllTimed(door_guards, 0.1f);
  }

  /// <summary>
  /// The arena runs in a fixed order: first mechwarrior group, wait for wave kills, a 2-second
  /// pause, rewards, ammo, guards, second mechwarrior group, another kill wait and pause, then
  /// door3 opens and the arena ends.
  /// </summary>
  IEnumerator arena_wave() {
    level.StartArena();
    level.StartWaveCounter();
    yield return level.SpawnAllTimed(mechwarriors1, 0);
    yield return level.WaitForWaveKills(1);
    yield return level.WaitSec(2);
    // Shuffle reorders the field array itself, so the rewards come out in a random order and that
    // order stays in the array.
    Utils.Shuffle(arena_rewards);
    // Timing value 0.125 × 5 = 0.625; the guards below use 0.5 × 3 = 1.5.
    yield return level.SpawnAllTimed(arena_rewards, 0.125f * 5);
    yield return level.SpawnAllTimed(ammo_stack, 0.1f);
    Utils.Shuffle(arena_guards);
    yield return level.SpawnAllTimed(arena_guards, 0.5f * 3);
    // The wave counter is started again before the second mechwarrior group, ahead of the second
    // WaitForWaveKills(1).
    level.StartWaveCounter();
    yield return level.SpawnAllTimed(mechwarriors2, 0.01f);
    yield return level.WaitForWaveKills(1);
    yield return level.WaitSec(2);
    // door3 opens only after the whole sequence above has finished.
    door3.Open();
    level.EndArena();
  }  
}
