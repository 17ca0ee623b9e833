/*
 * Starts the levels/hideouts/city music track when the level script runs; no objects, spawners or
 * events are touched.
 */
using UnityEngine;
using Butcher;
using Butcher.Core;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Actors;
using Butcher.Game.Objects;

public class city_test_script {
	LevelAPI level;
	ScriptCallbacks callbacks;

	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new city_test_script(level, callbacks);
	}
	
	public city_test_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;

		level.Music.Play("levels/hideouts/city");
	}
}
