// Stand-in for the game engine (UnityEngine): objects, components, transforms and the
// log. Only what the scripts in src/ call, doing plain real work; no rendering.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		/// <summary>
		/// Destruction takes effect at once here; Unity defers it until after the current frame's
		/// update, and also destroys a GameObject's children.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj == null) return;
			if (obj is Component component) {
				component.gameObject.components.Remove(component);
				Debug.Log("destroyed " + component.GetType().Name + " of " + component.name);
			} else {
				Debug.Log("destroyed " + obj.name);
			}
			obj.destroyed = true;
		}

		// Like the engine, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.IsGone;
			bool bNull = ReferenceEquals(b, null) || b.IsGone;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		internal virtual bool IsGone => destroyed;

		public override bool Equals(object other) => other is Object o ? this == o : ReferenceEquals(other, null) && IsGone;

		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;

		public Transform transform { get; }
		/// <summary>
		/// isStatic starts as true here, whereas a new GameObject in Unity starts with it false.
		/// </summary>
		public bool isStatic { get; set; } = true;
		public int layer { get; set; }
		public bool activeSelf => active;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform(this);
		}

		/// <summary>
		/// Only the flag changes here; Unity also sends OnEnable or OnDisable to the components.
		/// </summary>
		public void SetActive(bool value)
		{
			active = value;
		}

		/// <summary>
		/// Unity calls Awake during AddComponent; this stub does not.
		/// </summary>
		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			component.Attach(this);
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (var c in components)
				if (c is T t) return t;
			return null;
		}

		internal Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; private set; }

		public Transform transform => gameObject.transform;

		public override string name { get => gameObject.name; set => gameObject.name = value; }

		internal void Attach(GameObject owner)
		{
			gameObject = owner;
			owner.components.Add(this);
			OnAttach();
		}

		// Called once the component sits on its GameObject.
		internal virtual void OnAttach() { }

		bool started;

		// The engine's Start message, sent once before the component first runs.
		internal void StartOnce()
		{
			if (started) return;
			started = true;
			GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
		}

		internal override bool IsGone => destroyed || gameObject == null || gameObject.destroyed;

		public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

		/// <summary>
		/// Unity skips inactive GameObjects by default, but this stub searches them whatever their
		/// active state.
		/// </summary>
		public T GetComponentInChildren<T>() where T : class
		{
			var own = gameObject.GetComponent<T>();
			if (own != null) return own;
			return FindInChildren<T>(transform);
		}

		static T FindInChildren<T>(Transform parent) where T : class
		{
			foreach (var child in parent.children) {
				var found = child.gameObject.GetComponent<T>() ?? FindInChildren<T>(child);
				if (found != null) return found;
			}
			return null;
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

		// Calls the method of that name on every component of the GameObject.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var c in gameObject.components.ToArray()) {
				foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (m.Name != methodName) continue;
					var ps = m.GetParameters();
					if (ps.Length == 0) { m.Invoke(c, null); received = true; break; }
					if (ps.Length == 1 && (value == null || ps[0].ParameterType.IsInstanceOfType(value))) {
						m.Invoke(c, new[] { value }); received = true; break;
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.Log("SendMessage " + methodName + " has no receiver on " + name);
		}
	}

	public class MonoBehaviour : Component
	{
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class Transform
	{
		readonly GameObject owner;
		internal readonly List<Transform> children = new List<Transform>();
		Transform parent;

		internal Transform(GameObject owner) { this.owner = owner; }

		public GameObject gameObject => owner;
		/// <summary>
		/// Unlike Unity, position and localPosition are two independent values here, and neither
		/// follows the parent.
		/// </summary>
		public Vector3 position { get; set; }
		public Vector3 localPosition { get; set; }

		public void SetParent(Transform newParent)
		{
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
		}
	}

	public static class Debug
	{
		// Every observable thing the stand-in host does is one line here.
		public static readonly List<string> Lines = new List<string>();

		public static void Log(object message)
		{
			string line = message?.ToString() ?? "null";
			Lines.Add(line);
		}
	}
}
