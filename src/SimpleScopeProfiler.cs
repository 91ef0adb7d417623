using System;
using System.Diagnostics;

namespace Bellanor
{
	/// <summary>
	/// using (new SimpleScopeProfiler("label")) { ... } logs the time the block took to the
	/// Profiler category.
	/// </summary>
	public class SimpleScopeProfiler : IDisposable
	{
		string _label;
		Stopwatch _watch;

		public SimpleScopeProfiler(string label)
		{
			_label = label;
			_watch = Stopwatch.StartNew();
		}

		public void Dispose()
		{
			if (_watch == null)
				return;
			_watch.Stop();
			Logger.Log(LogCategory.Profiler, "{0}: {1} ms", _label, _watch.ElapsedMilliseconds);
			_watch = null;
		}
	}
}
