using System.Text;

namespace Bellanor
{
	public static class Md5
	{
		/// <summary>
		/// MD5 of the UTF-8 text as 32 lower-case hex digits (dev passwords are sent hashed).
		/// </summary>
		public static string Hash(string text)
		{
			byte[] digest = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
			StringBuilder sb = new StringBuilder(digest.Length * 2);
			foreach (byte b in digest)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}
}
