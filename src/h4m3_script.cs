/*
 * Scripts a volcano arena. A switch starts a timed run of enemy rounds in which two lava pools
 * take turns rising and draining, flame traps fire from a trigger, and exit doors open one at a
 * time. The constructor finds scene objects and spawners by name, registers event handlers and
 * installs an update callback that moves each pool according to its flowing flag. The enemy_waves
 * coroutine sets those flags through flood_c1, flood_c2 and despawn_lava. The smelter pump
 * handlers and open_exit_door react to lava height and advance door_number.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using UnityShared.Common;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Actors;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Level.Terrain;
using Butcher.Game.Objects;

public class h4m3_script
{
    LevelAPI level;
    ScriptCallbacks callbacks;
    /// <summary>
    /// Entry point. The instance is not stored here, but it stays reachable through the lambdas it
    /// registers on object events and on callbacks.update.
    /// </summary>
    public static void Run(LevelAPI level, ScriptCallbacks callbacks)
    {
	new h4m3_script(level, callbacks);
    }
    /// <summary>
    /// Gates the update callback, so the lava pools stay still until the start switch has fired.
    /// </summary>
    bool lava_sequence_started;
    Switch lava_start_switch;
    /// <summary>
    /// The update callback reads this on each call: true raises lava1 toward Height 152 and false
    /// lowers it toward 24. Only flood_c1 and flood_c2 set it.
    /// </summary>
    bool lava1_flowing;
    Lava lava1;
    Door lava1_trapdoor;
    bool lava2_flowing;
    Lava lava2;
    Door lava2_trapdoor;
    /// <summary>
    /// Starts true so the first flamer trigger can fire. flamers() clears it and flamers_off() sets
    /// it again, so the trigger cannot restart the traps while they are open.
    /// </summary>
    bool flamers_ready = true;
    SmelterPump lava1_smelter;
    SmelterPump lava2_smelter;
    FlameTrap[] flamer;
    Trigger flamer_trigger;
    Trigger flamer_off_trigger1;
    Trigger flamer_off_trigger2;
    /// <summary>
    /// Set just before the last round opens the flamer doors for good. After that, flamer_trigger
    /// no longer starts the traps.
    /// </summary>
    bool final_wave;
    Door[] flamer_door;
    Door[] mech_door;
    Lamp flood_alarm;
    Door exit_door1;
    Door exit_door2;
    Door exit_door3;
    Door exit_door4;
    /// <summary>
    /// The exit door that open_exit_door opens next, from 1 to 3. Any later value opens nothing,
    /// and exit_door4 is opened only at the end of enemy_waves.
    /// </summary>
    int door_number = 1;
    Spawner[] bait_guards;
    Spawner[] bait_pickups;
    Spawner[] w1_guards;
    Spawner[] w2_guards;
    Spawner[] w3_guards;
    Spawner[] w4_guards;
    Spawner[] w5_guards;
    Spawner[] w1_rewards;
    Spawner[] w2_rewards;
    Spawner[] w3_rewards;
    Spawner[] w4_rewards;
    Spawner[] mechwarrior1;
    Trigger secret_trigger;

    public h4m3_script(LevelAPI level, ScriptCallbacks callbacks)
    {
        this.level = level;
        this.callbacks = callbacks;

        level.Music.Play ("levels/hideouts/volcano_research");
        // In a speedrun the player is handed five weapons at load.
        if (ScriptEnvironment.IsSpeedrunning)
        {
            level.player.GiveWeapon(WeaponName.Boostcore);
            level.player.GiveWeapon(WeaponName.RocketLauncher);
            level.player.GiveWeapon(WeaponName.DroneGun);
            level.player.GiveWeapon(WeaponName.Gatling);
            level.player.GiveWeapon(WeaponName.DroneBomb);
        }

	#region off-ramp section
        exit_door1 = level.objects.Find<Door>("exit_door1");
        exit_door2 = level.objects.Find<Door>("exit_door2");
        exit_door3 = level.objects.Find<Door>("exit_door3");
        exit_door4 = level.objects.Find<Door>("exit_door4");
        flood_alarm = level.objects.Find<Lamp>("flood_alarm");
        // The alarm stays off until enemy_waves turns it on.
        flood_alarm.UpdateSignal(0);

        lava1_smelter = level.objects.Find<SmelterPump>("lava1_smelter");
        lava2_smelter = level.objects.Find<SmelterPump>("lava2_smelter");
        lava1 = level.objects.Find<Lava>("lava1");
        lava2 = level.objects.Find<Lava>("lava2");
        lava1_trapdoor = level.objects.Find<Door>("lava1_trapdoor");
        lava2_trapdoor = level.objects.Find<Door>("lava2_trapdoor");
        lava_start_switch = level.objects.Find<Switch>("lava_start_switch");
        // Starting the sequence opens exit_door1 and runs the waves; the switch is then locked, so
        // the sequence runs once.
        lava_start_switch.OnEvent ("change_state", (owner, data)=> 
        {
	    lava_start_switch.IsActive = false;
	    lava_sequence_started = true;
	    open_exit_door();
	    level.RunWave("enemy_waves", enemy_waves());
        });
        // If the pump finishes while lava1 is still above Height 24, it is signalled again. Only
        // once the pool has drained to 24 or less are the trapdoor closed, the alarm turned off
        // and the next exit door opened. So the start switch opens door 1, and the lava1 drains
        // open doors 2 and 3.
        lava1_smelter.OnEvent ("finished_job", (owner, data)=> 
        {
	    if (lava1.Height > 24F)
	    {
	    lava1_smelter.UpdateSignal(1);
	    }
	    else
	    {
	    lava1_trapdoor.Close();
	    flood_alarm.UpdateSignal(0);
	    open_exit_door();
	    }
        });
        // Same drain check as for lava1, but finishing here never opens an exit door.
        lava2_smelter.OnEvent ("finished_job", (owner, data)=> 
        {
	    if (lava2.Height > 24F)
	    {
	    lava2_smelter.UpdateSignal(1);
	    }
	    else
	    {
	    lava2_trapdoor.Close();
	    flood_alarm.UpdateSignal(0);
	    }
        });
#endregion

#region flamer section
        // FindAll returns every object with the name, so the flamer doors and traps are handled as
        // groups.
        flamer_door = level.objects.FindAll<Door>("flamer_door");
        flamer = level.objects.FindAll<FlameTrap>("flamer");
        flamer_trigger = level.objects.Find<Trigger>("flamer_trigger");
        flamer_trigger.OnEvent ("change_state", (owner, data)=> 
        {
	    if (flamers_ready && !final_wave)
	    {
	      level.RunWave("flamers", flamers());
	    }
        });
        flamer_off_trigger1 = level.objects.Find<Trigger>("flamer_off_trigger1");
        flamer_off_trigger1.OnEvent ("change_state", (owner, data)=> 
        {
	    flamers_off();
        });
        flamer_off_trigger2 = level.objects.Find<Trigger>("flamer_off_trigger2");
        flamer_off_trigger2.OnEvent ("change_state", (owner, data)=> 
        {
	    flamers_off();
        });

#endregion

        mech_door = level.objects.FindAll<Door>("mech_door");
        bait_guards = level.spawners.FindAll("bait_guard");
        bait_pickups = level.spawners.FindAll("bait_pickup");
        w1_guards = level.spawners.FindAll("w1_guard");
        w2_guards = level.spawners.FindAll("w2_guard");
        w3_guards = level.spawners.FindAll("w3_guard");
        w4_guards = level.spawners.FindAll("w4_guard");
        w5_guards = level.spawners.FindAll("w5_guard");
        w1_rewards = level.spawners.FindAll("w1_reward");
        w2_rewards = level.spawners.FindAll("w2_reward");
        w3_rewards = level.spawners.FindAll("w3_reward");
        w4_rewards = level.spawners.FindAll("w4_reward");
        mechwarrior1 = level.spawners.FindAll("mechwarrior1");
        // mechwarrior1 is spawned at load, and enemy_waves waits for its death before it opens
        // exit_door4.
        level.SpawnAllNow(mechwarrior1);

        // Each call moves a pool's transform by 0.1 while changing Height by 0.2, so Height runs
        // twice as fast as the position. For example, a full rise from 24 to 152 takes 640 calls
        // and lifts the pool 64 units.
        callbacks.update = () => 
        {
	    if (lava_sequence_started)
	    {
	    if (lava1_flowing)
	    {
		if (lava1.Height < 152)
		{
		lava1.transform.position +=  Vector3.up*.1F;
		lava1.Height += .2F;
		}
	    }
	    else
	    {
		if (lava1.Height > 24)
		{
		lava1.transform.position -=  Vector3.up*.1F;
		lava1.Height -= .2F;
		}
	    }
	    if (lava2_flowing)
	    {
		if (lava2.Height < 152)
		{
		lava2.transform.position +=  Vector3.up*.1F;
		lava2.Height += .2F;
		}
	    }
	    else
	    {
		if (lava2.Height > 24)
		{
		lava2.transform.position -=  Vector3.up*.1F;
		lava2.Height -= .2F;
		}
	    }
	    }
        };
    }

    /// <summary>
    /// Opens exit doors 1, 2 and 3 in order across calls. It is called by the start switch and by
    /// each completed lava1 drain. Calls after the third door fall to default and do nothing.
    /// </summary>
    private void open_exit_door()
    {
	switch (door_number)
	{
	 default:
	 break;
	 case 1:
            exit_door1.Open();
	    door_number += 1;
	    break;
	 case 2:
            exit_door2.Open();
	    door_number += 1;
	    break;
	 case 3:
            exit_door3.Open();
	    door_number += 1;
	    break;
	}
    }
    
    private void flamers_off()
    {
	for (int i = 0; i <= flamer.Length-1; i++)
	{
	 flamer[i].Close();
	}
	flamers_ready = true;
    }

    /// <summary>
    /// Moves the flood to lava1: its trapdoor opens and it rises, while lava2 is set to drain.
    /// lava2's pump is signalled so that its finished_job handler can close lava2's trapdoor once
    /// the pool is down to 24.
    /// </summary>
    private void flood_c1()
    {
    lava2_smelter.UpdateSignal(1);
    lava1_trapdoor.Open();
    lava1_flowing = true;
    lava2_flowing = false;
    }

    /// <summary>
    /// Mirror of flood_c1: it raises lava2 and drains lava1, and a finished lava1 drain is what
    /// opens the next exit door.
    /// </summary>
    private void flood_c2()
    {
    lava1_smelter.UpdateSignal(1);
    lava2_trapdoor.Open();
    lava1_flowing = false;
    lava2_flowing = true;
    }

    /// <summary>
    /// Ends the flooding before the last round. lava2 drains and its pump is signalled, while lava1
    /// is left draining as the previous flood_c2 set it.
    /// </summary>
    private void despawn_lava()
    {
    lava2_flowing = false;
    lava2_smelter.UpdateSignal(1);
    }

    private void open_flamer_door()
    {
	for (int i = 0; i <= flamer_door.Length-1; i++)
	{
    	    flamer_door[i].Open();
	}
    }

    private void close_flamer_door()
    {
	for (int i = 0; i <= flamer_door.Length-1; i++)
	{
    	    flamer_door[i].Close();
	}
    }

    private void open_mech_door()
    {
	for (int i = 0; i <= mech_door.Length-1; i++)
	{
    	    mech_door[i].Open();
	}
    }
    
    /// <summary>
    /// Marks the traps busy at once, so repeated trigger events during the 0.33 s delay cannot
    /// start another run.
    /// </summary>
    IEnumerator flamers()
    {
	flamers_ready = false;
	yield return level.WaitSec(0.33F);
	for (int i = 0; i <= flamer.Length-1; i++)
	{
		flamer[i].Open();
	}
    }
    /// <summary>
    /// Each round runs in the same order. The alarm comes on, flood_cN swaps the rising pool, the
    /// flamer doors open for 4 s and close, and the wave counter restarts. Then shuffled guards
    /// spawn, the script waits for kills, spawns rewards and spawns a filler group before the next
    /// alarm. The rising pool goes lava1, lava2, lava1, lava2.
    /// </summary>
    IEnumerator enemy_waves()
    {
	level.StartArena();
	flood_alarm.UpdateSignal(1);
	yield return level.WaitSec(1.5F);
	yield return level.SpawnAllTimed(bait_pickups, 0.2F);
	yield return level.WaitSec(1.0F);
	Utils.Shuffle(bait_guards);
	yield return level.SpawnAllTimed(bait_guards, 0.5F);
	flood_c1();
	yield return level.WaitSec(4.0F);
	open_flamer_door();
	yield return level.WaitSec(4.0F);
	close_flamer_door();
	level.StartWaveCounter();
	Utils.Shuffle(w1_guards);
	yield return level.SpawnAllTimed(w1_guards, 1.25F);
	yield return level.WaitForWaveKills(0.8F);
	level.StartWaveCounter();
	yield return level.WaitSec(1.0F);
	Utils.Shuffle(w1_guards);
	yield return level.SpawnAllTimed(w1_guards, 1.25F);
	yield return level.WaitForWaveKills(0.8F);
	yield return level.WaitSec(1.0F);
	yield return level.SpawnAllTimed(w1_rewards, 0.2F);
	yield return level.WaitSec(1.0F);
	Utils.Shuffle(w1_guards);
	yield return level.SpawnAllTimed(w1_guards, 1.0F);
	flood_alarm.UpdateSignal(1);
	yield return level.WaitSec(1.5F);
	flood_c2();
	yield return level.WaitSec(4.0F);
	open_flamer_door();
	yield return level.WaitSec(4.0F);
	close_flamer_door();
	level.StartWaveCounter();
	Utils.Shuffle(w2_guards);
	yield return level.SpawnAllTimed(w2_guards, 1.0F);
	yield return level.WaitForWaveKills(0.8F);
	yield return level.WaitSec(1.0F);
	yield return level.SpawnAllTimed(w2_rewards, 0.2F);
	yield return level.WaitSec(1.0F);
	Utils.Shuffle(w2_guards);
	yield return level.SpawnAllTimed(w2_guards, 0.5F);
	flood_alarm.UpdateSignal(1);
	yield return level.WaitSec(1.5F);
	flood_c1();
	yield return level.WaitSec(4.0F);
	open_flamer_door();
	yield return level.WaitSec(4.0F);
	close_flamer_door();
	level.StartWaveCounter();
	Utils.Shuffle(w3_guards);
	yield return level.SpawnAllTimed(w3_guards, 0.5F);
	yield return level.WaitForWaveKills(0.8F);
	yield return level.WaitSec(1.0F);
	yield return level.SpawnAllTimed(w3_rewards, 0.2F);
	yield return level.WaitSec(1.0F);
	// This filler group reuses w1_guards with a shorter 0.25 s spacing.
	Utils.Shuffle(w1_guards);
	yield return level.SpawnAllTimed(w1_guards, 0.25F);
	flood_alarm.UpdateSignal(1);
	yield return level.WaitSec(1.5F);
	flood_c2();
	yield return level.WaitSec(4.0F);
	open_flamer_door();
	yield return level.WaitSec(4.0F);
	close_flamer_door();
	level.StartWaveCounter();
	Utils.Shuffle(w4_guards);
	yield return level.SpawnAllTimed(w4_guards, 0.5F);
	yield return level.WaitForWaveKills(0.8F);
	flood_alarm.UpdateSignal(1);
	// No further flood follows, because despawn_lava leaves both pools draining.
	despawn_lava();
	yield return level.WaitSec(1.0F);
	yield return level.SpawnAllTimed(w4_rewards, 0.2F);
	yield return level.WaitSec(1.0F);
	level.StartWaveCounter();
	yield return level.SpawnAllTimed(w5_guards, 0.25F);
	yield return level.WaitSec(1.0F);
	// Set before the flamer doors open so that flamer_trigger stops running the traps. The flamer
	// and mech doors stay open for this fight.
	final_wave = true;
	open_flamer_door();
	open_mech_door();
	yield return level.WaitForWaveKills(0.8F);
	// Besides the wave kills, the objects named mechwarrior1, spawned at load, must die before the
	// last exit opens.
	yield return PlatformerActor.WaitForDeath(level.objects.FindAll(Utils.Regex("^(?:mechwarrior1)$", "i")));
	yield return level.WaitSec(1.0F);
	exit_door4.Open();
	level.EndArena();
    }
}
