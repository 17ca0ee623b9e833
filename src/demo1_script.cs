/*
 * Runs a demo level's opening. The fake player spawners are spawned and their objects get scripted
 * controllers. An init wave then plays an activation sequence on fake_player_init and places the
 * real player at player_spawn. Trigger objects start and stop looping HUD hint waves through the
 * static Wave fields they share. Hint text is rebuilt from the current key bindings on every
 * refresh, and the aiming hint names a stick only when all four aim directions are bound to that
 * stick alone.
 */
using System;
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
using Butcher.Game.Animations;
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

public class demo1_script
{
    /// <summary>
    /// Stands in for player input on the fake actors. Update feeds no movement, and UpdateAim sets
    /// a fixed relative aim of (10, 10); with x at 10 the actor faces right.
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
        }

        public override void UpdateAim()
        {
            feed.aim.x = 10; feed.aim.y = 10;
            if(feed.aim.x < 0)
                actor.Direction = CharacterDirection.Left;
            else
                actor.Direction = CharacterDirection.Right;

            feed.isAbsoluteAim = false;
        }
    }
     
    /// <summary>
    /// Hold the running hint waves so that the stop handlers can end them. Each stays null until
    /// its start trigger fires.
    /// </summary>
    static Wave spaceCoroutine = null;
    static Wave aimingCoroutine = null;

    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        level.SpawnAllNow(level.spawners.FindAll("fake_player.*"));

        var fakePlayers = level.objects.FindAll("fake_player.*");

        var fakePlayerInitSpawn = level.objects.Find("fake_player_init");

        // Each fake player gets its actor and controller before the init wave starts, so a
        // PlatformerActor added here is in place when PreparePlayer reads it.
        foreach (var fakePlayer in fakePlayers)
            InitFakePlayer(fakePlayer);

        level.RunWave("init", PreparePlayer(level, fakePlayerInitSpawn));
        
        Events.OnEvent(level.objects.Find("tutorial_trigger"), "change_state",
            (sender, data) =>
            {
                spaceCoroutine = level.RunWave("space", space());
            }
        );

        
        Events.OnEvent(level.objects.Find("tutorial_switch"), "change_state",
            (sender, data) =>
            {
                HUD.Get("player1").SetMessage("");
                // If the switch changes state before tutorial_trigger fired, no hint wave runs yet.
                spaceCoroutine?.Stop();
            }
        );


        var tutorial_trigger2 = level.spawners.Find("tutorial_trigger2");
        var tutorial_trigger3 = level.spawners.Find("tutorial_trigger3");

        tutorial_trigger2.onSpawnCalled += () => {
            // The aiming hint runs only in gamepad mode. With keyboard input nothing starts, and
            // trigger3 then finds aimingCoroutine null.
            if(Config.gamepadMode.Value)
                aimingCoroutine = level.RunWave("aiming", aiming());
        };
        tutorial_trigger3.onSpawnCalled += () => {
            // Clears the message only when an aiming wave was started, so the HUD of a keyboard
            // player is not blanked.
            if(aimingCoroutine != null)
            {
                HUD.Get("player1").SetMessage("");
                aimingCoroutine.Stop();
            }
        };

        level.forceNonGateLevelEnding = true;
    }

    static void InitFakePlayer(Spawn fakePlayer)
    {
        // Both components are added at runtime, and the controller is linked only after the actor
        // exists.
        var platActor = fakePlayer.gameObject.AddComponent<PlatformerActor>();
        var playerController = fakePlayer.gameObject.AddComponent<FakePlayerController>();
        platActor.Controller = playerController;
        platActor.neverSleep = true;
    }

    /// <summary>
    /// Gives each component its own handler by calling the factory with that element's index. For
    /// example, three elements get callback(0), callback(1) and callback(2).
    /// </summary>
    static void AttachEventToAll<T>(T[] e, string name, Func<int, EventCallback> callback) where T : Component
    {
        for(int i = 0; i < e.Length; i++)
            e[i].Events().On(name, callback(i));
    }
    
    static IEnumerator PreparePlayer(LevelAPI level, Spawn fakePlayerInit)
    {
        var frame = new WaitForEndOfFrame();
        var fakeActor = fakePlayerInit.GetComponent<PlatformerActor>();

        var light = level.lights.Find("activation_light");
        var shock = MakeSound("event:/sounds/actors/big_guys/big_guy_shock");
        var boom = MakeSound("event:/sounds/weapons/railgun_discharge");

        light.Intensity = 0;

        yield return frame;
        HUD.HideAll();
        SideScroller.Instance.Following = fakePlayerInit.transform;
        yield return new WaitForSeconds(2.0f);

        shock.PlayOneShot(fakeActor.SightPosition3, 2f);
        // Sixty iterations, one per frame (about one second at 60 fps). On each one the light gets
        // a random 0–1 intensity, two kinds of spark burst around the sight position, and the
        // camera shakes.
        for(int i = 0; i < 60; i++) {
            light.Intensity = UnityEngine.Random.value;
            // The offset is a random unit-circle point scaled by a second random value times 4, so
            // these sparks cluster nearer the centre than the ExplosionSpark ones, which use the
            // full radius of 4.
            SharedParticleSystem.Emit("Spark", 1, fakeActor.SightPosition + UnityEngine.Random.insideUnitCircle * UnityEngine.Random.value * 4, UnityEngine.Random.insideUnitCircle * 20, 1, 0.1f);
            SharedParticleSystem.Emit("ExplosionSpark", 1, fakeActor.SightPosition + UnityEngine.Random.insideUnitCircle * 4, UnityEngine.Random.insideUnitCircle * 60, 1, 1.0f);
            SideScroller.Instance.Shake(1);
            yield return frame;
        }

        // This loop has no yield, so all 60 impacts are emitted in the same frame.
        for(int i = 0; i < 60; i++)
                SharedParticleSystem.Emit("RailgunImpact", 1, fakeActor.SightPosition + UnityEngine.Random.insideUnitCircle * 4, UnityEngine.Random.insideUnitCircle * 160, 1, 4 + UnityEngine.Random.value * 2);

        // Calling start and then release plays the one-shot event and lets FMOD free it when it
        // finishes. Parameter index 0 is set to 1 before the start.
        var instance = boom.CreateOneShot(fakeActor.SightPosition3);
        instance.setParameterValueByIndex(0, 1);
        instance.start();
        instance.release();


        GameManager.Instance.FlashExplosion(fakeActor.SightPosition3, 2, 1);

        light.Intensity = 0;
        
        level.PreparePlayerAtSpawner(level.spawners.Find("player_spawn"), false);

        fakePlayerInit.gameObject.SetActive(false);
    }

    static FMODAudioSource MakeSound(string path)
    {
        // Each call makes a new GameObject named "activation" under the level's objects container.
        // PreparePlayer makes two of them.
        var go = new GameObject("activation");
        go.transform.SetParent(LevelManager.Instance.ObjectsContainer);
        var 
        source =                    go.AddComponent<FMODAudioSource>();
        source.AssetPath =          path;
        return source;
    }

    /// <summary>
    /// Loops until Stop is called on its Wave, rewriting the message every 2 seconds. A changed
    /// binding or gamepad mode therefore shows within that time. Gamepad mode reads player1Interact
    /// and keyboard mode reads playerInteract.
    /// </summary>
    static IEnumerator space()
    {
        
        HUD p1 = HUD.Get("player1");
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
            p1.SetMessage(str);
            yield return new WaitForSeconds(2.0f);
        }
    }

    static IEnumerator aiming()
    {
        
        HUD p1 = HUD.Get("player1");
        while(true)
        {
            var str = "USE "+GetFriendlyStickConfig()+" TO AIM";
            p1.SetMessage(str);
            yield return new WaitForSeconds(2.0f);
        }
    }

    /// <summary>
    /// Names a whole stick only if all four aim settings are bound to exactly that stick's axes,
    /// with up on Y negative and down on Y positive. The right stick is checked first. Otherwise
    /// the four bindings are listed and cut to 48 characters.
    /// </summary>
    static string GetFriendlyStickConfig()
    {
        if(AssertKeyConfig(Config.player1AimUp, GameKeyCode.RightStickYNegative)
        && AssertKeyConfig(Config.player1AimDown, GameKeyCode.RightStickYPositive)
        && AssertKeyConfig(Config.player1AimLeft, GameKeyCode.RightStickXNegative)
        && AssertKeyConfig(Config.player1AimRight, GameKeyCode.RightStickXPositive))
            return "RIGHT STICK";
        if(AssertKeyConfig(Config.player1AimUp, GameKeyCode.LeftStickYNegative)
        && AssertKeyConfig(Config.player1AimDown, GameKeyCode.LeftStickYPositive)
        && AssertKeyConfig(Config.player1AimLeft, GameKeyCode.LeftStickXNegative)
        && AssertKeyConfig(Config.player1AimRight, GameKeyCode.LeftStickXPositive))
            return "LEFT STICK";

        return MaxLength(Config.player1AimUp.Value.ToFriendlyString()+", "+Config.player1AimDown.Value.ToFriendlyString()+", "+Config.player1AimLeft.Value.ToFriendlyString()+", "+Config.player1AimRight.Value.ToFriendlyString(), 48);
    }

    static bool AssertKeyConfig(Config.Setting<GameKeyGroup> setting, GameKeyCode singleCode)
    {
        var codes = setting.Value.keyCodes;
        // True only when exactly one code is bound and it matches. A stick axis plus an extra key
        // gives false.
        return codes.Length == 1 && codes[0] == singleCode;
    }

    static string MaxLength(string str, int len)
    {
        // For example, a 60-character list with len 48 becomes its first 45 characters plus "...",
        // 48 characters in all. A string of exactly 48 is returned unchanged.
        if(str.Length > len)
            return str.Substring(0, len-3) + "...";
        else
            return str;
    }
}
