using System;

namespace Bellanor
{
	/// <summary>
	/// Base of the game's disposable services (Game, Chat, SocketManager, Machine): Dispose runs
	/// Dispose(true) once; subclasses release their resources in the override and call base.
	/// </summary>
	public abstract class Disposable : IDisposable
	{
		bool _disposed = false;
		protected bool disposed { get { return _disposed; } }

		public void Dispose()
		{
			// A second call does nothing, so owners may dispose defensively.
			if (_disposed)
				return;

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			_disposed = true;
		}
	}
}
