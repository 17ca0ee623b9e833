/*
 * Takes the DLC menu configuration but ignores it, and only logs a fixed message.
 */
using Butcher.Game.UI.Menu;
using UnityEngine;

public static class dlc_main_script
{
	public static void Run(ButcherMenuRunner.DLCConfigData config)
	{
		Debug.Log("Hello world!");
	}
}
