/*
 * A server-sent promotion with localized texts, images, actions and a begin/end window. getText
 * picks the text at an index in the current language, falling back to the default language, and
 * isValid checks the window against local time. textures starts as an empty dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bellanor
{
	[NetworkObjectMetaData]
	public class Promotion : NetworkObject
    {
		[NetworkObjectAttributeAlias("name")]
		public string name;

		[NetworkObjectAttributeAlias("order")]
		public long order;

		[NetworkObjectAttributeAlias("region")]
		public string region;

		[NetworkObjectAttributeAlias("platform")]
		public string platform;

		[NetworkObjectAttributeAlias("begin")]
		public string begin;

		[NetworkObjectAttributeAlias("end")]
		public string end;

		[NetworkObjectAttributeAlias("texts")]
		public List<object> texts;

		[NetworkObjectAttributeAlias("images")]
		public List<object> images;

		[NetworkObjectAttributeAlias("actions")]
		public FieldList<PromotionAction> actions;

		#region Convenience
		public Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

		public string getText(int index)
		{
			// An index at or past the end returns an empty string. A negative index is not checked
			// here.
			if (texts.Count <= index)
			{
				return string.Empty;
			}

			// Each text entry is a dictionary keyed by upper-cased language code. An entry that is
			// not a dictionary yields an empty string.
			Dictionary<string, object> dict = texts[index] as Dictionary<string, object>;
			if (dict != null) 
			{
				string languageCode = Game.instance.currentLanguage.ToUpper(); 
				if (dict.ContainsKey(languageCode)) 
				{
					return dict[languageCode] as string;
				}
				else 
				{
					// The fallback indexes directly, so a missing default-language key throws.
					return dict[Game.instance.defaultLanguage.ToUpper()] as string;
				}
			}
			else
			{
				return string.Empty;
			}
		}

		public bool isValid 
		{
			get
			{
				// begin and end are parsed with Convert.ToDateTime and converted to local time, so
				// an unparsable string throws. Both bounds are exclusive: at exactly fromDate or
				// toDate the promotion is not valid.
				DateTime fromDate = Convert.ToDateTime(begin).ToLocalTime();
				DateTime toDate = Convert.ToDateTime(end).ToLocalTime();

				return DateTime.Now > fromDate && toDate > DateTime.Now;		
			}
		}
		#endregion
	}
}
