// Stand-in for the game engine (UnityEngine): coroutines and their waits, and the 2D
// raycast that the menu demo aims with. Game time runs in frames of 1/60 s.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>A running routine; yielding it waits until it ends.</summary>
	public class Coroutine : YieldInstruction
	{
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		readonly string label;
		int wakeFrame;
		Coroutine waitingFor;

		internal bool Done { get; private set; }

		internal Coroutine(IEnumerator routine, string label)
		{
			stack.Push(routine);
			this.label = label;
		}

		internal void End() { Done = true; }

		internal bool Ready(int frame) => !Done && frame >= wakeFrame && (waitingFor == null || waitingFor.Done);

		// Runs the routine up to its next wait.
		internal void Step(int frame)
		{
			waitingFor = null;
			try {
				while (!Done && stack.Count > 0) {
					var top = stack.Peek();
					if (!top.MoveNext()) { stack.Pop(); continue; }
					switch (top.Current) {
						case IEnumerator nested:
							stack.Push(nested);
							continue;
						case Coroutine other:
							// One that has already ended is waited for until the next frame.
							if (other.Done) wakeFrame = frame + 1;
							else waitingFor = other;
							return;
						case WaitForSeconds wait:
							wakeFrame = frame + Math.Max(1, (int)Math.Ceiling(wait.seconds * Host.Game.FramesPerSecond - 1e-4));
							return;
						default:
							wakeFrame = frame + 1;
							return;
					}
				}
			} catch (Exception e) {
				var inner = e is System.Reflection.TargetInvocationException t ? t.InnerException : e;
				Debug.Log("error in " + label + ": " + inner.GetType().Name + ": " + inner.Message);
			}
			Done = true;
		}
	}

	public static class LayerMask
	{
		internal static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player", "Enemy" };

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var n in layerNames) {
				int i = Array.IndexOf(names, n);
				if (i > 0 || n == "Default") mask |= 1 << i;
			}
			return mask;
		}
	}

	public class Collider : Component
	{
		// The box around the object's position that a ray hits.
		internal Vector2 size = new Vector2(16, 32);

		public Rigidbody attachedRigidbody => gameObject.GetComponent<Rigidbody>();

		internal bool Contains(float x, float y)
		{
			var p = transform.position;
			return Math.Abs(x - p.x) <= size.x / 2 && Math.Abs(y - p.y) <= size.y / 2;
		}
	}

	public class Rigidbody : Component
	{
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		// The level is flat: a ray along z hits the nearest collider on the masked layers
		// whose box holds the ray's x and y; a dead actor takes no shot.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = default;
			var level = Host.Game.Level;
			if (level == null || Math.Abs(direction.z) < 1e-6f) return false;
			float nearest = float.MaxValue;
			foreach (var go in level.All) {
				if (go == null || !go.activeSelf || (layerMask & (1 << go.layer)) == 0) continue;
				var collider = go.GetComponent<Collider>();
				if (collider == null || !collider.Contains(origin.x, origin.y)) continue;
				if (go.GetComponent<Butcher.Game.Actors.PlatformerActor>() is { IsDead: true }) continue;
				float distance = (go.transform.position.z - origin.z) / direction.z;
				if (distance < 0 || distance > maxDistance || distance >= nearest) continue;
				nearest = distance;
				hit.collider = collider;
			}
			return hit.collider != null;
		}
	}
}
