/*
 * A base for Unity components with dispose hooks. Dispose(bool) runs them at most once, from
 * Dispose or the finalizer, and skips managed cleanup when finalizing.
 */
using System;
using UnityEngine;

namespace Jalrarex.Unity
{
  public abstract class DisposableMonoBehaviour : MonoBehaviour, IDisposable
  {
    // Private data

    private bool _disposed;

    // Initialization

    protected DisposableMonoBehaviour()
    {
    }

    // Public operations

    public void Dispose()
    {
      Dispose(true);
      // Cleanup has already run, so the finalizer would only repeat a guarded no-op.
      GC.SuppressFinalize(this);
    }

    // Protected operations

    protected void Dispose(bool disposing)
    {
      if (_disposed)
        return;

      // The finalizer passes false because managed objects it refers to may already be finalized.
      if (disposing)
      {
        // free managed resources
        DisposeManagedResources();
      }

      // free unmanaged resources
      DisposeUnmanagedResources();

      _disposed = true;
    }

    protected virtual void DisposeManagedResources()
    {
    }

    protected virtual void DisposeUnmanagedResources()
    {
    }

    // Pseudo-destructor

    ~DisposableMonoBehaviour()
    {
      Dispose(false);
    }
  }
}
