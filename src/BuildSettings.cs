using System;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// The build's settings asset, referenced by Bootstrap: version, dev or release, and the store
	/// build it was made for. The version sent to the server is "major.minor.build" with the build
	/// number on five digits; a dev build sends build 00000, the mark the server uses for dev
	/// versions too.
	/// </summary>
	[Serializable]
	public class BuildSettings : ScriptableObject
	{
		/// <summary>
		/// "major.minor", e.g. "1.4".
		/// </summary>
		public string version = "1.0";
		public int buildNumber = 0;
		public bool devVersion = false;

		/// <summary>
		/// Folder of the game data for this version on the data server; empty means the version.
		/// </summary>
		public string googleVersion = "";

		public bool isAvazu = false;
		public bool isAmazon = false;
		public bool isSamsung = false;
		public bool isSteam = false;
		public bool isChina = false;

		/// <summary>
		/// Use the data embedded in the build rather than downloading it.
		/// </summary>
		public bool forceEmbedFat = false;

		public bool IsDevVersion()
		{
			return devVersion;
		}

		public string GetVersion()
		{
			int build = devVersion ? 0 : buildNumber;
			return string.Format("{0}.{1:00000}", string.IsNullOrEmpty(version) ? "1.0" : version, build);
		}

		public string GetGoogleVersion()
		{
			return string.IsNullOrEmpty(googleVersion) ? (string.IsNullOrEmpty(version) ? "1.0" : version) : googleVersion;
		}
	}
}
