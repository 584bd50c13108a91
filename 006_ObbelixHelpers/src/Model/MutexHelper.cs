/*
 * Lock acquires the mutex at once and returns a token whose Dispose releases it, so a using block
 * holds the mutex for exactly its body.
 */
using System;

namespace Obbelix.Helpers.Model
{
  public static class MutexHelper
  {
    #region Nested Types

    private sealed class SyncToken : IDisposable
    {
      readonly IMutex mutex;

      public SyncToken(IMutex mutex)
      {
        this.mutex = mutex;
        mutex.Acquire();
      }

      public void Dispose()
      {
        this.mutex.Release();
      }
    }

    #endregion

    public static IDisposable Lock(this IMutex mutex)
    {
      return new SyncToken(mutex);
    }
  }
}
