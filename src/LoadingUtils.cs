using System;
using System.IO;
using UnityEngine;

namespace Bellanor
{
	/// <summary>
	/// Loader helpers: the bundle target of a platform, data URLs and the CRC-32 the file table
	/// gives for each data file.
	/// </summary>
	public static class LoadingUtils
	{
		public static LoadingTarget GetTarget(RuntimePlatform platform)
		{
			switch (platform)
			{
				case RuntimePlatform.Android:
					return LoadingTarget.android;
				case RuntimePlatform.IPhonePlayer:
					return LoadingTarget.ios;
				case RuntimePlatform.WebGLPlayer:
					return LoadingTarget.webgl;
				default:
					return LoadingTarget.standalone;
			}
		}

		/// <summary>
		/// The local folder of a file:// address, or null for any other address.
		/// </summary>
		public static string LocalPath(string url)
		{
			if (string.IsNullOrEmpty(url) || !url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				return null;
			return Uri.UnescapeDataString(new Uri(url).LocalPath);
		}

		public static string Combine(string baseUrl, string file)
		{
			if (baseUrl.EndsWith("/"))
				return baseUrl + file;
			return baseUrl + "/" + file;
		}

		/// <summary>
		/// CRC-32 (IEEE, as zlib), the checksum the file table gives for each data file.
		/// </summary>
		public static uint Crc32(byte[] bytes)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in bytes)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}
	}
}
