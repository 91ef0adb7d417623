// Stand-in for UnityEngine.Input (Unity engine input). No device: the host presses keys and mouse buttons with
// Input.Press (for one frame: Down on it, Up on the next) or Input.Hold and Input.Release (Down on the next frame,
// held until released, Up on the frame after the release), and sets mousePosition.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_PressNext = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_ReleaseNext = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> s_Holding = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get { return new Touch[0]; } }

		/// <summary>Host: press a key (or KeyCode.Mouse0.. for mouse buttons) for one frame from the next frame on.</summary>
		public static void Press(KeyCode key)
		{
			s_PressNext.Add(key);
		}

		/// <summary>Host: press a key or mouse button from the next frame on and keep it held until Release.</summary>
		public static void Hold(KeyCode key)
		{
			s_PressNext.Add(key);
			s_Holding.Add(key);
		}

		/// <summary>Host: let go of a key held with Hold; it is up on the next frame (after its Down frame, if that
		/// has not run yet).</summary>
		public static void Release(KeyCode key)
		{
			if (s_Holding.Remove(key) && !s_PressNext.Contains(key))
			{
				s_ReleaseNext.Add(key);
			}
		}

		internal static void BeginFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			foreach (KeyCode k in s_ReleaseNext)
			{
				s_Held.Remove(k);
				s_Up.Add(k);
			}
			s_ReleaseNext.Clear();
			foreach (KeyCode k in s_PressNext)
			{
				s_Held.Add(k);
				s_Down.Add(k);
				if (!s_Holding.Contains(k))
				{
					s_ReleaseNext.Add(k);
				}
			}
			s_PressNext.Clear();
		}

		internal static void EndFrame()
		{
		}

		internal static void ResetInput()
		{
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_PressNext.Clear();
			s_ReleaseNext.Clear();
			s_Holding.Clear();
			mousePosition = Vector3.zero;
		}

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
		public static float GetAxis(string name) { return 0f; }
	}

	public struct Touch
	{
	}
}
