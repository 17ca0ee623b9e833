// Stand-in for the game program's actors (Butcher.Game.Actors and AI): the player and the
// spawned characters, their controllers, the workers, vultures and the boss.
using System.Collections;
using System.Collections.Generic;
using Butcher.Core;
using Butcher.Game.Level;
using Butcher.Game.Objects;
using UnityEngine;

namespace Butcher.Game.Actors
{
	public enum CharacterDirection { Left, Right }

	public class Weapon
	{
		public WeaponName weaponName;
	}

	/// <summary>The input a controller gives its actor.</summary>
	public class InputFeed
	{
		public Vector2 aim;
		public bool isAbsoluteAim = true;
		public bool moveRight;
	}

	/// <summary>Drives an actor; the host calls it every frame.</summary>
	public abstract class MovementController : MonoBehaviour
	{
		public InputFeed feed = new InputFeed();

		public abstract void Update();

		public abstract void UpdateAim();
	}

	public class PlatformerActor : EventObject
	{
		public readonly List<WeaponName> Weapons = new List<WeaponName>();

		public CharacterDirection Direction { get; set; }
		public MovementController Controller { get; set; }
		public bool neverSleep;
		public bool IsDead { get; private set; }
		public bool IsAwake { get; private set; }
		public Weapon weapon { get; private set; }

		public Vector2 SightPosition => transform.position + new Vector3(0, 24);
		public Vector3 SightPosition3 => SightPosition;
		public Vector3 CenterPosition => transform.position + new Vector3(0, 16);

		public void GiveWeapon(WeaponName name)
		{
			Arm(name);
			UnityEngine.Debug.Log("weapon given to " + this.name + ": " + name);
		}

		// The player starts a level armed with a pistol.
		internal void Arm(WeaponName name)
		{
			if (!Weapons.Contains(name)) Weapons.Add(name);
			weapon = new Weapon { weaponName = name };
		}

		public void Kill()
		{
			if (IsDead) return;
			IsDead = true;
			UnityEngine.Debug.Log(name + " killed");
			Raise("kill");
			OnKilled();
			if (this == Host.Game.Level?.player) Host.Game.Level.PlayerDied();
		}

		// What else dying does.
		internal virtual void OnKilled() { }

		public void KillMessage(Vector2 direction) => Kill();

		// Sent by the scripts to wake an actor before the camera sees it.
		void OnBecameVisible()
		{
			if (!IsAwake) UnityEngine.Debug.Log(name + " wakes up");
			IsAwake = true;
		}

		internal void RunController()
		{
			if (Controller == null || IsDead || !gameObject.activeSelf) return;
			Controller.StartOnce();
			Controller.Update();
			Controller.UpdateAim();
			if (Controller.feed.moveRight) transform.position += new Vector3(1, 0);
		}

		/// <summary>Waits until every one of them is dead or gone.</summary>
		public static IEnumerator WaitForDeath(Spawn[] actors)
		{
			foreach (var spawn in actors)
				while (spawn != null && spawn.GetComponent<PlatformerActor>() is PlatformerActor a && !a.IsDead)
					yield return null;
		}
	}

	public class PlayerController : MonoBehaviour
	{
		public void ForceGamepadAim(Collider target) => UnityEngine.Debug.Log("gamepad aim locked on " + target.name);
	}

	/// <summary>The boss: the boss trigger's signal wakes it; it raises "phase2" and "kill".</summary>
	public class Boss1AI : CircuitElement
	{
		// The boss is an actor too: killed, it raises "kill".
		internal override void OnAttach()
		{
			gameObject.AddComponent<Collider>();
			gameObject.AddComponent<PlatformerActor>();
		}

		public override void UpdateSignal(double value)
		{
			if (value.IsON() && !State.IsON()) UnityEngine.Debug.Log("boss " + name + " awakens");
			Drive(value);
		}
	}
}

namespace Butcher.Game.Actors.Small
{
	internal static class NamespaceMarker { }
}

namespace Butcher.Game.AI
{
	using Butcher.Game.Actors;

	/// <summary>A worker that follows the schedule a script gives it.</summary>
	public class WorkerController : MonoBehaviour
	{
		const float WalkPerFrame = 2;
		Coroutine schedule;

		public bool isPanicked;

		public void StartWorkSchedule(IEnumerator routine)
		{
			schedule?.End();
			UnityEngine.Debug.Log("worker " + name + " starts a schedule");
			schedule = Host.Game.Level.StartCoroutine(routine, "schedule of " + name);
		}

		public IEnumerator WalkToPosition(Vector3 target)
		{
			while (System.Math.Abs(transform.position.x - target.x) > WalkPerFrame) {
				transform.position += new Vector3(target.x > transform.position.x ? WalkPerFrame : -WalkPerFrame, 0);
				yield return null;
			}
			transform.position = new Vector3(target.x, transform.position.y);
			UnityEngine.Debug.Log("worker " + name + " walked to " + target);
		}

		/// <summary>Starts the work at once; yielding it waits a second, as the work takes.</summary>
		public Coroutine Work(CharacterDirection facing)
		{
			var actor = GetComponent<PlatformerActor>();
			if (actor != null) actor.Direction = facing;
			UnityEngine.Debug.Log("worker " + name + " works facing " + facing);
			return Host.Game.Level.StartCoroutine(Working(), "work of " + name);
		}

		static IEnumerator Working()
		{
			yield return new WaitForSeconds(1);
		}
	}

	public class VultureController : MonoBehaviour
	{
		/// <summary>The point the vulture flies back to.</summary>
		public Vector2 initPoint { get; set; }
	}
}
