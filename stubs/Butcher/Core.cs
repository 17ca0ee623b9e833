// Stand-in for the game program (Butcher.Core): the event registry that level objects
// raise their events through, by object and event name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Butcher.Core
{
	public delegate void EventCallback(EventObject owner, object data);

	/// <summary>An object that raises events.</summary>
	public class EventObject : MonoBehaviour
	{
		public void OnEvent(string eventName, EventCallback callback) => Events.OnEvent(this, eventName, callback);

		// Raises the event for every handler registered on this object.
		internal void Raise(string eventName, object data = null) => Events.Raise(this, eventName, data);
	}

	public static class Events
	{
		sealed class Handler
		{
			public Component target;
			public EventCallback callback;
			public bool once;
		}

		// Handlers by object and event name; a new level starts with none.
		static readonly Dictionary<(GameObject, string), List<Handler>> handlers = new Dictionary<(GameObject, string), List<Handler>>();

		internal static void Clear() => handlers.Clear();

		public static void OnEvent(MonoBehaviour target, string eventName, EventCallback callback) => Add(target, eventName, callback, false);

		public static void OnceEvent(MonoBehaviour target, string eventName, EventCallback callback) => Add(target, eventName, callback, true);

		internal static void Add(Component target, string eventName, EventCallback callback, bool once)
		{
			if (target == null) return;
			var key = (target.gameObject, eventName);
			if (!handlers.TryGetValue(key, out var list)) handlers[key] = list = new List<Handler>();
			list.Add(new Handler { target = target, callback = callback, once = once });
		}

		internal static void Raise(Component source, string eventName, object data)
		{
			if (!handlers.TryGetValue((source.gameObject, eventName), out var list)) return;
			foreach (var h in list.ToArray()) {
				if (h.once) list.Remove(h);
				// As in the game, a handler that fails is logged and the others still run.
				try {
					h.callback(h.target as EventObject ?? source as EventObject, data);
				} catch (Exception e) {
					Debug.Log("error in " + eventName + " handler of " + source.name + ": " + e.GetType().Name + ": " + e.Message);
				}
			}
		}
	}

	/// <summary>The events of one object, as `component.Events()` gives them.</summary>
	public sealed class ObjectEvents
	{
		readonly Component target;

		internal ObjectEvents(Component target) { this.target = target; }

		public void On(string eventName, EventCallback callback) => Events.Add(target, eventName, callback, false);
	}

	public static class EventExtensions
	{
		public static ObjectEvents Events(this Component component) => new ObjectEvents(component);
	}
}

namespace Butcher
{
	internal static class NamespaceMarker { }
}
