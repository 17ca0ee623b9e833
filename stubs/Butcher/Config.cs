// Stand-in for the game program's settings (Butcher.Game.Config): every setting the scripts
// read or the menu changes, kept in memory with plain defaults. A change is logged.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityShared.Input;
using UnityShared.IO.ConfigIO;
using K = UnityShared.Input.GameKeyCode;

namespace Butcher.Game
{
	public static class Config
	{
		// What Config does with every setting alike.
		internal interface IEach { string Name { set; } void Reset(); }

		public class Setting<T> : ISetting<T>, IEach
		{
			string name;
			readonly T initial;
			T value;

			public Setting(T value) { initial = this.value = value; }

			public T Value
			{
				get => value;
				set {
					if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
					this.value = value;
					UnityEngine.Debug.Log(FormattableString.Invariant($"setting {name} = {value}"));
				}
			}

			string IEach.Name { set => name = value; }
			void IEach.Reset() => value = initial;
		}

		static Setting<bool> B(bool v) => new Setting<bool>(v);
		static Setting<float> F(float v) => new Setting<float>(v);
		static Setting<GameKeyGroup> Keys(params K[] keys) => new Setting<GameKeyGroup>(new GameKeyGroup(keys));

		public static readonly Setting<bool> debugInfo = B(false), switchToNewWeapon = B(true), autoSwitchWeaponsOnNoAmmo = B(true),
			hurtFlash = B(true), lowHealthOverlay = B(true), crtEffect = B(true), windowed = B(false), visualDecals = B(true),
			clearBloodAfterRespawn = B(false), wheelForWeaponChange = B(true), menuNavigateWithGamepad = B(true), gamepadMode = B(false);
		public static readonly Setting<int> screenShrink = new Setting<int>(0);
		public static readonly Setting<float> contrast = F(0.5f), audioVolume = F(1), musicVolume = F(1),
			player1WalkingDeadzone = F(0.2f), player1JumpingDeadzone = F(0.2f);
		public static readonly Setting<string> favoriteGamepad = new Setting<string>("");

		// Keyboard and mouse.
		public static readonly Setting<GameKeyGroup> playerWalkLeft = Keys(K.A), playerWalkRight = Keys(K.D), playerJump = Keys(K.W),
			playerJumpOff = Keys(K.S), playerFire = Keys(K.Mouse0), playerMelee = Keys(K.Mouse1), playerInteract = Keys(K.Space),
			playerNextWeapon = Keys(K.E), playerPrevWeapon = Keys(K.Q), playerSuicide = Keys(K.K), playerChainsaw = Keys(K.Alpha1),
			playerShotgun = Keys(K.Alpha2), playerRifle = Keys(K.Alpha3), playerFlamethrower = Keys(K.Alpha4),
			playerGrenadeLauncher = Keys(K.Alpha5), playerRailgun = Keys(K.Alpha6);

		// Gamepad of player 1.
		public static readonly Setting<GameKeyGroup> player1Fire = Keys(K.RightTrigger), player1Melee = Keys(K.JoystickButton2),
			player1NextWeapon = Keys(K.JoystickButton5), player1PrevWeapon = Keys(K.JoystickButton4), player1Interact = Keys(K.JoystickButton1),
			player1Suicide = Keys(K.JoystickButton6), player1AimLeft = Keys(K.RightStickXNegative), player1AimRight = Keys(K.RightStickXPositive),
			player1AimUp = Keys(K.RightStickYNegative), player1AimDown = Keys(K.RightStickYPositive), player1WalkLeft = Keys(K.LeftStickXNegative),
			player1WalkRight = Keys(K.LeftStickXPositive), player1Jump = Keys(K.JoystickButton0), player1JumpOff = Keys(K.LeftStickYPositive),
			player1SwimUp = Keys(K.LeftStickYNegative), player1SwimDown = Keys(K.LeftStickYPositive);

		/// <summary>The video settings last applied, with the resolution.</summary>
		public static string AppliedVideo { get; private set; }

		static Config()
		{
			foreach (var f in Fields()) ((IEach)f.GetValue(null)).Name = f.Name;
		}

		static IEnumerable<FieldInfo> Fields()
		{
			foreach (var f in typeof(Config).GetFields(BindingFlags.Public | BindingFlags.Static))
				if (typeof(IEach).IsAssignableFrom(f.FieldType)) yield return f;
		}

		public static void ApplyVideoSettings(Resolution resolution)
		{
			Screen.currentResolution = resolution;
			AppliedVideo = FormattableString.Invariant($"{resolution}, windowed {windowed.Value}, shrink {screenShrink.Value}, crt {crtEffect.Value}, contrast {contrast.Value}");
			UnityEngine.Debug.Log("video applied: " + AppliedVideo);
		}

		// Every setting back to its default, for a new session.
		internal static void Reset()
		{
			foreach (var f in Fields()) ((IEach)f.GetValue(null)).Reset();
			AppliedVideo = null;
		}
	}
}
