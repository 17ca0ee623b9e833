using System;

using Butcher.Game;
using Butcher.Game.Level;
using Butcher.Game.UI.Menu;
using Butcher.Game.Level.ScriptEnvironment;

using InputCode = UnityShared.Input.GameKeyCode;

using UnityEngine;
using UnityShared.Common;
using UnityShared.IO.ConfigIO;
using UnityShared.Menu;
using UnityShared.PostFlex;



public static class intermission_level_browser_script {
  //the starter script calls the static method Run and passes api object instances to it
  public static void Run(Action<LevelBrowser> callback) {
    // The browser menu is passed to the caller as soon as it is shown.
    callback(menu_script.ShowLevelBrowserMenu());
  }
}
