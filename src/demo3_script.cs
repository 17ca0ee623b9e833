/*
 * Sets up a demo level's ending. A scripted fake player is spawned and hidden at load. When
 * final_trigger changes state, a short outro swaps the fake player in for the real one and lets it
 * walk right for four seconds. The outro then records the level and hideout as completed and
 * leaves by one of three routes, chosen by save context mode and speedrun state. The instance
 * built by Run keeps the level and the fake player for that outro coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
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
using UnityEngine.SceneManagement;

public class demo3_script
{
    /// <summary>
    /// Holds moveRight every frame and aims at (10, 0), straight ahead and relative, so the actor
    /// walks right while facing right.
    /// </summary>
    class FakePlayerController : MovementController
    {
        PlatformerActor actor;
        
        void Start()
        {
            actor = this.GetComponent<PlatformerActor>();
        }

        public override void Update()
        {
            feed.moveRight = true;
        }

        public override void UpdateAim()
        {
            feed.aim.x = 10; feed.aim.y = 0;
            if(feed.aim.x < 0)
                actor.Direction = CharacterDirection.Left;
            else
                actor.Direction = CharacterDirection.Right;

            feed.isAbsoluteAim = false;
        }
    }

    LevelAPI level;
    ScriptCallbacks callbacks;

    Spawn fakePlayer;

    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {

        // The instance is not stored. The event handler below calls its cinematic_quit, which
        // keeps the instance reachable.
        new demo3_script(level, callbacks);
        
        
    }

    public demo3_script(LevelAPI level, ScriptCallbacks callbacks)
    {

        this.level = level;
        this.callbacks = callbacks;


        if(ScriptEnvironment.IsSpeedrunning)
        {
            level.player.GiveWeapon(WeaponName.Railgun);
            level.player.GiveWeapon(WeaponName.Rifle);
            level.player.GiveWeapon(WeaponName.Pistol);
        }

        Events.OnEvent(level.objects.Find<Trigger>("final_trigger"),  "change_state",
            (owner, data) =>
            {
                level.RunWave("mini_outro", cinematic_quit());
            }
        );

        // Unlike demo1, the spawned object already carries its PlatformerActor, so it is fetched
        // rather than added. The object stays inactive until the outro.
        fakePlayer = level.spawners.Find("fake_player").SpawnNow();
        var playerController = fakePlayer.gameObject.AddComponent<FakePlayerController>();
        var platActor = fakePlayer.GetComponent<PlatformerActor>();
        platActor.Controller = playerController;
        platActor.neverSleep = true;
        fakePlayer.gameObject.SetActive(false);
    }

    IEnumerator cinematic_quit()
    {
        level.player.gameObject.SetActive(false);

        CursorManager.SetCursor(null);
        fakePlayer.transform.position = level.player.transform.position;
        fakePlayer.gameObject.SetActive(true);
        // The fake actor gets the weapon the player holds at that moment.
        fakePlayer.GetComponent<PlatformerActor>().GiveWeapon(level.player.weapon.weaponName);

        var frame = new WaitForEndOfFrame();

        yield return frame;

        HUD.HideAll();
        yield return new WaitForSeconds(4f);
        // The real player is reactivated before stats are saved and reported.
        level.player.gameObject.SetActive(true);
        level.UpdateGameTime();
        level.SaveLevelStatsManually();
        level.ReportLevelCompleted();
        // Completion flags for demo3 and the mother hideout are written before the branch, so
        // every route below keeps them. gate1 places a player whose currentHideout is mother at
        // its normal player spawner.
        SaveGame.saveData.GetLevelStats(GamePackage.baseGame, "demo3").completed = true;
        SaveGame.saveData.CompleteHideout("mother");        

        // Modern campaign sets the current hideout and level and then runs the game intro. A
        // speedrun goes straight to gate1. Any other case runs the effect and sets the Ending
        // state.
        if (SaveGame.GetContextMode() == SaveContextMode.CampaignModern)
        {
            Pixelation.Instance.RunDoomEffect();
            SaveGame.saveData.currentHideout = "mother";
            SaveGame.saveData.currentLevel = "gate1";
            GameManager.Instance.RunGameIntro();
        }else if(ScriptEnvironment.IsSpeedrunning)
        {
            level.NextLevel("gate1");
        }else{
            Pixelation.Instance.RunDoomEffect();
            GameManager.Instance.State = GameState.Ending;
        }
    }
}
