// Stand-in for the engine's input layer (UnityShared.Input): key codes, key groups, key presses
// (the host's Press) and the gamepads the game detected, with their mappings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityShared.IO.ConfigIO;

namespace UnityShared.Input
{
	public enum GameKeyCode
	{
		None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Space, Return, Escape, Tab, LeftShift, LeftControl, UpArrow, DownArrow, LeftArrow, RightArrow,
		Mouse0, Mouse1, Mouse2,
		// Gamepad inputs from here on.
		JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
		JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
		DPadLeft, DPadRight, DPadUp, DPadDown, LeftTrigger, RightTrigger,
		LeftStickXNegative, LeftStickXPositive, LeftStickYNegative, LeftStickYPositive,
		RightStickXNegative, RightStickXPositive, RightStickYNegative, RightStickYPositive,
	}

	/// <summary>Alternative keys for one action.</summary>
	public class GameKeyGroup
	{
		public GameKeyCode[] keyCodes;

		public GameKeyGroup(GameKeyCode[] keys) { keyCodes = keys; }

		public string ToFriendlyString() => string.Join(" / ", keyCodes.Select(Friendly));

		static string Friendly(GameKeyCode key)
		{
			switch (key) {
				case GameKeyCode.Mouse0: return "Left Mouse";
				case GameKeyCode.Mouse1: return "Right Mouse";
				case GameKeyCode.Mouse2: return "Middle Mouse";
			}
			string name = key.ToString();
			if (name.StartsWith("Alpha")) return name.Substring(5);
			return Regex.Replace(name, "(?<=[a-z])(?=[A-Z0-9])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
		}

		public override string ToString() => ToFriendlyString();
		public override bool Equals(object other) => other is GameKeyGroup g && keyCodes.SequenceEqual(g.keyCodes);
		public override int GetHashCode() => keyCodes.Length == 0 ? 0 : (int)keyCodes[0];
	}

	// Something that waits for the next key pressed; true once it took the key.
	internal interface IKeyWaiter { bool Offer(GameKeyCode key); }

	public static class GameInput
	{
		// The frame in which each key was last down.
		static readonly Dictionary<GameKeyCode, int> downAt = new Dictionary<GameKeyCode, int>();
		internal static IKeyWaiter waiting;

		public static JoystickConfig MenuPad { get; private set; }

		public static bool IsDown(GameKeyCode key) => downAt.TryGetValue(key, out int frame) && frame == Host.Game.Frame;

		public static void SetupMenuNavigation(JoystickConfig pad)
		{
			MenuPad = pad;
			UnityEngine.Debug.Log("menu navigation: " + (pad == null ? "default" : pad.name));
		}

		internal static bool IsPad(GameKeyCode key) => key >= GameKeyCode.JoystickButton0;

		// A key pressed now is down in the next frame the host runs; a key setting waiting for
		// a key takes it at once.
		internal static void Press(GameKeyCode key)
		{
			downAt[key] = Host.Game.Frame + 1;
			UnityEngine.Debug.Log("key pressed: " + key);
			if (waiting != null && waiting.Offer(key)) waiting = null;
		}

		// Keys pressed since the last frame ran.
		internal static GameKeyCode[] Pending() => downAt.Where(p => p.Value > Host.Game.Frame).Select(p => p.Key).ToArray();

		internal static void Reset()
		{
			downAt.Clear();
			waiting = null;
			MenuPad = null;
		}
	}

	/// <summary>A detected gamepad and the game input each of its controls gives.</summary>
	public class JoystickConfig
	{
		public class JoyMapping : ISetting<GameKeyCode>
		{
			readonly JoystickConfig pad;
			GameKeyCode value;

			public string Name { get; }

			internal JoyMapping(JoystickConfig pad, string name, GameKeyCode value)
			{
				this.pad = pad;
				Name = name;
				this.value = value;
			}

			public GameKeyCode Value
			{
				get => value;
				set {
					if (this.value == value) return;
					this.value = value;
					UnityEngine.Debug.Log("pad " + pad.name + ": " + Name + " = " + value);
				}
			}

			internal bool Ignores(GameKeyCode key) => pad.ignored.Contains(key);
		}

		public string name;
		public readonly JoyMapping dPadLeft, dPadRight, dPadUp, dPadDown, leftStick, leftStickLeft, leftStickRight, leftStickUp,
			leftStickDown, rightStick, rightStickLeft, rightStickRight, rightStickUp, rightStickDown, leftTrigger, rightTrigger,
			leftBumper, rightBumper, a, b, x, y, start, back;
		readonly List<JoyMapping> mappings = new List<JoyMapping>();
		internal readonly HashSet<GameKeyCode> ignored = new HashSet<GameKeyCode>();

		/// <summary>The mappings as last saved, by name.</summary>
		public IReadOnlyDictionary<string, GameKeyCode> Saved { get; private set; }

		public JoystickConfig(string name)
		{
			this.name = name;
			dPadLeft = Map("DPad Left", GameKeyCode.DPadLeft);
			dPadRight = Map("DPad Right", GameKeyCode.DPadRight);
			dPadUp = Map("DPad Up", GameKeyCode.DPadUp);
			dPadDown = Map("DPad Down", GameKeyCode.DPadDown);
			leftStick = Map("Left Stick Press", GameKeyCode.JoystickButton8);
			leftStickLeft = Map("Left Stick Left", GameKeyCode.LeftStickXNegative);
			leftStickRight = Map("Left Stick Right", GameKeyCode.LeftStickXPositive);
			leftStickUp = Map("Left Stick Up", GameKeyCode.LeftStickYNegative);
			leftStickDown = Map("Left Stick Down", GameKeyCode.LeftStickYPositive);
			rightStick = Map("Right Stick Press", GameKeyCode.JoystickButton9);
			rightStickLeft = Map("Right Stick Left", GameKeyCode.RightStickXNegative);
			rightStickRight = Map("Right Stick Right", GameKeyCode.RightStickXPositive);
			rightStickUp = Map("Right Stick Up", GameKeyCode.RightStickYNegative);
			rightStickDown = Map("Right Stick Down", GameKeyCode.RightStickYPositive);
			leftTrigger = Map("Left Trigger", GameKeyCode.LeftTrigger);
			rightTrigger = Map("Right Trigger", GameKeyCode.RightTrigger);
			leftBumper = Map("Left Bumper", GameKeyCode.JoystickButton4);
			rightBumper = Map("Right Bumper", GameKeyCode.JoystickButton5);
			a = Map("Button A", GameKeyCode.JoystickButton0);
			b = Map("Button B", GameKeyCode.JoystickButton1);
			x = Map("Button X", GameKeyCode.JoystickButton2);
			y = Map("Button Y", GameKeyCode.JoystickButton3);
			back = Map("Button Back", GameKeyCode.JoystickButton6);
			start = Map("Button Start", GameKeyCode.JoystickButton7);
		}

		JoyMapping Map(string mappingName, GameKeyCode code)
		{
			var m = new JoyMapping(this, mappingName, code);
			mappings.Add(m);
			return m;
		}

		public void Save()
		{
			Saved = mappings.ToDictionary(m => m.Name, m => m.Value);
			UnityEngine.Debug.Log("pad " + name + " saved");
		}
	}
}
