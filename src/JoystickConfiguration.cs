/*
 * Builds the in-game gamepad menus: a list of the detected pads that have a non-empty name, a
 * config submenu for each pad, and rebind submenus for that pad's controls. Two static fields
 * carry state between calls. favoriteLabel is set by Gamepads and rewritten by RefreshFavorite, so
 * Gamepads must run before any favorite toggle. currentGamepadConfig holds the config submenu
 * built by the last pad click, so the next click can destroy it first. Each pad's mappings are
 * saved when the user leaves its rebind menu through "back".
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Butcher.CameraUtils;
using Butcher.Game;
using Butcher.Game.UI;
using Butcher.Game.UI.Menu;
using Butcher.Game.Level;

using UnityShared.Input;
using UnityShared.IO.ConfigIO;
using UnityShared.Menu;
using UnityShared.PostFlex;
using UnityShared.UGUI;

using InputCode = UnityShared.Input.GameKeyCode;

public static class JoystickConfiguration {
  
  /// <summary>
  /// Assigned only in Gamepads; RefreshFavorite dereferences it with no null check.
  /// </summary>
  static Text favoriteLabel;

  static Color joystickConfigured = new Color(0, 0.2f, 0);
  static Color joystickUnconfigured = new Color(0.2f, 0, 0);
  static Color joystickHover = new Color(0.1f, 0.1f, 0.1f);
  static Color joystickPressed = new Color(0.15f, 0.15f, 0.15f);
  static Color joystickSelected = new Color(0.2f, 0.2f, 0.2f);

  /// <summary>
  /// Null until the first pad button is clicked; afterwards it is the config submenu built by the
  /// most recent click.
  /// </summary>
  static SubMenu currentGamepadConfig = null;

  public static SubMenu Gamepads(SubMenu menu) {

    SubMenu gamepads = menu.AddSubMenu("gamepads");

    gamepads.AddLabel("Preferred gamepad:");
    // The Text component under the "None" label is kept so RefreshFavorite can rewrite it later;
    // the refresh call right after replaces "None" with the stored favorite if one exists.
    favoriteLabel = gamepads.AddLabel("None").GetComponentInChildren<Text>();
    RefreshFavorite();
    gamepads.AddSeparator();

    gamepads.AddLabel("Detected gamepads");
    gamepads.AddLabel("(restart game to refresh):");
    gamepads.AddSeparator();

    var detectedPads = GameManager.detectedPads;
    for (int i = 0; i < detectedPads.Length; i++) {
      var pad = detectedPads[i];
      // Pads with an empty name get no button, so they cannot be configured or chosen as the
      // favorite from this menu.
      if (pad.name.Length > 0) {
        gamepads.AddButton(GetShortPadName(pad.name), CreatePadConfigHandler(gamepads, pad));
      }
    }

    gamepads.AddSeparator();

    gamepads.AddButton("Back", "back");

    return gamepads;

  }

  /// <summary>
  /// Each pad button gets its own closure over the shared gamepads menu and that pad.
  /// </summary>
  static IMenuActionHandler CreatePadConfigHandler(SubMenu gamepads, JoystickConfig pad) {

    return new MenuCallback(() => {
      // The config submenu is rebuilt on each click so it reflects the pad's current settings; the
      // previous one is destroyed.
      if (currentGamepadConfig != null) UnityEngine.Object.Destroy(currentGamepadConfig.gameObject);
      currentGamepadConfig = RefreshGamepadConfig(gamepads, pad);
      currentGamepadConfig.Activate();
    });
  }

  /// <summary>
  /// Builds the config submenu, and its rebind submenu, hidden; the click handler in
  /// CreatePadConfigHandler is what activates it.
  /// </summary>
  static SubMenu RefreshGamepadConfig(SubMenu gamepads, JoystickConfig pad) {

    SubMenu gamepadConfig = gamepads.AddSubMenu("gamepad_config");

    SubMenu rebindConfig = RebindControlsConfig(pad, gamepadConfig);

    Config.Setting<string> preferredSetting = Config.favoriteGamepad;
    ValueElement preferred = null;

    gamepadConfig.AddLabel(GetShortPadName(pad.name));
    gamepadConfig.AddLabel("Config:");
    gamepadConfig.AddSeparator();
      
    CustomCallback<ValueElement> prefferedCallback = new CustomCallback<ValueElement>(preferredSetting);

    prefferedCallback.attach += (ValueElement v) => {
      preferred = v;
    };
    
    // Shows YES only when the stored favorite exactly equals this pad's name, otherwise NO.
    prefferedCallback.settingChange += (ValueElement v) => {
      if (preferredSetting.Value == pad.name) {
        v.SetValue("YES");
      } else {
        v.SetValue("NO");
      }
    };

    // Toggles the favorite. If this pad is already the favorite, the setting is cleared to "" and
    // menu navigation is set up with null; otherwise this pad's name is stored and navigation is
    // set up for this pad. For example, with favorite "PadA", clicking on "PadA" clears it, and
    // the label then reads None.
    prefferedCallback.userChange += (ValueElement v) => {

      if (preferredSetting.Value == pad.name) {
        preferredSetting.Value = "";
        GameInput.SetupMenuNavigation(null);
      } else {
        preferredSetting.Value = pad.name;
        GameInput.SetupMenuNavigation(pad);
      }

      RefreshFavorite();
    };

    gamepadConfig.AddValueSetting("Preferred", prefferedCallback);

    gamepadConfig.AddButton("Identify buttons", new MenuCallback(() => {
      rebindConfig.Activate();
    }));

    gamepadConfig.AddSeparator();
    gamepadConfig.AddButton("Back", "back");

    // Kept hidden until Activate is called.
    gamepadConfig.gameObject.SetActive(false);

    return gamepadConfig;
  }

  /// <summary>
  /// Creates the rebind menu with four category submenus (DPad, Sticks, Triggers, Buttons). Each
  /// category lists one value setting per mapping and is hidden until its button activates it.
  /// </summary>
  static SubMenu RebindControlsConfig(JoystickConfig pad, SubMenu config) {

    SubMenu rebindConfig = config.AddSubMenu("gamepad_rebind_config");
    
    SubMenu dpadConfig = rebindConfig.AddSubMenu("gamepad_dpad_config");

    dpadConfig.AddLabel("DPad:");
    dpadConfig.AddSeparator();
    
    GeneratePadSetting(dpadConfig, pad.dPadLeft);
    GeneratePadSetting(dpadConfig, pad.dPadRight);
    GeneratePadSetting(dpadConfig, pad.dPadUp);
    GeneratePadSetting(dpadConfig, pad.dPadDown);
    
    dpadConfig.AddSeparator();
    dpadConfig.AddButton("Back", "back");

    SubMenu sticksConfig = rebindConfig.AddSubMenu("gamepad_sticks_config");

    sticksConfig.AddLabel("Sticks:");
    sticksConfig.AddSeparator();
    
    GeneratePadSetting(sticksConfig, pad.leftStick);
    GeneratePadSetting(sticksConfig, pad.leftStickLeft);
    GeneratePadSetting(sticksConfig, pad.leftStickRight);
    GeneratePadSetting(sticksConfig, pad.leftStickUp);
    GeneratePadSetting(sticksConfig, pad.leftStickDown);
    
    sticksConfig.AddSeparator();
    
    GeneratePadSetting(sticksConfig, pad.rightStick);
    GeneratePadSetting(sticksConfig, pad.rightStickLeft);
    GeneratePadSetting(sticksConfig, pad.rightStickRight);
    GeneratePadSetting(sticksConfig, pad.rightStickUp);
    GeneratePadSetting(sticksConfig, pad.rightStickDown);
    
    sticksConfig.AddSeparator();
    sticksConfig.AddButton("Back", "back");

    SubMenu triggersConfig = rebindConfig.AddSubMenu("gamepad_triggers_config");

    triggersConfig.AddLabel("Triggers & bumpers:");
    triggersConfig.AddSeparator();
    
    GeneratePadSetting(triggersConfig, pad.leftTrigger);
    GeneratePadSetting(triggersConfig, pad.rightTrigger);
    GeneratePadSetting(triggersConfig, pad.leftBumper);
    GeneratePadSetting(triggersConfig, pad.rightBumper);
    
    triggersConfig.AddSeparator();
    triggersConfig.AddButton("Back", "back");

    SubMenu buttonsConfig = rebindConfig.AddSubMenu("gamepad_buttons_config");

    buttonsConfig.AddLabel("Buttons:");
    buttonsConfig.AddSeparator();
    
    GeneratePadSetting(buttonsConfig, pad.a);
    GeneratePadSetting(buttonsConfig, pad.b);
    GeneratePadSetting(buttonsConfig, pad.x);
    GeneratePadSetting(buttonsConfig, pad.y);
    
    buttonsConfig.AddSeparator();
    
    GeneratePadSetting(buttonsConfig, pad.start);
    GeneratePadSetting(buttonsConfig, pad.back);
    
    buttonsConfig.AddSeparator();
    buttonsConfig.AddButton("Back", "back");

    dpadConfig.gameObject.SetActive(false);
    sticksConfig.gameObject.SetActive(false);
    triggersConfig.gameObject.SetActive(false);
    buttonsConfig.gameObject.SetActive(false);

    // Leaving the rebind menu through "back" saves the pad's mappings first, then sets up menu
    // navigation with null and goes back through the top-level menu, so the changes are stored
    // before the menu closes.
    rebindConfig.SetAction("back", () => {
      pad.Save();
      GameInput.SetupMenuNavigation(null);
      menu_script.topLevel.Back();
      
      GC.Collect();
    });

    rebindConfig.AddLabel("Rebind gamepad controls:");
    rebindConfig.AddSeparator();
    rebindConfig.AddButton("Calibrate Buttons", new MenuCallback(() => {
      GameMenu.ProbeIgnoredJoystickKeys(pad);
    }));

    rebindConfig.AddSeparator();
    rebindConfig.AddButton("DPad", new MenuCallback(() => {
      dpadConfig.Activate();
    }));

    rebindConfig.AddButton("Sticks", new MenuCallback(() => {
      sticksConfig.Activate();
    }));

    rebindConfig.AddButton("Triggers", new MenuCallback(() => {
      triggersConfig.Activate();
    }));

    rebindConfig.AddButton("Buttons", new MenuCallback(() => {
      buttonsConfig.Activate();
    }));

    rebindConfig.AddSeparator();
    rebindConfig.AddButton("Back", "back");

    rebindConfig.gameObject.SetActive(false);

    return rebindConfig;
  }

  /// <summary>
  /// Each mapping becomes a value setting labelled with the mapping's Name and edited through a
  /// KeySetting in FantasyGlyphs mode.
  /// </summary>
  static void GeneratePadSetting(SubMenu subMenu, JoystickConfig.JoyMapping mapping) {
    var key = new KeySetting<InputCode>(mapping, mapping.Name, KeySettingMode.FantasyGlyphs);
    subMenu.AddValueSetting(mapping.Name, key);
  }

  /// <summary>
  /// Names of up to 40 characters are returned unchanged. Longer names are cut to 37 characters
  /// plus "...", so the result is always at most 40. For example, a 52-character name becomes 37 +
  /// 3 = 40 characters.
  /// </summary>
  static string GetShortPadName(string name) {
    if (name.Length <= 40) {
      return name;
    }

    return name.Substring(0, 37) + "...";
  }

  /// <summary>
  /// An empty favorite shows "None". The text is stylized before it is shortened, so the
  /// 40-character limit also counts any characters that StylizeText adds.
  /// </summary>
  static void RefreshFavorite() {
    if (Config.favoriteGamepad.Value == "") {
      favoriteLabel.text = GetShortPadName(menu_script.topLevel.CurrentStyle.StylizeText("None"));
    } else {
      favoriteLabel.text = GetShortPadName(menu_script.topLevel.CurrentStyle.StylizeText(Config.favoriteGamepad.Value));
    }
  }
}
