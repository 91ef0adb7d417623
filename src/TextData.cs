using System;
using System.Collections.Generic;
using System.IO;

namespace Bellanor
{
	/// <summary>
	/// The texts of one language, read from a language file: MAGIC, the language code, an Int32
	/// count, then count key/text string pairs. A key that is missing comes back as itself, so a
	/// missing text shows its key rather than nothing.
	/// Record texts use the keys "{table}_{uid}" (item_, customer_, adventure_, quest_, starter_,
	/// gempack_, charmpack_, bpf_, charm_, power_, pvppower_, pve_, worker_; improvement_, module_
	/// and achievement_ take the family), with "_desc", "_short", "_loot" and "_enemy" for their
	/// other texts.
	/// </summary>
	public class TextData
	{
		public const string MAGIC = "TEXT";

		Dictionary<string, string> _texts = new Dictionary<string, string>();

		public string language { get; private set; }

		public int Count { get { return _texts.Count; } }

		public TextData() { }

		public void DeSerialize(BinaryReader reader)
		{
			string magic = reader.ReadString();
			if (magic != MAGIC)
				throw new InvalidDataException(string.Format("Language file header {0}, expected {1}", magic, MAGIC));

			language = reader.ReadString();
			int count = reader.ReadInt32();
			_texts = new Dictionary<string, string>(count);
			for (int i = 0; i < count; i++)
			{
				string key = reader.ReadString();
				string text = reader.ReadString();
				// A repeated key keeps its last text.
				_texts[key] = text;
			}
		}

		public bool HasText(string key)
		{
			return key != null && _texts.ContainsKey(key);
		}

		public const string HIGHLIGHT_OPEN = "<hl>";
		public const string HIGHLIGHT_CLOSE = "</hl>";
		public const string HIGHLIGHT_COLOR_ON_DARK = "#FFCC33";
		public const string HIGHLIGHT_COLOR_ON_LIGHT = "#8C4A00";

		/// <summary>
		/// Texts mark highlighted words as &lt;hl&gt;...&lt;/hl&gt;. highlight colours them for a dark
		/// background and isHighlightOnLight for a light one; without either the marks are dropped.
		/// lineBreaks turns the two characters "\n" into a line break.
		/// </summary>
		public string GetText(string key, bool highlight = false, bool lineBreaks = false, bool isHighlightOnLight = false)
		{
			if (key == null)
				return string.Empty;

			string text;
			if (!_texts.TryGetValue(key, out text))
				return key;

			if (lineBreaks)
				text = text.Replace("\\n", "\n");

			if (text.Contains(HIGHLIGHT_OPEN))
			{
				if (highlight || isHighlightOnLight)
				{
					string color = isHighlightOnLight ? HIGHLIGHT_COLOR_ON_LIGHT : HIGHLIGHT_COLOR_ON_DARK;
					text = text.Replace(HIGHLIGHT_OPEN, string.Format("<color={0}>", color)).Replace(HIGHLIGHT_CLOSE, "</color>");
				}
				else
				{
					text = text.Replace(HIGHLIGHT_OPEN, string.Empty).Replace(HIGHLIGHT_CLOSE, string.Empty);
				}
			}
			return text;
		}

		string GetRecordText(string table, string uid, string suffix = null)
		{
			if (string.IsNullOrEmpty(suffix))
				return GetText(string.Format("{0}_{1}", table, uid));
			return GetText(string.Format("{0}_{1}_{2}", table, uid, suffix));
		}

		public string GetItemNameByUid(string uid) { return GetRecordText("item", uid); }

		public string GetCustomersText(CustomerData data) { return GetRecordText("customer", data.uid); }

		public string GetAdventuresText(AdventureData data) { return GetRecordText("adventure", data.uid); }

		/// <summary>
		/// Every level of a building shares its family's name.
		/// </summary>
		public string GetImprovementsText(ImprovementData data) { return GetRecordText("improvement", data.family); }

		public string GetQuestsText(QuestData data) { return GetRecordText("quest", data.uid); }

		/// <summary>
		/// Every level of a module shares its family's name.
		/// </summary>
		public string GetModuleText(ModuleData data) { return GetRecordText("module", data.family); }

		public string GetAchievementsText(AchievementData data) { return GetRecordText("achievement", data.family); }

		/// <summary>
		/// The description is a format with the achievement's threshold as {0}.
		/// </summary>
		public string GetAchievementsDescription(AchievementData data)
		{
			string format = GetRecordText("achievement", data.family, "desc");
			try
			{
				return string.Format(format, Utils.FormatNumber(data.threshold));
			}
			catch (FormatException)
			{
				return format;
			}
		}

		public string GetStarterPackageName(StarterPackageData data) { return GetRecordText("starter", data.uid); }

		public string GetStarterPackageDescription(StarterPackageData data) { return GetRecordText("starter", data.uid, "desc"); }

		public string GetGemPackagesText(GemPackageData data) { return GetRecordText("gempack", data.uid); }

		public string GetCharmPackagesText(CharmPackageData data) { return GetRecordText("charmpack", data.uid); }

		public string GetBPFPackagesText(BpfPackageData data) { return GetRecordText("bpf", data.uid); }

		public string GetBPFShortDescriptionText(BpfPackageData data) { return GetRecordText("bpf", data.uid, "short"); }

		public string GetCharmText(CharmsData data) { return GetRecordText("charm", data.uid); }

		public string GetCharmText(Charm charm) { return GetRecordText("charm", charm.uid); }

		public string GetPowerName(string uid) { return GetRecordText("power", uid); }

		public string GetPowerName(PowerData data) { return GetPowerName(data.uid); }

		public string GetPowerDescription(PowerData data) { return GetRecordText("power", data.uid, "desc"); }

		public string GetPvpPowerName(PvpPowerData data) { return GetRecordText("pvppower", data.uid); }

		public string GetPvpPowerDescription(PvpPowerData data) { return GetRecordText("pvppower", data.uid, "desc"); }

		public string GetPveText(PveData data) { return GetRecordText("pve", data.uid); }

		public string GetPveLoot(PveData data) { return GetRecordText("pve", data.uid, "loot"); }

		public string GetPveDescription(PveData data) { return GetRecordText("pve", data.uid, "desc"); }

		public string GetPveEnemy(PveData data) { return GetRecordText("pve", data.uid, "enemy"); }

		/// <summary>
		/// Dialog lines are stored under their own keys; format turns their "\n" into line breaks.
		/// A line that is not there is empty, which ends a numbered dialog (TavernControl).
		/// </summary>
		public string GetDialogsText(string key, bool format = false)
		{
			if (!HasText(key))
				return string.Empty;
			return GetText(key, false, format);
		}
	}
}
