// Stand-in for the game program's level objects (Butcher.Game.Objects and PickUps): the
// circuit of switches, triggers, doors, lamps, pumps and traps, and the other objects the
// scripts move or ask about. A change of state is one line of the host log.
using System.Collections;
using System.Collections.Generic;
using Butcher.Core;
using Butcher.Game.Actors;
using UnityEngine;

namespace Butcher.Game.Objects
{
	/// <summary>An element of the level's circuit: its state drives what it is connected to.</summary>
	public class CircuitElement : EventObject
	{
		readonly List<CircuitElement> outputs = new List<CircuitElement>();

		public double State { get; private set; }

		public void ConnectTo(CircuitElement target) => outputs.Add(target);

		public virtual void UpdateSignal(double value) => Drive(value);

		// Sets the state; a change (or any firing, with always) drives the outputs and raises change_state.
		internal void Drive(double value, bool always = false)
		{
			if (State == value && !always) return;
			State = value;
			foreach (var o in outputs.ToArray()) o.UpdateSignal(value);
			Raise("change_state", value);
		}
	}

	public static class CircuitSignal
	{
		public static bool IsON(this double signal) => signal >= 0.5;
	}

	public static class CircuitFlow
	{
		sealed class Not : CircuitElement
		{
			internal CircuitElement target;

			public override void UpdateSignal(double value) => target.UpdateSignal(value.IsON() ? 0 : 1);
		}

		sealed class Delay : CircuitElement
		{
			internal CircuitElement target;
			internal float seconds;

			public override void UpdateSignal(double value) => Host.Game.Level.StartCoroutine(Later(value), "DELAY");

			IEnumerator Later(double value)
			{
				yield return new WaitForSeconds(seconds);
				target.UpdateSignal(value);
			}
		}

		/// <summary>Hands the target the inverted signal.</summary>
		public static CircuitElement NOT(CircuitElement target)
		{
			var node = new GameObject("NOT").AddComponent<Not>();
			node.target = target;
			return node;
		}

		/// <summary>Hands the target the signal that many seconds later.</summary>
		public static CircuitElement DELAY(CircuitElement target, float seconds)
		{
			var node = new GameObject("DELAY").AddComponent<Delay>();
			node.target = target;
			node.seconds = seconds;
			return node;
		}
	}

	public class Switch : CircuitElement
	{
		public bool IsActive { get; set; } = true;

		public override void UpdateSignal(double value)
		{
			if (value.IsON() != State.IsON()) UnityEngine.Debug.Log("switch " + name + (value.IsON() ? " on" : " off"));
			Drive(value);
		}

		// The player flips it, unless the script made it inactive.
		internal void Use()
		{
			if (!IsActive) {
				UnityEngine.Debug.Log("switch " + name + " is locked");
				return;
			}
			UpdateSignal(State.IsON() ? 0 : 1);
		}
	}

	public class Trigger : CircuitElement
	{
		internal static Trigger playerInside;
		bool armed = true;

		internal void Enter()
		{
			playerInside = this;
			if (!armed) return;
			armed = false;
			UnityEngine.Debug.Log("trigger " + name + " entered");
			Drive(1, true);
		}

		/// <summary>Arms the trigger again; with the player inside it fires.</summary>
		public void Activate()
		{
			armed = true;
			if (playerInside == this) Enter();
		}
	}

	public class Door : CircuitElement
	{
		readonly List<Vector2> stops = new List<Vector2>();
		int stop = -1;

		public bool IsOpen { get; private set; }
		public float OpeningSpeed { get; set; } = 1;
		public float CrushingAmount { get; set; } = 10;
		public int Stop => stop;

		public void SetNextStop(Vector2 position) => stops.Add(position);

		public void ClearAllStops()
		{
			stops.Clear();
			stop = -1;
		}

		// With stops, each Open moves on to the next one and each Close back one.
		public void Open()
		{
			if (stops.Count > 0) MoveTo(System.Math.Min(stop + 1, stops.Count - 1));
			else if (!IsOpen) UnityEngine.Debug.Log("door " + name + " opened" + AtSpeed);
			IsOpen = true;
			Drive(1);
		}

		public void Close()
		{
			if (stops.Count > 0) MoveTo(System.Math.Max(stop - 1, 0));
			else if (IsOpen) UnityEngine.Debug.Log("door " + name + " closed" + AtSpeed);
			IsOpen = false;
			Drive(0);
		}

		void MoveTo(int next)
		{
			if (next == stop) return;
			stop = next;
			transform.position = stops[stop];
			UnityEngine.Debug.Log("door " + name + " moved to stop " + (stop + 1) + " " + stops[stop] + AtSpeed);
		}

		// A move is as fast as the opening speed at the time it starts.
		string AtSpeed => OpeningSpeed == 1 ? "" : " at speed " + OpeningSpeed;

