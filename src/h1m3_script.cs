/// <summary>
/// Runs a level script that sets up a two-wave arena started by a switch, plus a secret door opened
/// by a trigger. The constructor plays the music and gives weapons when speedrunning. It spawns the
/// level's guards, looks up the doors, traps, spawners, alarm and smelter, and registers the event
/// handlers. Flipping the flame trap switch runs the c2_wave coroutine, which reads the fields the
/// constructor filled, so the constructor must finish before the switch is used. Each wave spawns
/// enemies, waits for kills, then spawns rewards and opens the next exit door. At the end the arena
/// is closed and every flame trap is shut.
/// </summary>
public class h1m3_script {
    private Butcher.Game.Level.ScriptEnvironment.LevelAPI level;
    private Butcher.Game.Level.ScriptEnvironment.ScriptCallbacks callbacks;
    private Butcher.Game.Objects.FlameTrap[] c2_flame_traps;
    private Butcher.Game.Objects.Door c2_wave_door;
    private Butcher.Game.Objects.Door c2_wave_door_exit1;
    private Butcher.Game.Objects.Door c2_wave_door_exit2;
    private Butcher.Game.Objects.Door c2_wave_door_exit3;
    private Butcher.Game.Objects.Switch c2_flame_trap_switch;
    private Butcher.Game.Level.Spawner[] c2_w1_guards_spawners;
    private Butcher.Game.Level.Spawner[] c2_w2_ninjas_spawners;
    private Butcher.Game.Level.Spawner[] c2_w1_rewards;
    private Butcher.Game.Level.Spawner[] c2_w2_rewards;
    private Butcher.Game.Objects.Lamp alarm;
    private Butcher.Game.Objects.SmelterPump smelter;
    private Butcher.Game.Objects.Trigger secret_trigger;
    /// <summary>
    /// Number of passes the wave 2 loop makes over the ninja and guard spawner sets; c2_wave sets
    /// it to 1 before the loop.
    /// </summary>
    private int c2_w2_enemies;
    private Butcher.Game.Objects.Door secret_door;

