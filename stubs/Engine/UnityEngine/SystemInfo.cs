// Stand-in for UnityEngine.SystemInfo (Unity engine device information), read from this machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		private static string s_DeviceId;

		/// <summary>A stable id of this machine (a hash of its name and user), as Unity's is stable per device.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceId == null)
				{
					byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_DeviceId = Convert.ToHexString(h).ToLowerInvariant();
				}
				return s_DeviceId;
			}
			set { s_DeviceId = value; }
		}

		public static string deviceModel { get { return "PC"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}
}
