/*
 * The static entry builds an instance that keeps the level API and callbacks, and starts a music
 * track.
 */
using UnityEngine;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
public class h6m1_script
{
	private LevelAPI level;

	private ScriptCallbacks callbacks;

	public static void Run(LevelAPI level, ScriptCallbacks callbacks)
	{
		// The new instance is not stored, because its constructor does all the work.
		new h6m1_script(level, callbacks);
	}

	public h6m1_script(LevelAPI level, ScriptCallbacks callbacks)
	{
		this.level = level;
		this.callbacks = callbacks;
		level.Music.Play("levels/hideouts/ironworks_facility");
	}
}
