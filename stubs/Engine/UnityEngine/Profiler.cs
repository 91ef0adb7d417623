// Stand-in for UnityEngine.Profiler (Unity 5.x engine profiler, pre-5.5 namespace): memory figures of this process.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Profiler
	{
		public static uint GetMonoUsedSize()
		{
			return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue);
		}

		public static uint GetTotalReservedMemory()
		{
			return (uint)Math.Min(Process.GetCurrentProcess().VirtualMemorySize64, uint.MaxValue);
		}

		public static uint GetTotalAllocatedMemory()
		{
			return (uint)Math.Min(Process.GetCurrentProcess().WorkingSet64, uint.MaxValue);
		}
	}
}
