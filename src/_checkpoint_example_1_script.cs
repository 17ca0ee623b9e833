/*
 * Sets the level's secret total to 3 and registers a handler through Events.OnceEvent. When the
 * trigger named secret_trigger fires change_state, the handler resolves one secret.
 */
using UnityEngine;
using Butcher;
using Butcher.Core;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Actors;
using Butcher.Game.Objects;

public class _checkpoint_example_1_script {
    
	LevelAPI level;
	ScriptCallbacks callbacks;

	/// <summary>
	/// Run builds the instance and does not keep it, so all setup happens in the constructor.
	/// </summary>
	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new _checkpoint_example_1_script(level, callbacks);
	}
	
	public _checkpoint_example_1_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;

		
		level.TotalSecrets = 3;
		
		Events.OnceEvent(level.objects.Find<Trigger>("secret_trigger"), "change_state", delegate(EventObject owner, object data) {
			level.ResolveSecret();
		});
	}
}
