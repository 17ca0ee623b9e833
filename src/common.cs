/*
 * Shared level-ending coroutine: sets off 15 explosions at random offsets around SideScroller's
 * position 0.15 s apart, waits 4.5 s, marks the hideout completed, then loads the next level.
 */
using System;
using System.Collections;
using UnityEngine;
using Butcher;
using Butcher.Core;
using Butcher.Game;
using Butcher.Game.Objects;
using Butcher.Game.Level;
using Butcher.Game.Level.ScriptEnvironment;
using Butcher.Game.Actors;
using Butcher.Game.Actors.Small;
using Butcher.CameraUtils;
using UnityEngine.UI;
using Butcher.Game.Components;

internal static class Common
{
	public static IEnumerator ExplosiveEnding(LevelAPI level, string completedHideout, string nextLevel)
	{
		var wait = new WaitForSeconds(0.15f);
		int explosions = 15;
		while (explosions-- > 0)
		{
			// Integer Random.Range excludes its maximum, so each offset is from -90 to 89.
			Vector2 pos = new Vector2(UnityEngine.Random.Range(-90, 90), UnityEngine.Random.Range(-90, 90));
			GameManager.Instance.Explosion(((Vector2)SideScroller.Instance.transform.position) + pos, 2, UnityEngine.Random.Range(32f, 48f));
			yield return wait;
		}

		yield return new WaitForSeconds(4.5f);
		
		SaveGame.saveData.CompleteHideout(completedHideout);
		
		level.NextLevel(nextLevel);
	}
}
