/*
 * Adjusts a demo level when Run is called. If a speedrun is active, the player is given the
 * Railgun and the Rifle; otherwise nothing changes.
 */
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

public class demo2_script
{
    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
        // Both grants happen inside Run, once per call.
        if(ScriptEnvironment.IsSpeedrunning)
        {
            level.player.GiveWeapon(WeaponName.Railgun);
            level.player.GiveWeapon(WeaponName.Rifle);
        }
    }
}
