// Stand-in for the engine's menu library (UnityShared.Menu): a tree of submenus, one shown at a
// time, each a list of rows (labels, buttons, value rows, elements, separators) in order.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityShared.Input;
using Butcher.Game.UI.Menu;

namespace UnityShared.Menu
{
	public interface IMenuActionHandler { void OnMenuAction(); }

	public class MenuCallback : IMenuActionHandler
	{
		readonly Action callback;

		public MenuCallback(Action callback) { this.callback = callback; }

		public void OnMenuAction() => callback();
	}

	public class MenuItemInfo
	{
		public GameObject element;
		public string caption;
		public bool autoChangeText = true;
		public bool autoPosition = true;
	}

	public class MenuStyle
	{
		public string StylizeText(string text) => text.ToUpperInvariant();
	}

	public class ExposedButton : MonoBehaviour { }

	public class MenuEventTriggers : MonoBehaviour
	{
		public Action<BaseEventData> onSelect;

		internal void Select() => onSelect?.Invoke(new BaseEventData());
	}

	/// <summary>The value shown on a value row.</summary>
	public class ValueElement : MonoBehaviour
	{
		internal string value;

		public void SetValue(string text) => value = text;
	}

	// A menu element (LoadElement) that has its own caption, value or click.
	internal interface IMenuElement
	{
		string Caption { get; }
		string Shown { get; }
		Action Click { get; }
	}

	// One row of a submenu; shown and clickable while its GameObject is active.
	internal sealed class MenuRow : MonoBehaviour
	{
		internal string kind, caption;
		internal bool autoPosition = true;
		internal Action click;
		internal ValueSetting setting;

		internal bool Visible => gameObject.activeSelf;

		internal string Name => kind == "label" ? GetComponent<Text>().text : caption ?? GetComponent<IMenuElement>()?.Caption ?? gameObject.name;

		internal string Line
		{
			get {
				switch (kind) {
					case "separator": return "--";
					case "label": return Name;
					case "button": return Name + (GetComponent<LockableButton>().Locked ? " (locked)" : "");
					case "value": return Name + ": " + GetComponent<ValueElement>().value;
				}
				string shown = GetComponent<IMenuElement>()?.Shown ?? GetComponent<Text>()?.text;
				return "[" + Name + "]" + (string.IsNullOrEmpty(shown) || shown == Name ? "" : " " + shown);
			}
		}

		internal void Click()
		{
			if (GetComponent<LockableButton>() is LockableButton l && l.Locked) {
				UnityEngine.Debug.Log(Name + " is locked");
				return;
			}
			GetComponent<MenuEventTriggers>()?.Select();
			// As in the game, a handler that fails is logged and the menu goes on.
			try {
				click();
			} catch (Exception e) {
				UnityEngine.Debug.Log("error in " + Name + ": " + e.GetType().Name + ": " + e.Message);
			}
		}
	}

	public class SubMenu : MonoBehaviour
	{
		const float RowHeight = 20;
		internal static SubMenu shown;
		static bool inBack;
		static readonly MenuStyle style = new MenuStyle();

		readonly List<MenuRow> rows = new List<MenuRow>();
		readonly Dictionary<string, Action> actions = new Dictionary<string, Action>();
		SubMenu parent;

		public bool alwaysAutoSelectControl { get; set; }
		public MenuStyle CurrentStyle => style;

		public SubMenu() { actions["back"] = () => parent?.Activate(); }

		public SubMenu AddSubMenu(string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(transform);
			var sub = go.AddComponent<SubMenu>();
			sub.parent = this;
			go.SetActive(false);
			return sub;
		}

		public static GameObject LoadElement(string name)
		{
			var go = new GameObject(name);
			switch (name) {
				case "Label": go.AddComponent<Text>(); break;
				case "LevelBrowser": go.AddComponent<LevelBrowser>(); break;
				case "Leaderboard": go.AddComponent<Leaderboard>(); break;
				case "SkullTrophies": go.AddComponent<SkullTrophies>(); break;
				case "SaveButton": go.AddComponent<SaveButton>(); break;
				case "ControlsSelection": case "DifficultySelection": go.AddComponent<ControlsSlider>(); break;
			}
			return go;
		}

		MenuRow Row(string kind, string caption, GameObject go = null)
		{
			go ??= new GameObject(caption ?? kind);
			go.transform.SetParent(transform);
			var row = go.AddComponent<MenuRow>();
			row.kind = kind;
			row.caption = caption;
			rows.Add(row);
			RepositionAll();
			return row;
		}

