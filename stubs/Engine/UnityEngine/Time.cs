// Stand-in for UnityEngine.Time (Unity engine clock). Each frame advances game time by a fixed step, so runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		private static float s_Time;
		private static float s_UnscaledTime;
		private static float s_DeltaTime;
		private static float s_UnscaledDeltaTime;
		private static int s_FrameCount;
		private static float s_TimeScale = 1f;

		internal static void Advance(float step)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = step;
			s_UnscaledTime += step;
			s_DeltaTime = step * s_TimeScale;
			s_Time += s_DeltaTime;
		}

		internal static void ResetTime()
		{
			s_Time = 0f;
			s_UnscaledTime = 0f;
			s_DeltaTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_FrameCount = 0;
			s_TimeScale = 1f;
		}

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float unscaledTime { get { return s_UnscaledTime; } }
		public static float fixedTime { get { return s_Time; } }
		/// <summary>Follows the frame clock (not the wall clock), so runs repeat.</summary>
		public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
		public static int frameCount { get { return s_FrameCount; } }
	}
}
