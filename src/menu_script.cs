/*
 * Builds the whole menu tree and wires it to game state through three callbacks that Run installs.
 * onGenerateMenu creates every submenu under the given root and stores them in static fields.
 * onShowMenu refreshes buttons, labels and locks from SaveGame.saveData each time the menu
 * appears, then picks which submenu to activate. onLoadDLC hands the level browser and main menu
 * to each package's script. Starting a game runs from the main menu or level browser, through an
 * optional overwrite confirmation, a control-scheme choice and a difficulty choice, into ResetGame
 * or LevelBrowser.StartLevel. Static selection fields carry the player's choices between these
 * steps, so onGenerateMenu must run before the other two callbacks use them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using Butcher.Game.Level;
using Butcher.Game;
using SteamworksWrapper;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.Menu;
using UnityShared.Common;
using UnityShared.Input;
using UnityShared.IO;
using Butcher.UI.Menu;
using Butcher.Game.UI.Menu;

/// <summary>
/// Everything here is static, so the menu objects and selections last as long as the application
/// domain. The two lists are only ever appended to, so each run of onGenerateMenu adds new entries
/// next to any already there.
/// </summary>
public static class menu_script
{
    /// <summary>
    /// Chooses which keyboard bindings ResetGame writes. BUTCHER and OTHER_GAMES each overwrite
    /// nine Config key settings. CUSTOM matches no case in ResetGame's switch, so it leaves the
    /// player's bindings as they are.
    /// </summary>
    private enum ControlScheme
    {
        BUTCHER,
        OTHER_GAMES,
        CUSTOM
    }

    /// <summary>
    /// Root submenu that onGenerateMenu hangs every other submenu on. It stays null until that
    /// callback runs, and only this class can set it.
    /// </summary>
    public static SubMenu topLevel { get; private set; }

    private static SubMenu mainMenu;
    private static SubMenu startGameConfirm;
    private static SubMenu inGameMenu;
    private static SubMenu settings;
    private static SubMenu levelBrowser;
    private static SubMenu controlsSelect;
    private static SubMenu difficultySelect;
    private static SubMenu leaderboard;
    private static SkullTrophies skullTrophies;
    private static LevelBrowser levelBrowserElement;
    private static Leaderboard leaderboardElement;
    /// <summary>
    /// Gets one button per DifficultySelect call. Per generation that is two: the story-wizard menu
    /// and the level-browser menu. onShowMenu locks or unlocks all of them together.
    /// </summary>
    private static List<ExposedButton> impossibleDifficultyButtons = new List<ExposedButton>();

    private static Text gameTimeLabel;
    /// <summary>
    /// Filled by AddDifficultyLabel for the main menu and the in-game menu. UpdateDifficulty
    /// rewrites every entry with the same text.
    /// </summary>
    private static List<Text> difficultyLabels = new List<Text>();
    /// <summary>
    /// Written by the scheme buttons, or forced to CUSTOM by StartGameWizard in gamepad mode.
    /// ResetGame reads it after a difficulty is picked, so no bindings change until that point.
    /// </summary>
    private static ControlScheme selectedControls = ControlScheme.BUTCHER;

    private static ExposedButton usingGamepad;
    private static ExposedButton usingKeyboardAndMouse;
    private static ExposedButton levelBrowserButton;
    private static ExposedButton creditsButton;

    /// <summary>
    /// The level browser's onLevelChoose sets selectedLevel, selectedHideout and selectedPackage
    /// together. StartGameHandler also sets selectedPackage. ResetGame compares selectedPackage
    /// with GamePackage.baseGame to choose between the story start and selectedLevel.
    /// </summary>
    private static string selectedLevel;
    private static string selectedHideout;
    private static IGamePackage selectedPackage;
    /// <summary>
    /// Worked out again on every out-of-game show. It decides whether the Continue button is
    /// visible and whether Start Game goes through the overwrite confirmation first.
    /// </summary>
    private static bool isContinued;
    private static ExposedButton continueGame;

    /// <summary>
    /// Each callback is installed only when the caller has not already set it, so a caller can
    /// replace any one handler and keep the defaults for the rest.
    /// </summary>
    public static void Run(SubMenu menu, ButcherMenuRunner.ScriptCallbacks callbacks)
    {
        if (callbacks.onShowMenu == null /* callback not already defined? */)
        {
            callbacks.onShowMenu = delegate (object data)
            {
                // An explicit cast: null passes through, but any object that is not a MenuData
                // throws InvalidCastException.
                MenuData menuData = (MenuData)data;

                // The out-of-game path rebuilds visibility, locks and labels before activating
                // anything. While in game, only the pause menu is shown.
                if (menuData == null || !menuData.isInGame)
                {
                    settings.RepositionAll();

                    MusicSystem.Instance.Play("menu/main_menu");

                    // True only when a save exists, its currentLevel is neither null nor "", and
                    // that level's file exists under the base game's path. For example,
                    // currentLevel "h1m2" with no file on disk gives false, and the Continue
                    // button is hidden.
                    isContinued = SaveGame.saveData != null && SaveGame.saveData.currentLevel != null && SaveGame.saveData.currentLevel != "" 
                        && File.Exists(GamePackage.baseGame.GetLevelPath(SaveGame.saveData.currentLevel));

                    // Visibility is toggled before mainMenu.RepositionAll below, so the layout is
                    // rebuilt from the current set of visible buttons.
                    continueGame.gameObject.SetActive(isContinued);

                    creditsButton.gameObject.SetActive(SaveGame.saveData != null && SaveGame.saveData.isGameCompleted);

                    mainMenu.RepositionAll();

                    // With no save, or with the secret difficulty flag off, every Impossible
                    // button is locked. Otherwise all of them are unlocked.
                    for (int i = 0; i < impossibleDifficultyButtons.Count; ++i)
                        impossibleDifficultyButtons[i].GetComponent<LockableButton>().SetLocked(SaveGame.saveData == null || !SaveGame.saveData.isSecretDifficultyActivated);

                    difficultySelect.RepositionAll();

                    skullTrophies.UpdateSkulls();

                    gameTimeLabel.gameObject.SetActive(true);
                    // Save times are held in milliseconds and divided by 1000 before formatting.
                    // For example, gameTime 90500 is passed to FormatTime as 90.5 seconds.
                    gameTimeLabel.text = "GAME TIME: " + Utils.FormatTime(SaveGame.saveData.gameTime / 1000.0f) +
                        " TOTAL: " + Utils.FormatTime(SaveGame.saveData.totalGameTime / 1000.0f);

                    // If menuData is null, the main menu opens. If showLevelBrowser is set, the
                    // browser or leaderboard for the last selected level opens. Any other
                    // out-of-game MenuData activates no submenu here.
                    if (menuData == null)
                    {
                        mainMenu.Activate();
                    }
                    else if (menuData.showLevelBrowser)
                    {
                        var level = levelBrowserElement.GetLevelDisplayParameters(selectedPackage, selectedLevel);

                        // The leaderboard opens only when Steam is initialised and the level
                        // allows speedruns. Otherwise the browser opens with the last chosen
                        // hideout selected again.
                        if (Steam.IsInitialized && level.canSpeedrun)
                        {
                            leaderboard.Activate();
                            leaderboardElement.ShowForLevel(levelBrowserElement, selectedPackage, selectedLevel);
                        }
                        else
                        {
                            levelBrowser.Activate();
                            levelBrowserElement.Select(selectedHideout);
                        }
                    }
                }
                else
                {
                    inGameMenu.Activate();
                }

                // Runs on both paths, so the difficulty labels on the pause menu stay current as
                // well.
                UpdateDifficulty();
            };
        }

        if (callbacks.onGenerateMenu == null)
        {
            callbacks.onGenerateMenu = delegate
            {
                // The order of these steps matters. ControlsSchemeSelect creates the static
                // difficultySelect, and LevelBrowser creates leaderboard and levelBrowserElement.
                // Button callbacks built earlier refer to settings and levelBrowser only when
                // clicked, so building those later is fine.
                topLevel = menu;
                mainMenu = MainMenu(menu);
                inGameMenu = InGameMenu(menu);
                controlsSelect = ControlsSchemeSelect(menu);
                startGameConfirm = StartGameConfirmMenu(menu);
                levelBrowser = LevelBrowser(menu);
                settings = Settings(menu);
            };
        }

        if (callbacks.onLoadDLC == null)
        {
            // Sorts the caller's array in place using string.CompareTo on Name, which compares by
            // culture. Each package's "dlc_main" script then runs in that order and receives the
            // level browser element and the main menu.
            callbacks.onLoadDLC = delegate (GamePackage[] packages)
            {
                // sort packages by package name
                System.Array.Sort<GamePackage>(packages, delegate (GamePackage a, GamePackage b) 
                {
                    return a.Name.CompareTo(b.Name);
                });

                for (int i = 0; i < packages.Length; ++i)
                    packages[i].RunScript("dlc_main", new ButcherMenuRunner.DLCConfigData()
                    {
                        levelBrowser = levelBrowserElement,
                        mainMenu = mainMenu
                    });
            };
        }
    }

    /// <summary>
    /// Every label gets the same text, built from SaveGame.saveData.storyDifficulty.
    /// </summary>
    private static void UpdateDifficulty()
    {
        for (int i = 0; i < menu_script.difficultyLabels.Count; i++)
        {
            difficultyLabels[i].text = "DIFFICULTY: " + SaveGame.DifficultyToString(SaveGame.saveData.storyDifficulty);
        }
    }

    /// <summary>
    /// Activates the browser without setting its parent or mode, then returns the element for the
    /// caller to use.
    /// </summary>
    public static LevelBrowser ShowLevelBrowserMenu()
    {
        levelBrowser.Activate();
        return levelBrowserElement;
    }

    /// <summary>
    /// The child submenus are built first, and each button closure captures its own local. The main
    /// menu and the in-game menu share this one settings menu, and each sets itself as parent
    /// before activating it, so "back" returns to whichever menu opened it.
    /// </summary>
    private static SubMenu Settings(SubMenu menu)
    {
        SubMenu settings = menu.AddSubMenu("settings");
        settings.AddLabel("Settings:");
        SubMenu gameplaySettings = GameplaySettings(settings);
        SubMenu controlsSettings = ControlsSettings(settings);
        SubMenu audioSettings = AudioSettings(settings);
        SubMenu videoSettings = VideoSettings(settings);
        SubMenu miscSettings = MiscSettings(settings);

        settings.AddButton("Gameplay", new MenuCallback(delegate
        {
            gameplaySettings.Activate();
        }));

        settings.AddButton("Controls", new MenuCallback(delegate
        {
            controlsSettings.Activate();
        }));

        settings.AddButton("Audio", new MenuCallback(delegate
        {
            audioSettings.Activate();
        }));

        settings.AddButton("Video", new MenuCallback(delegate
        {
            videoSettings.Activate();
        }));

        settings.AddButton("Misc", new MenuCallback(delegate
        {
            miscSettings.Activate();
        }));

        settings.AddSeparator();
        settings.AddButton("Back", "back");
        return settings;
    }

    private static SubMenu DLCMenu(SubMenu menu)
    {
        // Adds an empty submenu named "dlcs" and returns it.
        return menu.AddSubMenu("dlcs");
    }

    private static SubMenu SaveSettings(SubMenu menu)
    {
        // The clear popup is created as a child of this menu, so its "back" action returns here.
        SubMenu save = menu.AddSubMenu("saves");
        SubMenu popup = SaveClearPopup(save);

        save.AddLabel("Save slots:");

        int maxSaves = SaveGame.MaxSaves;

        // Adds one SaveButton per slot, with indices running from 0 to MaxSaves - 1. For example,
        // MaxSaves 3 gives slots 0, 1 and 2.
        for (int i = 0; i < maxSaves; i++)
        {
            var btn = save.AddMenuItem(new MenuItemInfo
            {
                element = SubMenu.LoadElement("SaveButton"),
                autoChangeText = false
            });

            btn.GetComponent<SaveButton>().slot = i;
        }

        save.AddButton("Reset current", new MenuCallback(delegate
        {
            popup.Activate();
        }));

        save.AddSeparator();
        save.AddButton("Back", "back");

        return save;
    }

    private static SubMenu SaveClearPopup(SubMenu menu)
    {
        // Auto-selecting a control means the popup can be answered straight away without first
        // moving focus.
        SubMenu popup = menu.AddSubMenu("save-clear-popup");
        popup.alwaysAutoSelectControl = true;

        popup.AddLabel("Are you sure you want to");
        popup.AddLabel("reset current save slot?");

        popup.AddSeparator();

        popup.AddButton("No", "back");

        // The "back" action is read after the No button is bound to it, and Yes reuses the same
        // action to close the popup.
        var backAction = popup.GetAction("back");

        popup.AddButton("Yes", new MenuCallback(delegate
        {
            // The order is: clear the current slot, close the popup, then rebuild the menu.
            // ReloadMenu comes last so the rebuilt menu shows the cleared save.
            SaveGame.Clear();

            backAction();

            GameManager.Instance.ReloadMenu();
        }));

        return popup;
    }

    private static SubMenu MiscSettings(SubMenu menu)
    {
        // Each BoolSetting wraps a Config value, so toggling a checkbox writes that value
        // directly.
        SubMenu misc = menu.AddSubMenu("misc");
        misc.AddLabel("Misc:");
        misc.AddCheckbox("Debug Info", new BoolSetting(Config.debugInfo));
        misc.AddSeparator();
        misc.AddButton("Back", "back");
        return misc;
    }

    private static SubMenu GameplaySettings(SubMenu menu)
    {
        // Binds the weapon auto-switch options and the HUD damage-feedback toggles to their Config
        // values.
        SubMenu gameplay = menu.AddSubMenu("gameplay");
        gameplay.AddLabel("Gameplay:");
        gameplay.AddCheckbox("Auto-switch weapons on pick up", new BoolSetting(Config.switchToNewWeapon));
        gameplay.AddCheckbox("Auto-switch weapons on no ammo", new BoolSetting(Config.autoSwitchWeaponsOnNoAmmo));

        gameplay.AddSeparator();

        gameplay.AddCheckbox("HUD glitchy noise on hurt", new BoolSetting(Config.hurtFlash));
        gameplay.AddCheckbox("HUD low HP warning", new BoolSetting(Config.lowHealthOverlay));
        gameplay.AddButton("Back", "back");
        return gameplay;
    }

    private static SubMenu VideoSettings(SubMenu menu)
    {
        SubMenu video = menu.AddSubMenu("video");
        // This local is captured by both closures below. The resolution picker only changes the
        // local, and nothing reaches the screen until Apply passes it to
        // Config.ApplyVideoSettings. Each VideoSettings call gets its own copy.
        Resolution currentResolution = Screen.currentResolution;
        video.AddLabel("Video:");
        video.AddCheckbox("CRT Effect", new BoolSetting(Config.crtEffect));

        video.AddValueSetting("Resolution", new ResolutionSetting(delegate(Resolution newRes)
        {
            currentResolution = newRes;
        }));

        // Screen shrink is an integer setting limited to the range 0 to 4.
        video.AddValueSetting("Screen shrink", new IntRangeSetting(Config.screenShrink, 0, 4));
        video.AddCheckbox("Windowed", new BoolSetting(Config.windowed));
        video.AddButton("Apply", new MenuCallback(delegate
        {
            // Applies the resolution held in the captured local together with the other video
            // settings.
            Config.ApplyVideoSettings(currentResolution);
        }));

        video.AddSeparator();
        video.AddCheckbox("Decals (smoke, fog, rain etc.)", new BoolSetting(Config.visualDecals));
        video.AddCheckbox("Clear blood and gibs on restart", new BoolSetting(Config.clearBloodAfterRespawn));
        video.AddSeparator();
        video.AddValueSetting("Contrast", new NormalizedSetting(Config.contrast, 0.02f));
        video.AddButton("Back", "back");
        return video;
    }

    private static SubMenu AudioSettings(SubMenu menu)
    {
        SubMenu audio = menu.AddSubMenu("audio");
        audio.AddLabel("Audio:");
        // Volume sliders wrapping the Config audio values.
        audio.AddValueSetting("Audio Volume", new NormalizedSetting(Config.audioVolume, 0.01f));
        audio.AddValueSetting("Music Volume", new NormalizedSetting(Config.musicVolume, 0.01f));
        audio.AddSeparator();
        audio.AddButton("Back", "back");
        return audio;
    }

    private static SubMenu ControlsSettings(SubMenu menu)
    {
        SubMenu controls = menu.AddSubMenu("controls");
        controls.AddLabel("Controls:");
        // The four child menus are created before the buttons that open them, so each closure
        // captures a built menu.
        SubMenu keyboardMouse = KeyboardControls(controls);
        SubMenu gamepad = GamepadControls(controls);
        SubMenu keyboardWeapons = KeyboardWeaponControls(controls);
        SubMenu gamepadAdvanced = JoystickConfiguration.Gamepads(controls);
        // Toggles Config.gamepadMode. StartGameWizard reads this flag to decide whether to skip
        // the control-scheme choice.
        controls.AddGamepadSetting("Input Mode", new BoolSetting(Config.gamepadMode));
        controls.AddButton("Keyboard & Mouse", new MenuCallback(delegate
            {
                keyboardMouse.Activate();
            }));

        controls.AddButton("Weapon Keys", new MenuCallback(delegate
        {
            keyboardWeapons.Activate();
        }));

        controls.AddButton("Gamepad", new MenuCallback(delegate
        {
            gamepad.Activate();
        }));
        controls.AddButton("Gamepad (Advanced)", new MenuCallback(delegate
        {
            gamepadAdvanced.Activate();
        }));
        controls.AddSeparator();
        controls.AddButton("Back", "back");
        return controls;
    }

    private static SubMenu KeyboardControls(SubMenu menu)
    {
        // Every binding here uses KeySettingMode.KEYBOARD. ResetGame overwrites nine of them (walk
        // left/right, jump, jump off, next/prev weapon, fire, melee, interact) when scheme BUTCHER
        // or OTHER_GAMES is chosen. Self-destruction and the mouse wheel toggle are not changed.
        SubMenu keyboard = menu.AddSubMenu("keyboard");
        keyboard.AddLabel("Keyboard & Mouse Settings:");

        keyboard.AddValueSetting("Walk Left", new KeySetting<GameKeyGroup>(Config.playerWalkLeft, "Walk Left", KeySettingMode.KEYBOARD));
        keyboard.AddValueSetting("Walk Right", new KeySetting<GameKeyGroup>(Config.playerWalkRight, "Walk Right", KeySettingMode.KEYBOARD));
        keyboard.AddValueSetting("Jump", new KeySetting<GameKeyGroup>(Config.playerJump, "Jump", KeySettingMode.KEYBOARD));
        keyboard.AddValueSetting("Jump Off", new KeySetting<GameKeyGroup>(Config.playerJumpOff, "Jump Off", KeySettingMode.KEYBOARD));
        keyboard.AddSeparator();

        keyboard.AddValueSetting("Fire", new KeySetting<GameKeyGroup>(Config.playerFire, "Fire", KeySettingMode.KEYBOARD));
        keyboard.AddValueSetting("Melee", new KeySetting<GameKeyGroup>(Config.playerMelee, "Melee", KeySettingMode.KEYBOARD));
        keyboard.AddValueSetting("Interact", new KeySetting<GameKeyGroup>(Config.playerInteract, "Interact", KeySettingMode.KEYBOARD));
        keyboard.AddValueSetting("Self-destruction", new KeySetting<GameKeyGroup>(Config.playerSuicide, "Self-destruction", KeySettingMode.KEYBOARD));
        keyboard.AddSeparator();

        keyboard.AddValueSetting("Next Weapon", new KeySetting<GameKeyGroup>(Config.playerNextWeapon, "Next Weapon", KeySettingMode.KEYBOARD));
        keyboard.AddValueSetting("Prev Weapon", new KeySetting<GameKeyGroup>(Config.playerPrevWeapon, "Prev Weapon", KeySettingMode.KEYBOARD));
        keyboard.AddCheckbox("Use mouse wheel", new BoolSetting(Config.wheelForWeaponChange));
        keyboard.AddSeparator();
        keyboard.AddButton("Back", "back");
        return keyboard;
    }

    private static SubMenu GamepadControls(SubMenu menu)
    {
        // The two bindings submenus are children of this one, so their Back buttons return here.
        SubMenu gamepad = menu.AddSubMenu("gamepad");
        SubMenu gamepadMovement = GamepadBindingsMovement(gamepad);
        SubMenu gamepadActions = GamepadBindingsActions(gamepad);
        gamepad.AddLabel("Gamepad Settings:");
        gamepad.AddCheckbox("Use Gamepad In Menu", new BoolSetting(Config.menuNavigateWithGamepad));
        gamepad.AddSeparator();
        // Deadzone sliders for player 1's walking and jumping input.
        gamepad.AddValueSetting("Walking Deadzone", new NormalizedSetting(Config.player1WalkingDeadzone, 0.01f));
        gamepad.AddValueSetting("Jumping Deadzone", new NormalizedSetting(Config.player1JumpingDeadzone, 0.01f));
        gamepad.AddSeparator();
        gamepad.AddLabel("Configure buttons:");
        gamepad.AddButton("Movement", new MenuCallback(delegate
        {
            gamepadMovement.Activate();
        }));
        gamepad.AddButton("Interaction & Weapons", new MenuCallback(delegate
        {
            gamepadActions.Activate();
        }));
        gamepad.AddSeparator();
        gamepad.AddButton("Back", "back");
        return gamepad;
    }

    private static SubMenu GamepadBindingsActions(SubMenu menu)
    {
        // Binds the player1 action keys with the KeySetting constructor that takes no
        // KeySettingMode. ResetGame never writes any player1 binding.
        SubMenu gamepadActions = menu.AddSubMenu("gamepad-bindings-actions");
        gamepadActions.AddLabel("Interaction & Weapons:");

        gamepadActions.AddValueSetting("Fire", new KeySetting<GameKeyGroup>(Config.player1Fire, "Fire"));
        gamepadActions.AddValueSetting("Melee", new KeySetting<GameKeyGroup>(Config.player1Melee, "Melee"));

        gamepadActions.AddValueSetting("Next Weapon", new KeySetting<GameKeyGroup>(Config.player1NextWeapon, "Next Weapon"));
        gamepadActions.AddValueSetting("Prev Weapon", new KeySetting<GameKeyGroup>(Config.player1PrevWeapon, "Prev Weapon"));
        gamepadActions.AddSeparator();

        gamepadActions.AddValueSetting("Interact", new KeySetting<GameKeyGroup>(Config.player1Interact, "Interact"));
        gamepadActions.AddValueSetting("Self-destruction", new KeySetting<GameKeyGroup>(Config.player1Suicide, "Self-destruction"));

        gamepadActions.AddSeparator();

        gamepadActions.AddValueSetting("Aim Left", new KeySetting<GameKeyGroup>(Config.player1AimLeft, "Aim Left"));
        gamepadActions.AddValueSetting("Aim Right", new KeySetting<GameKeyGroup>(Config.player1AimRight, "Aim Right"));
        gamepadActions.AddValueSetting("Aim Up", new KeySetting<GameKeyGroup>(Config.player1AimUp, "Aim Up"));
        gamepadActions.AddValueSetting("Aim Down", new KeySetting<GameKeyGroup>(Config.player1AimDown, "Aim Down"));
        gamepadActions.AddSeparator();
        gamepadActions.AddButton("Back", "back");
        return gamepadActions;
    }

    private static SubMenu GamepadBindingsMovement(SubMenu menu)
    {
        // Player 1 movement bindings, including swim up and swim down, which have no keyboard
        // equivalent in this file.
        SubMenu gamepadMovement = menu.AddSubMenu("gamepad-bindings-movement");
        gamepadMovement.AddLabel("Movement:");
        gamepadMovement.AddValueSetting("Walk Left", new KeySetting<GameKeyGroup>(Config.player1WalkLeft, "Walk Left"));
        gamepadMovement.AddValueSetting("Walk Right", new KeySetting<GameKeyGroup>(Config.player1WalkRight, "Walk Right"));
        gamepadMovement.AddSeparator();

        gamepadMovement.AddValueSetting("Jump", new KeySetting<GameKeyGroup>(Config.player1Jump, "Jump"));
        gamepadMovement.AddValueSetting("Jump Off", new KeySetting<GameKeyGroup>(Config.player1JumpOff, "Jump Off"));

        gamepadMovement.AddSeparator();
        gamepadMovement.AddValueSetting("Swim Up", new KeySetting<GameKeyGroup>(Config.player1SwimUp, "Swim Up"));
        gamepadMovement.AddValueSetting("Swim Down", new KeySetting<GameKeyGroup>(Config.player1SwimDown, "Swim Down"));
        gamepadMovement.AddSeparator();
        gamepadMovement.AddButton("Back", "back");
        return gamepadMovement;
    }

    private static SubMenu KeyboardWeaponControls(SubMenu menu)
    {
        // Direct weapon-select keys, in keyboard mode. The scheme choice in ResetGame does not
        // change them.
        SubMenu keyboardWeapons = menu.AddSubMenu("keyboard-weapons");
        keyboardWeapons.AddLabel("Weapon Keys:");

        keyboardWeapons.AddValueSetting("Chainsaw", new KeySetting<GameKeyGroup>(Config.playerChainsaw, "Chainsaw", KeySettingMode.KEYBOARD));
        keyboardWeapons.AddValueSetting("Shotgun", new KeySetting<GameKeyGroup>(Config.playerShotgun, "Shotgun", KeySettingMode.KEYBOARD));
        keyboardWeapons.AddValueSetting("Assault Rifle", new KeySetting<GameKeyGroup>(Config.playerRifle, "Assault Rifle", KeySettingMode.KEYBOARD));
        keyboardWeapons.AddValueSetting("Flamethrower", new KeySetting<GameKeyGroup>(Config.playerFlamethrower, "Flamethrower", KeySettingMode.KEYBOARD));
        keyboardWeapons.AddValueSetting("Grenade Launcher", new KeySetting<GameKeyGroup>(Config.playerGrenadeLauncher, "Grenade Launcher", KeySettingMode.KEYBOARD));
        keyboardWeapons.AddValueSetting("Railgun", new KeySetting<GameKeyGroup>(Config.playerRailgun, "Railgun", KeySettingMode.KEYBOARD));
        keyboardWeapons.AddSeparator();
        keyboardWeapons.AddButton("Back", "back");
        return keyboardWeapons;
    }

    private static SubMenu InGameMenu(SubMenu menu)
    {
        SubMenu inGameMenu = menu.AddSubMenu("inGameMenu");
        // Auto-selecting a control lets the pause menu be driven straight away.
        inGameMenu.alwaysAutoSelectControl = true;
        inGameMenu.AddLabel("Real Men don't pause:");
        AddDifficultyLabel(inGameMenu);

        // Replaces the default "back" behaviour with unpausing, so the Resume button and the back
        // action both return to the game rather than to a parent menu.
        inGameMenu.SetAction("back", delegate
        {
            GameManager.Instance.SetPaused(false);
        });

        inGameMenu.AddButton("Resume", "back");

        inGameMenu.AddButton("Settings", new MenuCallback(delegate
        {
            // Makes back in settings return to the pause menu instead of the main menu.
            settings.SetParent(inGameMenu);
            settings.Activate();
        }));

        inGameMenu.AddButton("Quit to menu", new MenuCallback(delegate
        {
            // Setting the state to MENU is the only step here; this menu does not unpause before
            // switching.
            GameManager.Instance.State = GameState.MENU;
        }));

        return inGameMenu;
    }

    /// <summary>
    /// gamepad configuration + difficulty
    /// </summary>
    /// <param name="mainMenu"></param>
    static void StartGameWizard(SubMenu mainMenu)
    {
        // In gamepad mode the scheme step is skipped and CUSTOM is recorded, so ResetGame keeps
        // the current keyboard bindings. The difficulty menu is reparented to the main menu so
        // that back from it returns there.
        if(Config.gamepadMode.Value) /// automatically select gamepad configuration style
        {
            selectedControls = ControlScheme.CUSTOM;

            difficultySelect.SetParent(mainMenu);
            difficultySelect.Activate();
        }
        else
        {
            controlsSelect.SetParent(mainMenu);
            controlsSelect.Activate();
        }
    }

    private static SubMenu MainMenu(SubMenu menu)
    {
        // Items appear in the order they are added. The title and skull elements come before the
        // "Main Menu:" label.
        SubMenu mainMenu = menu.AddSubMenu("mainMenu");

        mainMenu.AddMenuItem(delegate(MenuItemInfo info)
        {
            info.element = SubMenu.LoadElement("Title");
            info.caption = "Title";
        });

        // The skull element is kept in a field so that onShowMenu can call UpdateSkulls on it
        // every time the menu appears.
        skullTrophies = mainMenu.AddMenuItem(new MenuItemInfo
        {
            element = SubMenu.LoadElement("SkullTrophies"),
            caption = "Skulls",
            autoChangeText = false,
            autoPosition = false
        }).GetComponent<SkullTrophies>();

        mainMenu.AddLabel("Main Menu:");
        AddDifficultyLabel(mainMenu);

        continueGame = mainMenu.AddButton("Continue Game", new MenuCallback(delegate
        {
            // Resumes from the saved package, level and accumulated gameTime. The button is
            // visible only when isContinued was true on the last show.
            GameManager.Instance.StartGame(
                GamePackageCategory.FindPackage(SaveGame.saveData.currentPackage), 
                SaveGame.saveData.currentLevel, 
                SaveGame.saveData.gameTime);
        }));

        mainMenu.AddButton("Start Game", new MenuCallback(delegate
        {
            // New games from the main menu always use the base game package.
            StartGameHandler(GamePackage.baseGame, mainMenu);
        }));

        string[] args = Environment.GetCommandLineArgs();

        // The first element of GetCommandLineArgs is the program itself, so args[1] is the first
        // real argument. Whether the stats reset button exists is decided once, when the menu is
        // generated.
        if (args.Length >= 2 && args[1] == "steamtest")
        {
            mainMenu.AddButton("Reset Stats & Achievements", new MenuCallback(delegate {
                Steam.UserStats.ResetAllStatsAndRemoveAchievements();
            }));
        }

        levelBrowserButton = mainMenu.AddButton("Browse levels", new MenuCallback(delegate
        {
            // Sets the parent so back returns to the main menu. BROWSE mode and PrepareSlide are
            // set before activation, so the browser opens in that mode.
            levelBrowser.SetParent(mainMenu);
            levelBrowserElement.SetMode(Butcher.Game.UI.Menu.LevelBrowser.Mode.BROWSE);
            levelBrowserElement.PrepareSlide();
            levelBrowser.Activate();
        }));

        creditsButton = mainMenu.AddButton("Credits", new MenuCallback(delegate
        {
            // onShowMenu shows this button only when the save marks the game as completed.
            GameManager.Instance.RunOutro();
        }));

        mainMenu.AddButton("Level editor", new MenuCallback(delegate
        {
            GameManager.Instance.EditEmptyLevel();
        }));

        mainMenu.AddButton("Settings", new MenuCallback(delegate
        {
            settings.SetParent(mainMenu);
            settings.Activate();
        }));

        // The save-slot submenu is a child of the main menu, so its Back button returns here.
        SubMenu saves = SaveSettings(mainMenu);

        mainMenu.AddButton("Save slots", new MenuCallback(delegate
            {
                saves.Activate();
            }));

        mainMenu.AddButton("Visit our homepage", new MenuCallback(delegate
        {
            // UseShellExecute is set so the address opens with the system's default handler
            // instead of being run as a program file.
            Process.Start(new ProcessStartInfo("https://studio.example") { UseShellExecute = true });
        }));

        mainMenu.AddButton("Exit", new MenuCallback(delegate
        {
            Application.Quit();
        }));

        // A free-positioned label placed at a fixed local offset. onShowMenu fills in its text.
        var gameTime = mainMenu.AddMenuItem(new MenuItemInfo
        {
            autoPosition = false,
            autoChangeText = false,
            caption = "Game Time",
            element = SubMenu.LoadElement("Label")
        });

        gameTime.transform.localPosition = new Vector3(0, -173.0f);
        gameTimeLabel = gameTime.GetComponentInChildren<Text>();

        return mainMenu;
    }

    private static void StartGameHandler(GamePackage package, SubMenu mainMenu)
    {
        /// pass package reference to wizards etc.
        selectedPackage = package;

        // With a save in progress, the confirmation comes first, and its YES button calls
        // StartGameWizard with the same mainMenu.
        if (isContinued)
        {
            startGameConfirm.SetParent(mainMenu);
            startGameConfirm.Activate();
        }
        else
        {
            StartGameWizard(mainMenu);
        }
    }    

    static void AddDifficultyLabel(SubMenu menu)
    {
        // The label is placed at a fixed local offset rather than auto-positioned. It is
        // registered so UpdateDifficulty can rewrite it.
        var diff = menu.AddMenuItem(new MenuItemInfo
        {
            autoPosition = false,
            autoChangeText = false,
            caption = "Difficulty",
            element = SubMenu.LoadElement("Label")
        });

        diff.transform.localPosition = new Vector3(0, -180.0f);

        Text diffLabel = diff.GetComponentInChildren<Text>();
        difficultyLabels.Add(diffLabel);
    }
    
    /// <summary>
    /// confirmation dialog for starting new game while old one is in place
    /// </summary>
    private static SubMenu StartGameConfirmMenu(SubMenu menu)
    {
        // NO uses "back" to return to the parent set by StartGameHandler. YES goes on into the
        // wizard without clearing anything here.
        SubMenu confirm = menu.AddSubMenu("startGame");
        confirm.alwaysAutoSelectControl = true;

        confirm.AddLabel("WARNING!");
        confirm.AddSeparator();
        confirm.AddLabel("Found game in progress!");
        confirm.AddLabel("Do you want to start over?");
        confirm.AddSeparator();
        confirm.AddLabel("Skulls and level browser unlocks");
        confirm.AddLabel("will remain unchanged.");
        confirm.AddSeparator();
        confirm.AddButton("NO, I want to continue.", "back");
        confirm.AddButton("YES, fuck this shit.", new MenuCallback(delegate
        {
            StartGameWizard(mainMenu);
        }));

        return confirm;
    }
    
    private static SubMenu ControlsSchemeSelect(SubMenu menu)
    {
        SubMenu cselect = menu.AddSubMenu("controls_scheme");
        cselect.alwaysAutoSelectControl = true;

        /// difficulty select must exist before control scheme select (used in callbacks)
        difficultySelect = DifficultySelect("difficulty", cselect, ResetGame);

        // The slider's pages follow selection: Style 1 shows page 0, Style 2 page 1, and both Skip
        // and Back page 2.
        ControlsSlider slider = cselect.AddMenuItem(new MenuItemInfo
        {
            element = SubMenu.LoadElement("ControlsSelection"),
            caption = "Controls Selection",
            autoPosition = false,
            autoChangeText = false
        }).GetComponent<ControlsSlider>();

        cselect.AddLabel("Choose your controls style:");
        cselect.AddLabel("(this will overwrite your config)");
        cselect.AddSeparator();

        // Each scheme button only records the choice and opens the difficulty menu. Bindings are
        // written later by ResetGame, so backing out changes no config.
        MenuEventTriggers a = cselect.AddButton("Style 1 (Butcher)", new MenuCallback(delegate
        {
            selectedControls = ControlScheme.BUTCHER;
            difficultySelect.Activate();
        })).GetComponent<MenuEventTriggers>();

        MenuEventTriggers b = cselect.AddButton("Style 2 (other games)", new MenuCallback(delegate
        {
            selectedControls = ControlScheme.OTHER_GAMES;
            difficultySelect.Activate();
        })).GetComponent<MenuEventTriggers>();

        MenuEventTriggers c = cselect.AddButton("Skip (use custom)", new MenuCallback(delegate
        {
            selectedControls = ControlScheme.CUSTOM;
            difficultySelect.Activate();
        })).GetComponent<MenuEventTriggers>();

        a.onSelect += delegate(BaseEventData data)
        {
            slider.ShowPage(0);
        };
        
        b.onSelect += delegate (BaseEventData data)
        {
            slider.ShowPage(1);
        };
        
        c.onSelect += delegate (BaseEventData data)
        {
            slider.ShowPage(2);
        };

        cselect.AddSeparator();

        MenuEventTriggers backMenuEvent = cselect.AddButton("Back", "back").GetComponent<MenuEventTriggers>();

        backMenuEvent.onSelect += delegate(BaseEventData data)
        {
            slider.ShowPage(2);
        };

        return cselect;
    }
    
    /// <summary>
    /// starts the game with selected difficulty
    /// </summary>
    private static SubMenu DifficultySelect(string name, SubMenu menu, Action<Difficulty> startGame, Action backAction = null)
    {
        // When backAction is given it replaces the default "back". Without it, back goes to the
        // menu's parent.
        SubMenu diff = menu.AddSubMenu(name);
        diff.alwaysAutoSelectControl = true;

        if (backAction != null)
            diff.SetAction("back", backAction);

        // The slider pages are: Hard 0, Harder 1, The Hardest 2, Impossible 3, Casual 4, Back 5.
        ControlsSlider slider = diff.AddMenuItem(new MenuItemInfo
        {
            element = SubMenu.LoadElement("DifficultySelection"),
            caption = "Difficulty Selection",
            autoPosition = false,
            autoChangeText = false
        }).GetComponent<ControlsSlider>();

        diff.AddLabel("Choose the difficulty:");
        diff.AddSeparator();

        MenuEventTriggers a = diff.AddButton("Casual", new MenuCallback(delegate
        {
            startGame(Difficulty.CASUAL);
        })).GetComponent<MenuEventTriggers>();

        MenuEventTriggers b = diff.AddButton("Hard", new MenuCallback(delegate
        {
            startGame(Difficulty.HARD);
        })).GetComponent<MenuEventTriggers>();

        MenuEventTriggers c = diff.AddButton("Harder", new MenuCallback(delegate
        {
            startGame(Difficulty.HARDER);
        })).GetComponent<MenuEventTriggers>();

        MenuEventTriggers d = diff.AddButton("The Hardest", new MenuCallback(delegate
        {
            startGame(Difficulty.THE_HARDEST);
        })).GetComponent<MenuEventTriggers>();

        ExposedButton impossibleButton = diff.AddButton("Impossible", new MenuCallback(delegate
        {
            startGame(Difficulty.IMPOSSIBLE);
        }));

        // Whether Casual is hidden is decided once, when the menu is built. RepositionAll then
        // closes the gap the hidden button leaves.
        if (GameManager.isWimpDLCDownloaded == false)
        {
            // hide the casual difficulty unless the wimp DLC is downloaded
            a.gameObject.SetActive(false);

            diff.RepositionAll();
        }

        // Registered so onShowMenu can lock or unlock this button along with the other Impossible
        // buttons.
        impossibleDifficultyButtons.Add(impossibleButton);

        // default slider page
        slider.ShowPage(2);

        b.onSelect += delegate (BaseEventData data)
        {
            slider.ShowPage(0);
        };

        c.onSelect += delegate (BaseEventData data)
        {
            slider.ShowPage(1);
        };

        d.onSelect += delegate (BaseEventData data)
        {
            slider.ShowPage(2);
        };

        a.onSelect += delegate (BaseEventData data)
        {
            slider.ShowPage(4);
        };

        impossibleButton.GetComponent<MenuEventTriggers>().onSelect += delegate (BaseEventData data)
        {
            slider.ShowPage(3);
        };

        diff.AddSeparator();

        diff.AddButton("Back", "back").GetComponent<MenuEventTriggers>().onSelect += delegate (BaseEventData data)
        {
            slider.ShowPage(5);
        };

        return diff;
    }

    private static void ResetGame(Difficulty difficulty)
    {
        // BUTCHER and OTHER_GAMES both set A/D to walk, S to jump off, E/Q to change weapon, and
        // the left/right mouse buttons to fire/melee. BUTCHER puts jump on W and interact on
        // Space. OTHER_GAMES puts jump on Space and interact on F. CUSTOM changes nothing.
        switch (selectedControls)
        {
            case ControlScheme.BUTCHER:
                Config.playerWalkLeft.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.A });
                Config.playerWalkRight.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.D });
                Config.playerJump.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.W });
                Config.playerJumpOff.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.S });
                Config.playerNextWeapon.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.E });
                Config.playerPrevWeapon.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.Q });
                Config.playerFire.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.Mouse0 });
                Config.playerMelee.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.Mouse1 });
                Config.playerInteract.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.Space });
                break;
            case ControlScheme.OTHER_GAMES:
                Config.playerWalkLeft.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.A });
                Config.playerWalkRight.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.D });
                Config.playerJump.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.Space });
                Config.playerJumpOff.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.S });
                Config.playerNextWeapon.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.E });
                Config.playerPrevWeapon.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.Q });
                Config.playerFire.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.Mouse0 });
                Config.playerMelee.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.Mouse1 });
                Config.playerInteract.Value = new GameKeyGroup(new GameKeyCode[] { GameKeyCode.F });
                break;
        }

        // The chosen difficulty is written to the current save data before GameManager resets the
        // game.
        SaveGame.saveData.storyDifficulty = difficulty;
        GameManager.Instance.ResetGame();

        // The base game always starts from its first level with a game time of 0. selectedLevel is
        // used only for other packages.
        if (selectedPackage == GamePackage.baseGame)
        {
            // story mode
            GameManager.Instance.StartGame(GamePackage.baseGame, "demo1", 0);
        }
        else
        {
            // dlc
            GameManager.Instance.StartGame(selectedPackage, selectedLevel, 0);
        }
    }
    
    private static SubMenu LevelBrowser(SubMenu menu)
    {
        SubMenu levelBrowserMenu = menu.AddSubMenu("levelBrowser");

        // The browser element has to exist before DifficultySelect and Leaderboard are built,
        // because their callbacks use levelBrowserElement.
        levelBrowserElement = levelBrowserMenu.AddMenuItem(new MenuItemInfo
        {
            element = SubMenu.LoadElement("LevelBrowser"),
            caption = "Level Browser",
            autoChangeText = false,
            autoPosition = false
        }).GetComponent<LevelBrowser>();

        // This second difficulty menu starts the chosen browser level through StartLevel with the
        // stored selections, not through ResetGame. Its back action returns to the leaderboard
        // when Steam is initialised and the level allows speedruns, and to the browser otherwise.
        SubMenu diffSelect = DifficultySelect("difficulty_browser", levelBrowserMenu, delegate(Difficulty difficulty)
        {
            levelBrowserElement.StartLevel(difficulty, selectedPackage, selectedHideout, selectedLevel);
        }, delegate
        {
            var params_ = levelBrowserElement.GetLevelDisplayParameters(selectedPackage, selectedLevel);

            if (Steam.IsInitialized && params_.canSpeedrun)
            {
                leaderboardElement.ShowForLevel(levelBrowserElement, selectedPackage, selectedLevel);
                leaderboard.Activate();
            }
            else
                levelBrowserMenu.Activate();
        });

        // Receives this browser's difficulty menu, so that Practice on the leaderboard opens it.
        leaderboard = Leaderboard(levelBrowserMenu, diffSelect);

        // The selections are stored before anything is activated, because the leaderboard and
        // difficulty callbacks read them. The difficulty menu is reparented to whichever screen
        // leads to it.
        levelBrowserElement.onLevelChoose += delegate (IGamePackage package, string hideout, string level, bool canSpeedrun)
        {
            selectedHideout = hideout;
            selectedLevel = level;
            selectedPackage = package;

            if (canSpeedrun && Steam.IsInitialized)
            {
                leaderboardElement.ShowForLevel(levelBrowserElement, package, level);
                diffSelect.SetParent(leaderboard);
                leaderboard.Activate();
            }
            else
            {
                diffSelect.SetParent(levelBrowserMenu);
                diffSelect.Activate();
            }
        };

        //
        // regular hideouts
        //

        levelBrowserElement.AddHideout(new LevelBrowser.HideoutConfig
        {
            levels = new LevelBrowser.LevelDisplayParameters[]
            {
                new LevelBrowser.LevelDisplayParameters{  levelName = "demo1",    levelCaption = "DRONE CREATION", canSpeedrun = true  },
                new LevelBrowser.LevelDisplayParameters{  levelName = "demo2",    levelCaption = "BASIC TESTING", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "demo3",    levelCaption = "ARENA TESTING", canSpeedrun = true }
            },

            completedColor      = new Color32(40, 10, 0, 255),
            hideoutDisplayName  = "MOTHERSHIP (DEMO)",
            hideoutName         = "mother"
        });

        // A hideout with one level, added after the first group.
        levelBrowserElement.AddHideout(new LevelBrowser.HideoutConfig
        {
            levels              = new LevelBrowser.LevelDisplayParameters[]
            {
                new LevelBrowser.LevelDisplayParameters{  levelName = "gate1",  levelCaption = "GATE", canSpeedrun = true }
            },

            completedColor      = new Color32(40, 10, 0, 255),
            hideoutDisplayName  = "SPACE STATION",
            hideoutName         = "space"
        });

        // The numbered hideouts each list four levels, named hNm1 to hNm4 under hideout number N.
        levelBrowserElement.AddHideout(new LevelBrowser.HideoutConfig
        {
            levels = new LevelBrowser.LevelDisplayParameters[]
            {
                new LevelBrowser.LevelDisplayParameters{  levelName = "h1m1",   levelCaption = "LEVEL 1", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h1m2",   levelCaption = "LEVEL 2", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h1m3",   levelCaption = "LEVEL 3", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h1m4",   levelCaption = "LEVEL 4", canSpeedrun = true }
            },

            completedColor      = new Color32(41, 30, 19, 255),
            hideoutDisplayName  = "IRONWORKS FACILITY",
            hideoutName         = "ironworks"
        });

        levelBrowserElement.AddHideout(new LevelBrowser.HideoutConfig
        {
            levels              = new LevelBrowser.LevelDisplayParameters[]
            {
                new LevelBrowser.LevelDisplayParameters{  levelName = "h2m1",   levelCaption = "LEVEL 1", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h2m2",   levelCaption = "LEVEL 2", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h2m3",   levelCaption = "LEVEL 3", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h2m4",   levelCaption = "LEVEL 4", canSpeedrun = true }
            },

            completedColor      = new Color32(10, 51, 38, 255),
            hideoutDisplayName  = "OLD MILITARY BASE",
            hideoutName         = "military"
        });

        levelBrowserElement.AddHideout(new LevelBrowser.HideoutConfig
        {
            levels              = new LevelBrowser.LevelDisplayParameters[]
            {
                new LevelBrowser.LevelDisplayParameters{  levelName = "h3m1",   levelCaption = "LEVEL 1", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h3m2",   levelCaption = "LEVEL 2", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h3m3",   levelCaption = "LEVEL 3", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h3m4",   levelCaption = "LEVEL 4", canSpeedrun = true }
            },

            completedColor      = new Color32(41, 47, 22, 255),
            hideoutDisplayName  = "JUNGLE OUTPOST",
            hideoutName         = "jungle"
        });

        levelBrowserElement.AddHideout(new LevelBrowser.HideoutConfig
        {
            levels              = new LevelBrowser.LevelDisplayParameters[]
            {
                new LevelBrowser.LevelDisplayParameters{  levelName = "h4m1",   levelCaption = "LEVEL 1", canSpeedrun = true } ,
                new LevelBrowser.LevelDisplayParameters{  levelName = "h4m2",   levelCaption = "LEVEL 2", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h4m3",   levelCaption = "LEVEL 3", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h4m4",   levelCaption = "LEVEL 4", canSpeedrun = true }
            },

            completedColor      = new Color32(62, 29, 0, 255),
            hideoutDisplayName  = "VOLCANO RESEARCH STATION",
            hideoutName         = "volcano"
        });

        levelBrowserElement.AddHideout(new LevelBrowser.HideoutConfig
        {
            levels              = new LevelBrowser.LevelDisplayParameters[]
            {
                new LevelBrowser.LevelDisplayParameters{  levelName = "h5m1",   levelCaption = "LEVEL 1", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h5m2",   levelCaption = "LEVEL 2", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h5m3",   levelCaption = "LEVEL 3", canSpeedrun = true },
                new LevelBrowser.LevelDisplayParameters{  levelName = "h5m4",   levelCaption = "LEVEL 4", canSpeedrun = true }
            },
            
            completedColor      = new Color32(32, 31, 26, 255),
            hideoutDisplayName  = "THE LAST CITY",
            hideoutName         = "city"
        });

        //
        // BOSS HIDEOUT
        //

        levelBrowserElement.AddHideout(new LevelBrowser.HideoutConfig
        {
            levels = new LevelBrowser.LevelDisplayParameters[]
            {
                new LevelBrowser.LevelDisplayParameters{  levelName = "boss1",  levelCaption = "GUARDIAN - BOSS", canSpeedrun = true }
            },

            completedColor      = new Color32(30, 00, 00, 255),
            hideoutDisplayName  = "FINALE",
            hideoutName         = "final"
        });

        // Called after every built-in hideout has been added.
        levelBrowserElement.Initialize();
        return levelBrowserMenu;
    }
    
    private static SubMenu Leaderboard(SubMenu menu, SubMenu difficultySelect)
    {
        // The BlackBg element is added before the leaderboard element and is not auto-positioned.
        SubMenu leaderboard = menu.AddSubMenu("leaderboard");

        leaderboard.AddMenuItem(new MenuItemInfo
        {
            element = SubMenu.LoadElement("BlackBg"),
            caption = "Leaderboard",
            autoChangeText = false,
            autoPosition = false
        });

        leaderboardElement = leaderboard.AddMenuItem(new MenuItemInfo
        {
            element = SubMenu.LoadElement("Leaderboard"),
            caption = "Leaderboard",
            autoChangeText = false
        }).GetComponent<Butcher.Game.UI.Menu.Leaderboard>();

        leaderboard.AddButton("Speedrun this level", new MenuCallback(delegate 
        {
            // Starts a speedrun of the stored hideout and level, with no difficulty step.
            levelBrowserElement.StartSpeedrun(selectedHideout, selectedLevel);
        }));

        leaderboard.AddButton("Practice", new MenuCallback(delegate {
            // This difficultySelect is the parameter, which hides the static field of the same
            // name. It opens the level browser's difficulty menu, not the story one.
            difficultySelect.Activate();
        }));

        leaderboard.AddButton("Back", "back");

        return leaderboard;
    }
}
