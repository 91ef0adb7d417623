/*
 * Tutorial authoring data. TutorialEvent is one serialized step whose text is localized and whose
 * options are parsed from a params string. TutorialInfoData groups the consecutive events shown by
 * one panel. TutorialGoal pairs a goal type with the event or scene object name it refers to.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Bellanor
{
	[Serializable]
	public class TutorialEvent
	{
		public eTutorialInfoType tutorialType;

		public string eventName = string.Empty;
		public string additionalParams = string.Empty;

		float _alpha = 0.8f;
		public bool showHighlight = true;
		string _animName = "animation";

		private int _freeGems;

		public TutorialEvent()
		{
		}

		public float GetAlpha()
		{
			return _alpha;
		}

		public string GetAnimation()
		{
			return _animName;
		}

		public int GetGiveFreeGems()
		{
			return _freeGems;
		}

		public string GetFormattedText()
		{
			return _formattedText;
		}

		/// <summary>
		/// Filled by Tutorial.BuildInfosData with the name of the next Highlight event, for each
		/// preceding event back to the previous highlight.
		/// </summary>
		public string highLight {get ; set;}

		public void SetCustomText(string s)
		{
			_customText = s;
			_formattedText = Utils.ToMultiLineString(_customText);
		}

		public string GetCustomText()
		{
			return _customText;
		}

		/// <summary>
		/// Text is looked up from eventName only when no custom text was set. Options use
		/// "key=value;key=value", so "a=0.5;anim=talk;highlight=false;giveGems=10" sets alpha 0.5,
		/// the animation and hidden highlight, and makes the gem count positive. Unknown keys are
		/// ignored. Failed parses keep their defaults, except giveGems, which becomes 0.
		/// </summary>
		public void ParseParams()
		{
			if (_formattedText == null)
			{
				_formattedText = Utils.ToMultiLineString(Game.instance.text.GetText(eventName));
			}

			if (string.IsNullOrEmpty(additionalParams))
			{
				return;
			}

			var split = additionalParams.Split(';');
			foreach (var s in split)
			{
				var inner = s.Split ('=');
				if (inner[0] == "a")
				{
					float parsedAlpha;
					if (float.TryParse (inner[1], out parsedAlpha))
					{
						_alpha = parsedAlpha;
					}
				}
				else if (inner[0] == "anim")
				{
					_animName = inner[1];
				}
				else if (inner[0] == "highlight")
				{
					bool parsedHighlight;
					if (bool.TryParse (inner[1], out parsedHighlight))
					{
						showHighlight = parsedHighlight;
					}
				}
				else if (inner[0] == "giveGems")
				{
					int.TryParse (inner[1], out _freeGems);
				}
			}
		}

		private string _customText;

		private string _formattedText;
	}

	public class TutorialInfoData
	{
		public eTutorialInfoType infoType;
		public List<TutorialEvent> events = new List<TutorialEvent>();
	}

	[Serializable]
	public class TutorialGoal
	{
		public eTutorialEventType eTutorialEventType;
		public string eventName = string.Empty;
	}
}
