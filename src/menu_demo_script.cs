using System;
using UnityEngine;

using Butcher.CameraUtils;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;

using Random = UnityEngine.Random;

using InputCode = UnityShared.Input.GameKeyCode;


public class menu_demo_script {
  //the starter script calls the static method Run and passes api object instances to it
  public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
    new menu_demo_script(level, callbacks);
  }
  
  //properties let you access them using the level object, e.g. 'level.size'
  LevelAPI level;
  ScriptCallbacks callbacks;

  //contructor of the script, here the events should be handled
  public menu_demo_script(LevelAPI level, ScriptCallbacks callbacks) {
    {
      // Spawned once at start; the array is reused by the right-click handler below.
      var cannon_fodder_spawners = level.spawners.FindAll("cannon_fodder");
      level.SpawnAllNow(cannon_fodder_spawners);

      // The camera follows a fixed spawner transform rather than the player.
      SideScroller.Instance.Following = level.spawners.Find("camera").transform;

      callbacks.update = () => {
        if (UnityShared.Input.GameInput.IsDown(InputCode.Mouse0)) {
          RaycastHit hitInfo;
          // The ray starts 1000 units in front of the mouse point and runs 2000 forward, so it
          // passes through any enemy within 1000 units of the camera plane on either side.
          if (Physics.Raycast(SideScroller.Instance.transform.position +
                              (Vector3)Pixelation.Instance.GameLocalMousePosition + Vector3.back * 1000f,
                              Vector3.forward, out hitInfo, 2000, LayerMask.GetMask("Enemy"))) {
            var collider = hitInfo.collider;
            // Colliders without a rigidbody are ignored; the actor component is looked up on the
            // rigidbody's object, not the collider's.
            if (collider.attachedRigidbody != null) {
                var enemy = collider.attachedRigidbody.gameObject
                            .GetComponent<Butcher.Game.Actors.PlatformerActor>();
                if (enemy != null) {
                  enemy.KillMessage(Vector2.up);
                }
            }
          }
        }
        if (UnityShared.Input.GameInput.IsDown(InputCode.Mouse1)) {
          // Random.Range with ints excludes the upper bound, so any spawner index can be chosen;
          // an empty array would throw here.
          cannon_fodder_spawners[Random.Range(0, cannon_fodder_spawners.Length)].Spawn();
        }
      };
    }
  }
}
