/*
 * Registers a handler through Events.OnceEvent so that a change_state event on the trigger named
 * secret_trigger calls level.ResolveSecret. The level's secret total is not set here.
 */
using UnityEngine;
using Butcher;
using Butcher.Core;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Actors;
using Butcher.Game.Objects;

public class _checkpoint_example_3_script {
	LevelAPI level;
	ScriptCallbacks callbacks;

	/// <summary>
	/// Run builds the instance and does not keep it, so all setup happens in the constructor.
	/// </summary>
	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new _checkpoint_example_3_script(level, callbacks);
	}
	
	public _checkpoint_example_3_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;
		
		Events.OnceEvent(level.objects.Find<Trigger>("secret_trigger"), "change_state", delegate(EventObject owner, object data) {
			level.ResolveSecret();
		});
	}
}