		public override void UpdateSignal(double value)
		{
			if (value.IsON()) Open(); else Close();
		}
	}

	/// <summary>A wire: it carries the signal on.</summary>
	public class Wire : CircuitElement
	{
	}

	public class Lamp : CircuitElement
	{
		/// <summary>Shot to 0, the lamp is broken.</summary>
		public int life = 1;

		internal void Break()
		{
			life = 0;
			UnityEngine.Debug.Log("lamp " + name + " broken");
		}

		public override void UpdateSignal(double value)
		{
			if (value.IsON() != State.IsON()) UnityEngine.Debug.Log("lamp " + name + (value.IsON() ? " on" : " off"));
			Drive(value);
		}
	}

	/// <summary>A pump: a signal that turns it on starts a job that ends with "finished_job".</summary>
	public class SmelterPump : CircuitElement
	{
		internal const float JobSeconds = 5;
		bool working;

		public override void UpdateSignal(double value)
		{
			Drive(value);
			if (!value.IsON() || working) return;
			working = true;
			UnityEngine.Debug.Log("pump " + name + " started");
			Host.Game.Level.StartCoroutine(Job(), "pump " + name);
		}

		IEnumerator Job()
		{
			yield return new WaitForSeconds(JobSeconds);
			working = false;
			UnityEngine.Debug.Log("pump " + name + " finished its job");
			Raise("finished_job");
		}
	}

	public class FlameTrap : CircuitElement
	{
		public bool IsBurning { get; private set; }

		public void Open() => Burn(true);

		public void Close() => Burn(false);

		void Burn(bool on)
		{
			if (on != IsBurning) UnityEngine.Debug.Log("flame trap " + name + (on ? " on" : " off"));
			IsBurning = on;
			Drive(on ? 1 : 0);
		}

		public override void UpdateSignal(double value) => Burn(value.IsON());
	}

	public class Teleport : EventObject
	{
		public bool IsOn { get; private set; }

		public void SetState(bool on)
		{
			IsOn = on;
			UnityEngine.Debug.Log("teleport " + name + (on ? " on" : " off"));
		}

		internal void Use()
		{
			UnityEngine.Debug.Log("player teleports at " + name);
			Raise("teleport");
			Raise("teleport_player_kill");
			Raise("teleport_end");
		}
	}

	public class Light2D : MonoBehaviour
	{
		bool on = true;

		public bool IsOn
		{
			get => on;
			set {
				if (on != value) UnityEngine.Debug.Log("light " + name + (value ? " on" : " off"));
				on = value;
			}
		}

		public float Intensity { get; set; } = 1;
	}

	public enum SawDirection { Left, Right }

	public class Saw : MonoBehaviour
	{
		SawDirection direction;

		public SawDirection SawDirection
		{
			get => direction;
			set {
				direction = value;
				UnityEngine.Debug.Log("saw " + name + " faces " + value);
			}
		}
	}

	/// <summary>A body of lava or water centred on its position.</summary>
	public class Lava : MonoBehaviour
	{
		public float Height { get; set; } = 16;
	}

	public class LevelText : MonoBehaviour
	{
	}

	public class MissileTrap : MonoBehaviour
	{
	}

	/// <summary>A chain hanging from the ceiling, with its end piece as a child.</summary>
	public class Hook : MonoBehaviour
	{
		HookCore core;

		public int Length { get; set; } = 8;

		internal override void OnAttach()
		{
			core = new GameObject(name + "_core").AddComponent<HookCore>();
			core.transform.SetParent(transform);
		}

		// Moves the end piece, and what hangs on it, to the chain's length.
		public void UpdateLength()
		{
			core.transform.position = transform.position - new Vector3(0, Length);
			if (core.corpse != null) core.corpse.transform.position = core.transform.position;
		}
	}

	public class HookCore : MonoBehaviour
	{
		internal PlatformerActor corpse;

		public void AttachCorpse(PlatformerActor actor)
		{
			corpse = actor;
			UnityEngine.Debug.Log(actor.name + " hangs on " + transform.gameObject.name);
		}
	}
}

namespace Butcher.Game.PickUps
{
	/// <summary>Something the player picks up: it raises "picked_up" and is gone.</summary>
	public class PickUp : EventObject
	{
		internal void Take()
		{
			UnityEngine.Debug.Log("picked up " + name);
			Raise("picked_up");
			Destroy(gameObject);
		}
	}

	public class PickUpHealth : PickUp
	{
	}

	public class WeaponPickUp : PickUp
	{
	}
}

namespace Butcher.Game.Components
{
	/// <summary>A car of the level: an actor that, wrecked, is gone.</summary>
	public class Vehicle : PlatformerActor
	{
		internal override void OnKilled() => Destroy(gameObject);
	}
}
