/*
 * Sets up the entrance level once, from the constructor that Run calls. It records "space" as the
 * current hideout, starts the music and spawns every spawner whose name matches the guard, worker,
 * vulture or rain patterns. It then wires the level_completed trigger to load "gate1" and connects
 * the switches to their doors. The cage switch also moves the caged vultures' init point.
 */
using System;
using UnityEngine;

using Butcher.Core;
using Butcher.Game;
using UnityShared.Common;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;

using Random = UnityEngine.Random;

using Door = Butcher.Game.Objects.Door;
using Switch = Butcher.Game.Objects.Switch;
using Trigger = Butcher.Game.Objects.Trigger;
using VultureController = Butcher.Game.AI.VultureController;

public class entrance_script {

  //the starter script calls the static method Run and passes api object instances to it
  public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
    new entrance_script(level, callbacks);
  }
  
  //properties let you access them using the level object, e.g. 'level.size'
  LevelAPI level;
  ScriptCallbacks callbacks;

  //contructor of the script, here the events should be handled
  public entrance_script(LevelAPI level, ScriptCallbacks callbacks) {
    {
      this.level = level;
      this.callbacks = callbacks;

      // Written into save data as soon as the level script starts, before anything is spawned.
      SaveGame.saveData.currentHideout = "space";

      level.Music.Play("levels/entrance");

      // Each FindAll uses a pattern anchored at the start of the name with the "i" option, and
      // every match is spawned immediately.
      level.SpawnAllNow(level.spawners.FindAll(Utils.Regex("^guard", "i")));
      level.SpawnAllNow(level.spawners.FindAll(Utils.Regex("^worker", "i")));
      level.SpawnAllNow(level.spawners.FindAll(Utils.Regex("^vulture", "i")));
      level.SpawnAllNow(level.spawners.FindAll(Utils.Regex("^rain", "i")));

      Events.OnEvent(level.objects.Find<Trigger>("level_completed"),
                     "change_state",
                     (owner, data) => { level.NextLevel("gate1"); });

      var door_switch = level.objects.Find<Switch>("door_switch");
      var new_door = level.objects.Find<Door>("door");
      door_switch.ConnectTo(new_door);

      var c_switch = level.objects.Find<Switch>("cage_switch");
      var cage_door1 = level.objects.Find<Door>("cage_door1");
      var cage_door2 = level.objects.Find<Door>("cage_door2");
      // Collected once at setup, so only vultures matching ^vulture_cage that exist at that moment
      // are updated by the switch handler.
      var cage_vultures = level.objects.FindAll<VultureController>(Utils.Regex("^vulture_cage", "i"));
      var new_vulture_init_point = level.spawners.Find("new_vulture_init_point");

      // Every time the cage switch changes state, each caged vulture's initPoint is set to the x
      // and y of new_vulture_init_point's position, and z is dropped. An empty match array makes
      // the loop do nothing.
      Events.OnEvent(c_switch, "change_state", (owner, data) => {
        for (int i = 0; i <= cage_vultures.Length - 1; i++) {
          cage_vultures[i].initPoint = new Vector2(new_vulture_init_point.transform.position.x,
                                                   new_vulture_init_point.transform.position.y);
        }
      });

      c_switch.ConnectTo(cage_door1);
      c_switch.ConnectTo(cage_door2);

    }
  }
}
