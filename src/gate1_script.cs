/*
 * Sets up the gate1 hub level. It starts the music, spins both parallax layers on every update,
 * and places the player at a spawner chosen from the saved current hideout. It also links the
 * first elevator's switches and door, and wires one teleport per hideout to save that hideout's
 * name and load its first level. Hideouts already completed open their teleport and door and raise
 * the music parameter. The button-hint tutorial runs only on a fresh start.
 */
using System;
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

public class gate1_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;

    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        new gate1_script(level, callbacks);
    }

    public gate1_script(LevelAPI level, ScriptCallbacks callbacks)
    {

        this.level = level;
        this.callbacks = callbacks;

        var parallax1 = LevelManager.Instance.parallax1; var parallax2 = LevelManager.Instance.parallax2;

        level.Music.Play("levels/hideouts/space_station");

        parallax1.Rotation = 0f;
        parallax2.Rotation = 0f;
        // Adds 0.1 per update call, so the rotation depends on how often update runs; 600 calls
        // add 60.
        callbacks.update = () =>
        {
            parallax1.Rotation += 0.1f;
            parallax2.Rotation += 0.1f;
        };

        bool fromHideout = false;
        PlatformerActor player = null;
        // An empty value or "space" counts as a fresh start. "mother" uses the normal spawner but
        // still counts as coming from a hideout, so the tutorial below is skipped.
        if (SaveGame.saveData.currentHideout.Length > 0 && SaveGame.saveData.currentHideout != "space")
        {
            //preparing the player for hideouts
            fromHideout = true;
            if(SaveGame.saveData.currentHideout != "mother")
            {
                // For example, a completed "jungle" spawns at "teleport_jungle", and an unfinished
                // one at "jungle_unfinished".
                if (SaveGame.saveData.IsHideoutCompleted(SaveGame.saveData.currentHideout))
                    level.PreparePlayerAtSpawner(level.spawners.Find("teleport_"+SaveGame.saveData.currentHideout), true);
                else
                    level.PreparePlayerAtSpawner(level.spawners.Find(SaveGame.saveData.currentHideout+"_unfinished"), true);
            }else
            {
                level.PreparePlayerAtSpawner(level.spawners.Find("player"), false);
            }
        }else
        {
            //we're starting from the beggining, derp
            level.PreparePlayerAtSpawner(level.spawners.Find("player"), false);
        }

        player = level.objects.Find<PlatformerActor>("player");

        //initializing the elevator up and down
        var elevator1 = level.objects.Find<Switch>("first_switch1");
        var elevator2 = level.objects.Find<Switch>("first_switch2");
        // The two switches are connected both ways, and only first_switch1 is also connected to
        // the door.
        elevator1.ConnectTo(elevator2);
        elevator2.ConnectTo(elevator1);
        elevator1.ConnectTo(level.objects.Find<Door>("first_elevator"));

        //Setting the music and the teleports
        Action<string, string, float> teleport_logic = (hideout, next_level, music_level) =>
        {
            var tele = level.objects.Find<Teleport>("teleport_"+hideout);
            var door = level.objects.Find<Door>("door_"+hideout);
            // The hideout is saved, enabled and its level loaded only once the teleport reports
            // teleport_end.
            Events.OnEvent(tele, "teleport_end", (owner, data) => 
            {
                SaveGame.saveData.currentHideout = hideout;
                SaveGame.saveData.EnableHideout(hideout);
                level.NextLevel(next_level);
            });

            if(SaveGame.saveData.IsHideoutCompleted(hideout))
            {
                // The calls run in list order, so the last completed hideout in the list sets the
                // final value. With ironworks and jungle completed, Marklar ends at 3; boss and
                // city both give 5.
                level.Music.SetParam("Marklar", music_level);
                tele.SetState(true);
                // The door is optional; a null result skips the opening wave.
                if(door != null)
                    level.RunWave(hideout+" open", open_door(door));
            }
        };

        // Baseline of 0, which stays in place when no hideout is completed.
        level.Music.SetParam("Marklar", 0);

        teleport_logic("ironworks", "h1m1", 1f);
        teleport_logic("military", "h2m1", 2f);
        teleport_logic("jungle", "h3m1", 3f);
        teleport_logic("volcano", "h4m1", 4f);
        teleport_logic("city", "h5m1", 5f);
        teleport_logic("boss", "boss1", 5f);
        
        // This local is shared by both handlers below: the trigger starts the hint and the
        // elevator switch clears it.
        Wave spaceCoroutine = null;
        Trigger tutorial_trigger = level.objects.Find<Trigger>("tutorial_trigger");

        if(!fromHideout)
        {
            Events.OnEvent(tutorial_trigger, "change_state",
                (sender, data) =>
                {
                    spaceCoroutine = level.RunWave("space", space());
                }
            );
            Events.OnEvent(elevator1, "change_state",
                (sender, data) =>
                {
                    HUD.Get("player1").SetMessage("");
                    spaceCoroutine?.Stop();
                }
            );
        }

        // Applies only in speedrun mode, after the player object has been found above.
        if(ScriptEnvironment.IsSpeedrunning)
        {
            player.GiveWeapon(WeaponName.Railgun);
        }
    }

    IEnumerator space()
    {
        HUD hud = HUD.Get("player1");
        while(true)
        {
            var str = "";
            if(Config.gamepadMode.Value){
                str = "PRESS "+Config.player1Interact.Value.ToFriendlyString().ToUpper()+" (ON GAMEPAD) NEAR BUTTONS";
            }
            else
            {
                str = "PRESS "+Config.playerInteract.Value.ToFriendlyString().ToUpper()+" NEAR BUTTONS";
            }
            hud.SetMessage(str);
            // Refreshes every 2 seconds until Stop is called, so binding changes show up.
            yield return new WaitForSeconds(2.0f);
        }
    }

    //prevents the Tube SFX from glitching after the Teleport
    IEnumerator open_door(Door door)
    {
        // Defers Open to the end of the frame in which the wave starts.
        yield return new WaitForEndOfFrame();
        door.Open();
    }
}