		public Text AddLabel(string text)
		{
			var label = Row("label", null).gameObject.AddComponent<Text>();
			label.text = text;
			return label;
		}

		public void AddSeparator() => Row("separator", null);

		public ExposedButton AddButton(string caption, IMenuActionHandler handler) => Button(caption, handler.OnMenuAction);

		public ExposedButton AddButton(string caption, string actionName) => Button(caption, () => Run(actionName));

		ExposedButton Button(string caption, Action click)
		{
			var row = Row("button", caption);
			row.click = click;
			row.gameObject.AddComponent<Text>().text = caption;
			row.gameObject.AddComponent<LockableButton>();
			row.gameObject.AddComponent<MenuEventTriggers>();
			return row.gameObject.AddComponent<ExposedButton>();
		}

		public ValueElement AddCheckbox(string caption, BoolSetting setting) => AddValueSetting(caption, setting);

		// The keyboard / gamepad switch.
		public ValueElement AddGamepadSetting(string caption, BoolSetting setting)
		{
			setting.on = "GAMEPAD";
			setting.off = "KEYBOARD & MOUSE";
			return AddValueSetting(caption, setting);
		}

		public ValueElement AddValueSetting(string caption, ValueSetting setting)
		{
			var row = Row("value", caption);
			var element = row.gameObject.AddComponent<ValueElement>();
			row.setting = setting;
			row.click = () => Change(row, 1);
			setting.Attach(element);
			setting.Refresh();
			return element;
		}

		internal static void Change(MenuRow row, int step)
		{
			row.setting.Change(step);
			row.setting.Refresh();
		}

		public Component AddMenuItem(MenuItemInfo info)
		{
			var go = info.element ?? new GameObject(info.caption);
			var row = Row("item", info.caption, go);
			row.autoPosition = info.autoPosition;
			row.click = go.GetComponent<IMenuElement>()?.Click;
			if (info.autoChangeText && info.caption != null && go.GetComponent<Text>() is Text text) text.text = info.caption;
			return row;
		}

		public Component AddMenuItem(Action<MenuItemInfo> configure)
		{
			var info = new MenuItemInfo();
			configure(info);
			return AddMenuItem(info);
		}

		public void Activate()
		{
			if (shown != null && shown != this) shown.gameObject.SetActive(false);
			gameObject.SetActive(true);
			shown = this;
			GameInput.waiting = null;
			UnityEngine.Debug.Log("submenu " + name + " shown");
			if (alwaysAutoSelectControl) Visible().FirstOrDefault(r => r.kind == "button")?.GetComponent<MenuEventTriggers>().Select();
		}

		// The game leaves the menu (a game started, the pause ended).
		internal static void Close()
		{
			if (shown == null) return;
			shown.gameObject.SetActive(false);
			shown = null;
			UnityEngine.Debug.Log("menu closed");
		}

		// Auto-positioned rows that are shown stack downwards without gaps.
		public void RepositionAll()
		{
			int i = 0;
			foreach (var row in rows)
				if (row.autoPosition && row.Visible) row.transform.localPosition = new Vector3(0, -RowHeight * i++);
		}

		public void SetParent(SubMenu parent) => this.parent = parent;

		public void SetAction(string name, Action action) => actions[name] = action;

		public Action GetAction(string name) => () => Run(name);

		public void Back() => (shown ?? this).Run("back");

		// A "back" action that itself asks for back gets the plain step to the parent.
		void Run(string action)
		{
			if (!actions.TryGetValue(action, out var run)) throw new InvalidOperationException("no action " + action + " in " + name);
			if (action != "back") {
				run();
			} else if (inBack) {
				parent?.Activate();
			} else {
				inBack = true;
				try { run(); } finally { inBack = false; }
			}
		}

		internal IEnumerable<MenuRow> Visible() => rows.Where(r => r.Visible);

		internal IEnumerable<string> Lines()
		{
			foreach (var row in Visible().ToList()) row.setting?.Refresh();
			return Visible().Select(r => r.Line).ToList();
		}

		internal MenuRow Find(string caption) => Visible().FirstOrDefault(r => r.click != null && r.Name == caption)
			?? throw new ArgumentException("no row \"" + caption + "\" to use in submenu " + name);
	}
}
