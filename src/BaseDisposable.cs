/*
 * Subclasses override CleanUpManaged and CleanUpUnmanaged. An explicit Dispose runs both steps and
 * suppresses finalization, the finalizer runs only the unmanaged step, and the disposed flag makes
 * any later call a no-op.
 */
using System;

///
/// Implementation of dispose pattern.
///
public abstract class BaseDisposable : IDisposable
{
	private bool disposed;

	protected BaseDisposable()
	{
		
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (!disposed)
		{
			// Managed cleanup runs only on the explicit path, because during finalization
			// referenced objects may already have been finalized.
			if (disposing)
			{
				CleanUpManaged();
			}

			CleanUpUnmanaged();

			disposed = true;
		}
	}

	protected virtual void CleanUpManaged()
	{
		
	}
	
	protected virtual void CleanUpUnmanaged()
	{
		
	}

	~BaseDisposable()
	{
		Dispose(false);
	}
}
