/*
 * Stores the level and callbacks passed to Run and does nothing more: no music, spawners or event
 * handlers are set up for this level.
 */
using UnityEngine;
using Butcher;
using Butcher.Core;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Actors;
using Butcher.Game.Objects;

public class test_level2_script {
    
	LevelAPI level;
	ScriptCallbacks callbacks;

	public static void Run(LevelAPI level, ScriptCallbacks callbacks) {
		new test_level2_script(level, callbacks);
	}
	
	public test_level2_script(LevelAPI level, ScriptCallbacks callbacks) {
		this.level = level;
		this.callbacks = callbacks;
	}
}
