// The stand-in's own host entry points (no Unity counterpart): what the host needs to tap a UI object, press, move
// and release the pointer on a UI or world object (as Unity's input module gives it), type into an input field and
// print the active UI as text. A path is the object's names joined by '/' from its root; when
// siblings share a name, the second and later ones carry "[2]", "[3]"... A query names an active object by its
// whole path or by a tail of it ("Popup/Ok" finds "Canvas/Popup/Ok"), the first one depth first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public static class UiHost
	{
		private static readonly Regex s_Tags = new Regex(@"</?[A-Za-z#][^<>]*>");

		// The selected object when the scene has no EventSystem (the host then stands in for it).
		private static GameObject s_Selected;

		private struct Entry
		{
			public GameObject go;
			public string path;
			public string plainPath;
		}

		/// <summary>Every active scene object, depth first, with its path.</summary>
		private static List<Entry> ActiveObjects()
		{
			var list = new List<Entry>();
			var roots = new List<GameObject>();
			foreach (GameObject root in EngineLoop.Roots)
			{
				if (root != null)
				{
					roots.Add(root);
				}
			}
			var names = new Dictionary<string, int>();
			foreach (GameObject root in roots)
			{
				string segment = Segment(root.name, names);
				if (root.activeInHierarchy)
				{
					Walk(root, segment, root.name, list);
				}
			}
			return list;
		}

		private static string Segment(string name, Dictionary<string, int> seen)
		{
			int n;
			seen.TryGetValue(name, out n);
			n++;
			seen[name] = n;
			return n == 1 ? name : name + "[" + n.ToString(CultureInfo.InvariantCulture) + "]";
		}

		private static void Walk(GameObject go, string path, string plainPath, List<Entry> list)
		{
			list.Add(new Entry { go = go, path = path, plainPath = plainPath });
			Transform t = go.transform;
			var names = new Dictionary<string, int>();
			for (int i = 0; i < t.childCount; i++)
			{
				GameObject child = t.GetChild(i).gameObject;
				string segment = Segment(child.name, names);
				if (child.activeInHierarchy)
				{
					Walk(child, path + "/" + segment, plainPath + "/" + child.name, list);
				}
			}
		}

		private static bool Matches(string candidate, string query)
		{
			return candidate == query || candidate.EndsWith("/" + query, StringComparison.Ordinal);
		}

		/// <summary>The first active object whose path is the query or ends with "/" + query, or null.</summary>
		public static GameObject Find(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			string query = path.Trim().TrimStart('/');
			foreach (Entry e in ActiveObjects())
			{
				if (Matches(e.path, query) || Matches(e.plainPath, query))
				{
					return e.go;
				}
			}
			return null;
		}

		/// <summary>The path of an object as Screen prints it.</summary>
		public static string PathOf(GameObject go)
		{
			foreach (Entry e in ActiveObjects())
			{
				if (e.go == go)
				{
					return e.path;
				}
			}
			return EngineLoop.PathOf(go);
		}

		private static GameObject selected
		{
			get { return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : s_Selected; }
		}

		private static void Select(GameObject go, BaseEventData data)
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(go, data);
				return;
			}
			if (go == s_Selected)
			{
				return;
			}
			GameObject old = s_Selected;
			s_Selected = go;
			ExecuteEvents.Execute(old, data, ExecuteEvents.deselectHandler);
			ExecuteEvents.Execute(go, data, ExecuteEvents.selectHandler);
		}

		private static bool AnyInteractable(GameObject go, out bool hasSelectable)
		{
			hasSelectable = false;
			foreach (Selectable s in go.GetComponents<Selectable>())
			{
				if (s == null || !s.isActiveAndEnabled)
				{
					continue;
				}
				hasSelectable = true;
				if (s.IsInteractable())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The camera world objects (those under no Canvas) are pressed through, as the raycaster on it does in Unity;
		/// the host sets it. Camera.main when none.
		/// </summary>
		public static Camera worldCamera { get; set; }

		// The pointer while pressed (one: the mouse, or a finger), the object it went down on, and whether the press
		// also holds a mouse button of UnityEngine.Input.
		private static PointerEventData s_Pointer;
		private static GameObject s_PointerTarget;
		private static bool s_PointerInput;

		private static bool IsUi(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				if (t.gameObject.GetComponents<Canvas>().Length > 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A point given in the space of the object to the screen: a UI object's space is the screen (the stand-in lays
		/// UI out in screen units), a world object's is the world, seen through worldCamera.
		/// </summary>
		public static Vector2 ToScreen(GameObject reference, Vector3 point)
		{
			Camera cam = worldCamera != null ? worldCamera : Camera.main;
			if (IsUi(reference) || cam == null)
			{
				return new Vector2(point.x, point.y);
			}
			Vector3 s = cam.WorldToScreenPoint(point);
			return new Vector2(s.x, s.y);
		}

		/// <summary>The screen point of the object: the middle of its collider if it has one (a world object is hit
		/// inside its shape), else its position.</summary>
		public static Vector2 ScreenPoint(GameObject go)
		{
			foreach (Collider2D c in go.GetComponents<Collider2D>())
			{
				if (c != null && c.isActiveAndEnabled)
				{
					return ToScreen(go, c.bounds.center);
				}
			}
			return ToScreen(go, go.transform.position);
		}

		private static bool HasCollider(GameObject go)
		{
			foreach (Collider2D c in go.GetComponents<Collider2D>())
			{
				if (c != null && c.isActiveAndEnabled)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The pointer goes down on the object with mouse button 0, 1 or 2, as Unity's input module gives it: pointer
		/// enter up the hierarchy, the selection moves (deselecting what was selected), pointer down to the nearest
		/// handler upwards, a potential drag; an object with a Collider2D gets OnMouseDown. With input, Input's mouse
		/// button is held from the next frame on and Input.mousePosition is the object's screen point. Returns the
		/// object that took the press.
		/// </summary>
		private static GameObject PressObject(GameObject target, int button, bool input)
		{
			var data = new PointerEventData(EventSystem.current);
			data.position = ScreenPoint(target);
			data.pressPosition = data.position;
			data.delta = Vector2.zero;
			data.button = (PointerEventData.InputButton)button;
			data.eligibleForClick = true;
			data.useDragThreshold = true;
			data.pointerId = input ? -1 - button : 0;
			s_Pointer = data;
			s_PointerTarget = target;
			s_PointerInput = input;
			if (input)
			{
				Input.mousePosition = new Vector3(data.position.x, data.position.y, 0f);
				Input.Hold(KeyCode.Mouse0 + button);
			}

			// Enter every object from the target up to its root.
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
			}
			data.pointerEnter = target;

			GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
			if (selectHandler != selected)
			{
				Select(null, data);
			}

			GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
			if (pressed == null)
			{
				pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
			}
			data.clickCount = 1;
			data.clickTime = Time.unscaledTime;
			data.pointerPress = pressed;
			data.rawPointerPress = target;

			// Without an EventSystem a Selectable cannot select itself on press: the host does it.
			bool hasSelectable;
			if (EventSystem.current == null && pressed != null && AnyInteractable(pressed, out hasSelectable))
			{
				Select(pressed, data);
			}

			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
			if (data.pointerDrag != null)
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
			}

			if (input && HasCollider(target))
			{
				target.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
			}
			return pressed;
		}

		/// <summary>
		/// Presses the active object at the path with mouse button 0 (left), 1 (right) or 2 (middle) and keeps it
		/// pressed until Release; pressed is the object that took the press (null: none). Input's mouse button is held
		/// from the next frame on, the pointer on the object. False when there is no such object or UI input is off
		/// (every EventSystem disabled).
		/// </summary>
		public static bool Press(string path, int button, out GameObject pressed)
		{
			pressed = null;
			if (EventSystem.inputBlocked)
			{
				return false;
			}
			GameObject target = Find(path);
			if (target == null)
			{
				return false;
			}
			Release();
			pressed = PressObject(target, button, true);
			return true;
		}

		/// <summary>Whether the object that took a press takes it: it has no Selectable or an interactable one.</summary>
		public static bool TakesPress(GameObject pressed)
		{
			bool hasSelectable;
			bool interactable = AnyInteractable(pressed, out hasSelectable);
			return !hasSelectable || interactable;
		}

		/// <summary>
		/// Moves the pressed pointer to the screen point, as Unity's input module does each frame: past the drag
		/// threshold the drag begins (the press stops being a click), then each move is a drag. Input.mousePosition
		/// follows.
		/// </summary>
		public static void MovePointer(Vector2 screen)
		{
			PointerEventData data = s_Pointer;
			if (data == null)
			{
				return;
			}
			data.delta = screen - data.position;
			data.position = screen;
			if (s_PointerInput)
			{
				Input.mousePosition = new Vector3(screen.x, screen.y, 0f);
			}
			if (data.pointerDrag == null)
			{
				return;
			}
			if (!data.dragging)
			{
				float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 5f;
				if (data.useDragThreshold && (data.pressPosition - data.position).sqrMagnitude < threshold * threshold)
				{
					return;
				}
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
				data.dragging = true;
			}
			if (data.pointerPress != data.pointerDrag)
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				data.eligibleForClick = false;
				data.pointerPress = null;
				data.rawPointerPress = null;
			}
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
		}

		/// <summary>
		/// Lets the pointer go over the object (null: the one pressed): pointer up, click when the press and release
		/// handler are the same object and no drag took the press, end of drag, OnMouseUp (and OnMouseUpAsButton over
		/// the object pressed) for an object with a Collider2D, pointer exit (a touch ends by leaving). Input's mouse
		/// button is up on the next frame.
		/// </summary>
		public static void Release(GameObject over = null)
		{
			PointerEventData data = s_Pointer;
			GameObject target = s_PointerTarget;
			bool input = s_PointerInput;
			if (data == null)
			{
				return;
			}
			if (over == null)
			{
				over = target;
			}
			s_Pointer = null;
			s_PointerTarget = null;
			if (input)
			{
				Input.Release(KeyCode.Mouse0 + (int)data.button);
			}

			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
			if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
			}
			data.eligibleForClick = false;
			data.pointerPress = null;
			data.rawPointerPress = null;
			if (data.pointerDrag != null && data.dragging)
			{
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			}
			data.dragging = false;
			data.pointerDrag = null;

			if (input && target != null && HasCollider(target))
			{
				target.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
				if (over == target)
				{
					target.SendMessage("OnMouseUpAsButton", null, SendMessageOptions.DontRequireReceiver);
				}
			}

			// A touch ends by leaving.
			ExecuteEvents.ExecuteHierarchy(data.pointerEnter, data, ExecuteEvents.pointerExitHandler);
			data.pointerEnter = null;
		}

		/// <summary>
		/// A mouse button pressed and let go over no object (the pointer stays where it is): Input alone sees it.
		/// </summary>
		public static void PressNothing(int button)
		{
			Release();
			Input.Press(KeyCode.Mouse0 + button);
		}

		/// <summary>
		/// A tap on the object at once, pointer events alone (Input sees no button). Returns the object that took the
		/// press.
		/// </summary>
		private static GameObject Tap(GameObject target)
		{
			Release();
			GameObject pressed = PressObject(target, 0, false);
			Release();
			return pressed;
		}

		/// <summary>
		/// Taps the active object at the path (its pointer handlers, then Button.onClick if it has an active,
		/// interactable Button). False when there is no such object, when UI input is off (every EventSystem
		/// disabled), or when nothing took the tap or what took it is not interactable.
		/// </summary>
		public static bool Click(string path)
		{
			if (EventSystem.inputBlocked)
			{
				return false;
			}
			GameObject target = Find(path);
			if (target == null)
			{
				return false;
			}
			GameObject pressed = Tap(target);
			if (pressed == null)
			{
				return false;
			}
			bool hasSelectable;
			bool interactable = AnyInteractable(pressed, out hasSelectable);
			return !hasSelectable || interactable;
		}

		/// <summary>
		/// Types into the input field at the path: a tap focuses it (selecting all its text), the characters are
		/// typed as keystrokes (each validated and firing onValueChanged; "" deletes the text), and Enter ends the
		/// edit (onEndEdit). On a slider it sets the value from the number given, as dragging to it does. False when
		/// there is no such field, it is not interactable or read-only, or UI input is off.
		/// </summary>
		public static bool Type(string path, string text)
		{
			if (EventSystem.inputBlocked)
			{
				return false;
			}
			GameObject target = Find(path);
			if (target == null)
			{
				return false;
			}
			if (text == null)
			{
				text = "";
			}

			InputField field = FirstActive<InputField>(target);
			if (field != null)
			{
				if (!field.IsInteractable() || field.readOnly)
				{
					return false;
				}
				Tap(target);
				if (!field.isFocused)
				{
					field.ActivateInputField();
				}
				if (!field.isFocused)
				{
					return false;
				}
				field.TypeKeys(text);
				field.DeactivateInputField();
				return true;
			}

			Slider slider = FirstActive<Slider>(target);
			if (slider != null)
			{
				float v;
				if (!slider.IsInteractable() || !float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
				{
					return false;
				}
				slider.value = v;
				return true;
			}
			return false;
		}

		private static T FirstActive<T>(GameObject go) where T : Behaviour
		{
			foreach (T c in go.GetComponents<T>())
			{
				if (c != null && c.isActiveAndEnabled)
				{
					return c;
				}
			}
			return null;
		}

		private static string Number(float f)
		{
			return f.ToString("0.###", CultureInfo.InvariantCulture);
		}

		/// <summary>A label's text on one line: rich-text tags removed, line breaks as "\n".</summary>
		private static string Clean(string s)
		{
			if (s == null)
			{
				return "";
			}
			s = s_Tags.Replace(s, "");
			s = s.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n");
			return s.Trim();
		}

		/// <summary>
		/// The screen: one line per active object that shows something, depth first over the scene roots:
		/// "path: " then its widget marks ("[button]", "[toggle on]"/"[toggle off]", "[slider V of MIN..MAX]",
		/// "[input] text", each followed by " [disabled]" when not interactable) and its label's text.
		/// </summary>
		public static string Screen()
		{
			List<Entry> objects = ActiveObjects();

			// An input field's own text component repeats its text: the field's line shows it.
			var mirrored = new HashSet<Graphic>();
			foreach (Entry e in objects)
			{
				foreach (InputField f in e.go.GetComponents<InputField>())
				{
					if (f != null && f.isActiveAndEnabled && f.textComponent != null)
					{
						mirrored.Add(f.textComponent);
					}
				}
			}

			var sb = new StringBuilder();
			var parts = new List<string>();
			foreach (Entry e in objects)
			{
				parts.Clear();
				foreach (Component c in e.go.GetComponents<Component>())
				{
					var behaviour = c as Behaviour;
					if (behaviour == null || !behaviour.isActiveAndEnabled)
					{
						continue;
					}
					string disabled = (c is Selectable && !((Selectable)c).IsInteractable()) ? " [disabled]" : "";
					if (c is Button)
					{
						parts.Add("[button]" + disabled);
					}
					else if (c is Toggle)
					{
						parts.Add((((Toggle)c).isOn ? "[toggle on]" : "[toggle off]") + disabled);
					}
					else if (c is Slider)
					{
						var s = (Slider)c;
						parts.Add("[slider " + Number(s.value) + " of " + Number(s.minValue) + ".." + Number(s.maxValue) + "]" + disabled);
					}
					else if (c is InputField)
					{
						string t = Clean(((InputField)c).text);
						parts.Add("[input]" + disabled + (t.Length > 0 ? " " + t : ""));
					}
					else if (c is Graphic && !mirrored.Contains((Graphic)c))
					{
						string t = Clean(((Graphic)c).shownText);
						if (t.Length > 0)
						{
							parts.Add(t);
						}
					}
				}
				if (parts.Count > 0)
				{
					sb.Append(e.path).Append(": ").Append(string.Join(" ", parts)).Append('\n');
				}
			}
			return sb.ToString();
		}
	}
}
