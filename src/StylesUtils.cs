/*
 * Shared rich-text tag strings for styling TextMeshPro text. They cover hex and named color tags,
 * notification colors, and font material tags for levels and the PvP battle log. Two lists are
 * indexed by item quality.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Bellanor
{
    public class StylesUtils
    {
        /// <summary>
        /// These are public static fields, not const or readonly, so any code can reassign them at
        /// run time.
        /// </summary>
        public static string HTML_POSITIVE = "<#37D581>";
        public static string HTML_NEGATIVE = "<#FF4342>";
        public static string HTML_INFORMATION = "<#F66F32>";
        public static string HTML_DETAIL_TITLE = "<#FED149>";

		/// <summary>
		/// Named-color tags for item condition; the perfect and good tags are the same.
		/// </summary>
		public static string HTML_ITEM_PERFECT = "<color=green>";
		public static string HTML_ITEM_GOOD = "<color=green>";
		public static string HTML_ITEM_MED = "<color=yellow>";
		public static string HTML_ITEM_LOW = "<color=orange>";
		public static string HTML_ITEM_BROKEN = "<color=red>";

		//Notification
		public static string HTML_NOTIF_LEVEL = "<#509EFB>";
		public static string HTML_NOTIF_INVESTMENT = "<#F67D2B>";
		public static string HTML_NOTIF_KICK = "<#BE0B0B>";
		public static string HTML_NOTIF_JOIN = "<#0BBE0B>";
		public static string HTML_NOTIF_CHEST_RARE = "<#156CFF>";
		public static string HTML_NOTIF_QUEST_ADVENTURE_BOSS_KILL = "<#E50000>";
		public static string HTML_NOTIF_ACHIEVEMENT = "<#F3C247>";
		/// <summary>
		/// Index 0 is the empty string, so quality 0 text gets no color tag; indexes 1 to 5 each
		/// have a color. readonly fixes only the list reference, not its contents.
		/// </summary>
		public readonly static List<string> HTML_NOTIF_ITEM_QUALITIES = new List<string>() { string.Empty, "<#24FF00>","<#00FFF0>", "<#FF00CE>", "<#CC00FF>", "<#FFCC00>" };

		public static string HTML_INFO = "<#664B30>";

		/// <summary>
		/// TextMeshPro font/material tags; callers close them with "</font>".
		/// </summary>
		public static string MATERIAL_WOBLACK = "<font=\"Default\" material=\"Default WOBlack\">";
		/// <summary>
		/// Each material tag keeps the Default font and only swaps the material preset.
		/// </summary>
		public static string MATERIAL_LEVEL_NORMAL = "<font=\"Default\" material=\"Default Level Normal\">";
		public static string MATERIAL_LEVEL_EPIC = "<font=\"Default\" material=\"Default Level Epic\">";

		//PvP battle log
		public static string MATERIAL_PVP_NONE = "<font=\"Default\" material=\"Default PvP None\">";
		public static string MATERIAL_PVP_ALLY = "<font=\"Default\" material=\"Default PvP Ally\">";
		public static string MATERIAL_PVP_ENEMY = "<font=\"Default\" material=\"Default PvP Enemy\">";
		public static string MATERIAL_PVP_SKILL = "<font=\"Default\" material=\"Default PvP Skill\">";
		public static string MATERIAL_PVP_DEBUFF = "<font=\"Default\" material=\"Default PvP Debuff\">";

		/// <summary>
		/// Indexed by item quality (0 to 5), like HTML_NOTIF_ITEM_QUALITIES.
		/// </summary>
		public readonly static List<string> MATERIAL_NOTIF_ITEM_QUALITIES = new List<string>() { "<font=\"Default\" material=\"Default Quality 0\">", "<font=\"Default\" material=\"Default Quality 1\">", "<font=\"Default\" material=\"Default Quality 2\">", "<font=\"Default\" material=\"Default Quality 3\">", "<font=\"Default\" material=\"Default Quality 4\">", "<font=\"Default\" material=\"Default Quality 5\">" };
    }
}
