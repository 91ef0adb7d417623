/*
 * Debug text overlay built from static state and drawn by a single persistent instance. Lines
 * passed to Show must be sent again every tick, because DoTick, reached through the static Tick,
 * clears them. ShowPersistent keeps one line per id until ClearPersistent removes it. TimedPrint
 * makes a persistent line that UpdateTimedPrints removes once its expiry time passes. Show,
 * ShowPersistent and OnGUI do nothing while Showing is false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
    public class ScreenPrint : MonoBehaviour
    {
		private static Dictionary<string, int> s_occurences = new Dictionary<string, int>();
		private static Dictionary<string, string> s_persistentPrints = new Dictionary<string, string>();
		private static Dictionary<string, float> s_timedPrints = new Dictionary<string, float>();
		private static List<string> s_expiredPrints = new List<string>();
		private static int s_timedPrintId = 0;
		public static bool ShowOccurrenceCount = false;

		public static bool Showing = false;

		public static ScreenPrint Instance { get; private set; }
		public GUIStyle GUIStyle;

		void Awake()
		{
			// A second instance destroys itself, and the first survives scene loads.
			if (Instance != null)
				GameObject.Destroy(gameObject);
			else
			{
				Instance = this;
				GameObject.DontDestroyOnLoad(gameObject);
			}
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		public static void StartRecording()
		{
			s_occurences.Clear();
		}

		public static void Show(string record)
		{
			if (!Showing)
			{
				return;
			}

			// Repeating the same text between ticks raises its count instead of adding another
			// line.
			if (s_occurences.ContainsKey(record))
			{
				s_occurences[record] = s_occurences[record] + 1;
			}
			else
			{
				s_occurences.Add(record, 1);
			}
		}

		public static void ShowPersistent(string id, string record)
		{
			if (!Showing)
			{
				return;
			}

			if (s_persistentPrints.ContainsKey(id))
			{
				s_persistentPrints[id] = record;
			}
			else
			{
				s_persistentPrints.Add(id, record);
			}
		}

		public static void TimedPrint(string message, float time)
		{
			// Each timed print gets a fresh numeric id as its persistent key. Its expiry is
			// Time.time plus the duration, so a call at 10.0 s with 3 expires at 13.0 s.
			s_timedPrintId++;
			string record = s_timedPrintId.ToString();
			ShowPersistent(record, message);
			s_timedPrints.Add(record, Time.time + time);
		}

		public static void ClearPersistent(string id)
		{
			if (s_persistentPrints.ContainsKey(id))
			{
				s_persistentPrints.Remove(id);
			}
		}

		public static void ShowTimed(string message, float time)
		{
		}


		public static void Show(string message, params object[] args)
		{
			Show(string.Format(message, args));
		}

		public static void Log()
		{
			Debug.Log(GetScreenPrint());
		}

		public static string GetScreenPrint()
		{
			string message = string.Empty;
			foreach (var kvp in s_occurences)
			{
				message += kvp.Key;
				if (ShowOccurrenceCount)
				{
					// With counts shown, "Hit" recorded three times prints as "Hit(3x)".
					message += "(" + kvp.Value + "x)";
				}
				message += "\n";
			}
			foreach (var kvp in s_persistentPrints)
			{
				message += kvp.Value + "\n";
			}
			return message;
		}

		public static void Tick()
		{
			// Does nothing without an instance, and then recorded lines are never cleared.
			if (Instance != null)
			{
				Instance.DoTick();
			}
		}

		public void DoTick()
		{
			StartRecording();

			UpdateTimedPrints();
		}

		private void UpdateTimedPrints()
		{
			// Expired keys are collected first and removed after the loop, because a Dictionary
			// can't be changed while it is being enumerated.
			s_expiredPrints.Clear();

			foreach (var kvp in s_timedPrints)
			{
				if (Time.time >= kvp.Value)
				{
					s_expiredPrints.Add(kvp.Key);
				}
			}

			for (int cnt = 0; cnt < s_expiredPrints.Count; cnt++)
			{
				string expiredKey = s_expiredPrints[cnt];
				s_timedPrints.Remove(expiredKey);
				ClearPersistent(expiredKey);
			}

			s_expiredPrints.Clear();
		}

		public void OnGUI()
		{
			if (!Showing)
				return;

			string printedData = GetScreenPrint();

			GUI.backgroundColor = Color.black;
			GUI.skin.textArea.normal.textColor = Color.white;
			// Disabling the GUI makes the text area read-only, and it is re-enabled so later
			// controls still respond.
			GUI.enabled = false;
			GUILayout.TextArea(printedData, GUIStyle, GUILayout.Width(Screen.width));
			GUI.enabled = true;
		}
	}
}
