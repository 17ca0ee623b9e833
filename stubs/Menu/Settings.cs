// Stand-in for the engine's menu library (UnityShared.Menu): the value rows of a submenu,
// each over a setting (UnityShared.IO.ConfigIO) that it changes on click or left/right and shows.
using System;
using System.Globalization;
using UnityEngine;
using UnityShared.Input;
using UnityShared.IO.ConfigIO;
using Butcher.Game;

namespace UnityShared.IO.ConfigIO
{
	/// <summary>A stored value: a Config setting or a pad mapping.</summary>
	public interface ISetting<T> { T Value { get; set; } }
}

namespace UnityShared.UGUI { internal static class NamespaceMarker { } }
namespace UnityShared.PostFlex { internal static class NamespaceMarker { } }

namespace UnityShared.Menu
{
	/// <summary>What a value row changes and shows.</summary>
	public abstract class ValueSetting
	{
		internal ValueElement element;

		internal virtual void Attach(ValueElement row) => element = row;

		// A click steps forward; left and right step by -1 and +1.
		internal abstract void Change(int step);

		internal abstract string Shown { get; }

		internal virtual void Refresh() => element.SetValue(Shown);
	}

	public class BoolSetting : ValueSetting
	{
		readonly Config.Setting<bool> setting;
		internal string on = "YES", off = "NO";

		public BoolSetting(Config.Setting<bool> setting) { this.setting = setting; }

		internal override void Change(int step) => setting.Value = !setting.Value;
		internal override string Shown => setting.Value ? on : off;
	}

	public class NormalizedSetting : ValueSetting
	{
		readonly Config.Setting<float> setting;
		readonly float step;

		public NormalizedSetting(Config.Setting<float> setting, float step)
		{
			this.setting = setting;
			this.step = step;
		}

		internal override void Change(int steps) => setting.Value = Math.Clamp(MathF.Round((setting.Value + steps * step) * 10000) / 10000, 0f, 1f);
		internal override string Shown => setting.Value.ToString("0.00", CultureInfo.InvariantCulture);
	}

	public class IntRangeSetting : ValueSetting
	{
		readonly Config.Setting<int> setting;
		readonly int min, max;

		public IntRangeSetting(Config.Setting<int> setting, int min, int max)
		{
			this.setting = setting;
			this.min = min;
			this.max = max;
		}

		internal override void Change(int step) => setting.Value = Math.Clamp(setting.Value + step, min, max);
		internal override string Shown => setting.Value.ToString();
	}

	/// <summary>Steps through the screen's resolutions and reports the one chosen.</summary>
	public class ResolutionSetting : ValueSetting
	{
		readonly Action<Resolution> onChange;
		int index;

		public ResolutionSetting(Action<Resolution> onChange)
		{
			this.onChange = onChange;
			index = Math.Max(0, Array.IndexOf(Screen.resolutions, Screen.currentResolution));
		}

		internal override void Change(int step)
		{
			int next = Math.Clamp(index + step, 0, Screen.resolutions.Length - 1);
			if (next == index) return;
			index = next;
			onChange(Screen.resolutions[index]);
		}

		internal override string Shown => Screen.resolutions[index].ToString();
	}

	public enum KeySettingMode { GAMEPAD, KEYBOARD, FantasyGlyphs }

	/// <summary>Shows a key binding; a click waits for the next key pressed and binds it.</summary>
	public class KeySetting<T> : ValueSetting, IKeyWaiter
	{
		readonly ISetting<T> setting;
		readonly string name;
		readonly KeySettingMode mode;

		public KeySetting(ISetting<T> setting, string name, KeySettingMode mode = KeySettingMode.GAMEPAD)
		{
			this.setting = setting;
			this.name = name;
			this.mode = mode;
		}

		internal override void Change(int step)
		{
			GameInput.waiting = this;
			UnityEngine.Debug.Log("press a key for " + name);
		}

		// Keyboard rows take keyboard and mouse keys, the others gamepad inputs; a pad's
		// calibration-ignored inputs are skipped.
		bool IKeyWaiter.Offer(GameKeyCode key)
		{
			if (GameInput.IsPad(key) == (mode == KeySettingMode.KEYBOARD)) return false;
			if (setting is JoystickConfig.JoyMapping m && m.Ignores(key)) return false;
			setting.Value = (T)(typeof(T) == typeof(GameKeyGroup) ? new GameKeyGroup(new[] { key }) : (object)key);
			element?.SetValue(Shown);
			return true;
		}

		internal override string Shown => GameInput.waiting == this ? "..." : setting.Value?.ToString();
	}

	/// <summary>A value row whose script says what it shows and what a click does.</summary>
	public class CustomCallback<T> : ValueSetting where T : ValueElement
	{
		readonly Config.Setting<string> setting;

		public event Action<T> attach, settingChange, userChange;

		public CustomCallback(Config.Setting<string> setting) { this.setting = setting; }

		internal override void Attach(ValueElement row)
		{
			base.Attach(row);
			attach?.Invoke((T)row);
		}

		internal override void Change(int step) => userChange?.Invoke((T)element);
		internal override void Refresh() => settingChange?.Invoke((T)element);
		internal override string Shown => setting.Value;
	}
}
