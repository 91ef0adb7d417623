/*
 * Debug page titled "One Time Packages". It holds a Search string, a sort index, a map from
 * ESortType to predicates over StarterPackageData, and a selected package. Its DrawMainGUI
 * override draws nothing.
 */
namespace Bellanor
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class DebugMenuSection_OneTimePackages : DebugMenuSection
	{
		public string Search = string.Empty;

		public enum ESortType
		{
			None,
			IsValid,
			HasBeenConsumed,
			HasBeenSeen,
			IsExpired,
			IsReleased,
			Total
		}

		private int _currentSort;
		private Dictionary<ESortType, Func<StarterPackageData, bool>> _sortActions = new Dictionary<ESortType, Func<StarterPackageData, bool>>();

		private StarterPackageData _selectedPackage;

		public override string SectionName
		{
			get { return "One Time Packages"; }
		}

		public override void DrawMainGUI()
		{
		}
	}
}
