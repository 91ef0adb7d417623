// Stand-in for UnityEngine.Screen (Unity engine screen). Nothing is drawn; the size is a setting.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool fullScreen { get; set; }
	}
}