    public static void Run(Butcher.Game.Level.ScriptEnvironment.LevelAPI level, Butcher.Game.Level.ScriptEnvironment.ScriptCallbacks callbacks) {
        // The instance is not stored here; the event delegates registered in the constructor use
        // its fields and so hold a reference to it.
        new h1m3_script(level, callbacks);
    }
    public h1m3_script(Butcher.Game.Level.ScriptEnvironment.LevelAPI level, Butcher.Game.Level.ScriptEnvironment.ScriptCallbacks callbacks) {
        this.level = level;
        this.callbacks = callbacks;
        level.Music.Play("levels/hideouts/ironworks_facility");

        if (Butcher.Game.Level.ScriptEnvironment.ScriptEnvironment.IsSpeedrunning) {
            level.player.GiveWeapon(Butcher.Game.WeaponName.M48);
            level.player.GiveWeapon(Butcher.Game.WeaponName.Cane);
            level.player.GiveWeapon(Butcher.Game.WeaponName.Punch);
        }

        // The case-insensitive "^guard" prefix does not match the "c2_w1_guard" spawners, which
        // start with "c2_", so those spawners are held back for the wave.
        level.SpawnAllNow(level.spawners.FindAll(UnityShared.Common.Utils.Regex("^guard", "i")));

        c2_flame_traps = level.objects.FindAll<Butcher.Game.Objects.FlameTrap>("c2_flame_trap");
        c2_wave_door = level.objects.Find<Butcher.Game.Objects.Door>("c2_wave_door");
        c2_wave_door_exit1 = level.objects.Find<Butcher.Game.Objects.Door>("c2_wave_door_exit1");
        c2_wave_door_exit2 = level.objects.Find<Butcher.Game.Objects.Door>("c2_wave_door_exit2");
        c2_wave_door_exit3 = level.objects.Find<Butcher.Game.Objects.Door>("c2_wave_door_exit3");
        c2_flame_trap_switch = level.objects.Find<Butcher.Game.Objects.Switch>("c2_flame_trap_switch");
        c2_w1_guards_spawners = level.spawners.FindAll(UnityShared.Common.Utils.Regex("^c2_w1_guard", "i"));
        c2_w2_ninjas_spawners = level.spawners.FindAll(UnityShared.Common.Utils.Regex("^c2_w2_ninja", "i"));
        c2_w1_rewards = level.spawners.FindAll("c2_w1_reward");
        c2_w2_rewards = level.spawners.FindAll("c2_w2_reward");
        alarm = level.objects.Find<Butcher.Game.Objects.Lamp>("alarm");
        // Signal 0 keeps the alarm lamp at 0 until c2_wave sets it to 1 when the arena starts.
        alarm.UpdateSignal(0);

        // Randomises the wave 1 spawn order; c2_wave shuffles the same array again before wave 2.
        UnityShared.Common.Utils.Shuffle(c2_w1_guards_spawners);
        for (int i = 0; i < c2_flame_traps.Length; i++) {
            c2_flame_trap_switch.ConnectTo(c2_flame_traps[i]);
        }
        // Each "change_state" event from the switch starts the wave coroutine under the name "c2".
        c2_flame_trap_switch.OnEvent("change_state", delegate(Butcher.Core.EventObject owner, System.Object data) {
            level.RunWave("c2", c2_wave());
        });

        smelter = level.objects.Find<Butcher.Game.Objects.SmelterPump>("smelter");
        smelter.OnEvent("finished_job", delegate(Butcher.Core.EventObject owner, System.Object data) {
            smelter.UpdateSignal(1);
        });
        // Besides the flame traps, the same switch is also connected to the smelter.
        c2_flame_trap_switch.ConnectTo(smelter);

        secret_trigger = level.objects.Find<Butcher.Game.Objects.Trigger>("secret_trigger");
        secret_door = level.objects.Find<Butcher.Game.Objects.Door>("secret_door");
        secret_trigger.OnEvent("change_state", delegate(Butcher.Core.EventObject owner, System.Object data) {
            secret_door.Open();
        });
    }

    System.Collections.IEnumerator c2_wave() {
        level.StartArena();
        alarm.UpdateSignal(1);
        // Closing the entry door while exit1 opens marks the start of the fight.
        c2_wave_door.Close();
        c2_wave_door_exit1.Open();
        yield return level.WaitSec(1.0f);

        level.StartWaveCounter();
        // WAVE 1
        yield return level.SpawnAllTimed(c2_w1_guards_spawners, 2.5f);
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1.0f);
        // WAVE 1 REWARDS
        yield return level.SpawnAllTimed(c2_w1_rewards, 0.1f);

        yield return level.WaitSec(1.0f);
        c2_wave_door_exit1.OpeningSpeed = 0.5f;
        c2_wave_door_exit2.Open();

        // WAVE 2
        UnityShared.Common.Utils.Shuffle(c2_w1_guards_spawners);
        // With a count of 1 the loop runs once: the ninjas spawn at 1.2 s intervals, then the
        // reshuffled guards at 1.8 s intervals.
        c2_w2_enemies = 1;
        level.StartWaveCounter();
        for (int i = 0; i < c2_w2_enemies; i++) {
            yield return level.SpawnAllTimed(c2_w2_ninjas_spawners, 1.2f);
            yield return level.SpawnAllTimed(c2_w1_guards_spawners, 1.8f);
        }
        yield return level.WaitForWaveKills(0.8f);
        yield return level.WaitSec(1.0f);
        // WAVE 2 REWARDS
        yield return level.SpawnAllTimed(c2_w2_rewards, 0.1f);

        yield return level.WaitSec(2.0f);
        c2_wave_door_exit2.OpeningSpeed = 0.5f;
        // The third exit is opened last, and only after wave 2's rewards have spawned and a 2 s
        // wait has passed.
        c2_wave_door_exit3.Open();
        
        level.EndArena();
        // Only after EndArena are the traps that the switch connected closed, one by one.
        for (int i = 0; i < c2_flame_traps.Length; i++) {
            c2_flame_traps[i].Close();
        }
    }
}
