// The host's `screen` command: what the screen shows, as text. Open dialogs and the HUD with their labels, sprite
// names (not those faded out), text fields and buttons, then the world objects in view (entities, then pedestrians and vehicles), each with its screen
// position in pixels.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class HostScreen
{
	private static readonly Dictionary<string, Vector2> s_lastPositions = new Dictionary<string, Vector2>();

	public static string Describe()
	{
		s_lastPositions.Clear();
		StringBuilder text = new StringBuilder();
		Camera uiCamera = UICamera.list.Count > 0 ? UICamera.list[0].cachedCamera : null;

		// UI: every visible widget and button, grouped under the dialog or HUD it belongs to.
		SortedDictionary<string, List<string>> groups = new SortedDictionary<string, List<string>>();
		foreach (UIWidget widget in Object.FindObjectsOfType<UIWidget>())
		{
			if (!widget.gameObject.activeInHierarchy || !widget.enabled || FadedOut(widget.transform)) continue;
			string line = null;
			UILabel label = widget as UILabel;
			UISprite sprite = widget as UISprite;
			if (label != null && !string.IsNullOrEmpty(label.text)) line = "label " + widget.name + " \"" + label.text.Replace("\n", " ") + "\"";
			else if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) line = "sprite " + widget.name + " " + sprite.spriteName;
			if (line != null) Add(groups, Owner(widget.transform), line, widget.name, widget.transform.position, uiCamera);
		}
		foreach (UIButton button in Object.FindObjectsOfType<UIButton>())
		{
			if (!button.gameObject.activeInHierarchy) continue;
			Add(groups, Owner(button.transform), "button " + button.name + (button.isEnabled ? "" : " (disabled)"), button.name, button.transform.position, uiCamera);
		}
		foreach (UIInput input in Object.FindObjectsOfType<UIInput>())
		{
			if (!input.gameObject.activeInHierarchy) continue;
			Add(groups, Owner(input.transform), "input " + input.name + " \"" + input.value + "\"", input.name, input.transform.position, uiCamera);
		}
		foreach (KeyValuePair<string, List<string>> group in groups)
		{
			text.AppendLine(group.Key);
			foreach (string line in group.Value) text.AppendLine("  " + line);
		}

		// World: the entities on the board that the main camera sees.
		Camera worldCamera = Camera.main;
		if (worldCamera != null)
		{
			foreach (SVDataScript entity in Object.FindObjectsOfType<SVDataScript>())
			{
				if (!entity.gameObject.activeInHierarchy) continue;
				Vector3 p = worldCamera.WorldToScreenPoint(entity.transform.position);
				if (p.z <= 0f || p.x < 0f || p.y < 0f || p.x > Screen.width || p.y > Screen.height) continue;
				text.AppendLine("world " + entity.name + " " + entity.ProtoInstanceName + " at " + Position(p));
				s_lastPositions[entity.name] = new Vector2(p.x, p.y);
			}
			// The city's life: pedestrians and vehicles out on the board.
			foreach (Peep peep in Object.FindObjectsOfType<Peep>()) AddActor(text, worldCamera, "peep", peep.gameObject);
			foreach (Vehicle vehicle in Object.FindObjectsOfType<Vehicle>()) AddActor(text, worldCamera, "vehicle", vehicle.gameObject);
		}
		return text.ToString();
	}

	/// <summary>The screen position of an object that `screen` would list now by that name.</summary>
	public static bool TryFind(string name, out Vector2 at)
	{
		Describe();
		return s_lastPositions.TryGetValue(name, out at);
	}

	// A widget draws nothing when it, or a widget or panel above it, has faded to alpha 0.
	private static bool FadedOut(Transform t)
	{
		for (; t != null; t = t.parent)
		{
			UIRect rect = t.GetComponent<UIRect>();
			if (rect != null && rect.alpha <= 0f) return true;
		}
		return false;
	}

	private static void AddActor(StringBuilder text, Camera camera, string kind, GameObject actor)
	{
		if (!actor.activeInHierarchy) return;
		Vector3 p = camera.WorldToScreenPoint(actor.transform.position);
		if (p.z <= 0f || p.x < 0f || p.y < 0f || p.x > Screen.width || p.y > Screen.height) return;
		text.AppendLine("world " + actor.name + " " + kind + " at " + Position(p));
		s_lastPositions[actor.name] = new Vector2(p.x, p.y);
	}

	/// <summary>Types text into the visible text field NAME, as the keyboard would.</summary>
	public static bool Type(string name, string text)
	{
		foreach (UIInput input in Object.FindObjectsOfType<UIInput>())
		{
			if (input.gameObject.activeInHierarchy && input.name == name)
			{
				input.value = text;
				return true;
			}
		}
		return false;
	}

	private static void Add(SortedDictionary<string, List<string>> groups, string owner, string line, string name, Vector3 world, Camera camera)
	{
		if (camera != null)
		{
			Vector3 p = camera.WorldToScreenPoint(world);
			line += " at " + Position(p);
			// Of several objects of one name, the one a tap at its position reaches (not one under a dialog).
			Vector2 known;
			if (!s_lastPositions.TryGetValue(name, out known) || (!Reaches(known, name) && Reaches(p, name))) s_lastPositions[name] = new Vector2(p.x, p.y);
		}
		List<string> lines;
		if (!groups.TryGetValue(owner, out lines)) groups[owner] = lines = new List<string>();
		lines.Add(line);
	}

	private static bool Reaches(Vector2 at, string name)
	{
		return UICamera.Raycast(new Vector3(at.x, at.y, 0f)) && UICamera.hoveredObject.name == name;
	}

	// The dialog, HUD or pick (over its building) a widget sits in, by its nearest such ancestor.
	private static string Owner(Transform t)
	{
		for (Transform p = t; p != null; p = p.parent)
		{
			if (p.GetComponent<SVDialog>() != null) return "dialog " + p.name;
			if (p.GetComponent<SVHud>() != null) return "hud " + p.name;
			SVUIFollowTarget follow = p.GetComponent<SVUIFollowTarget>();
			if (p.GetComponent<SVGuitarPick>() != null && follow != null && follow.Target != null) return "pick " + p.name + " over " + follow.Target.name;
		}
		return "ui " + t.root.name;
	}

	private static string Position(Vector3 p)
	{
		return "(" + Mathf.RoundToInt(p.x).ToString(CultureInfo.InvariantCulture) + "," + Mathf.RoundToInt(p.y).ToString(CultureInfo.InvariantCulture) + ")";
	}
}
