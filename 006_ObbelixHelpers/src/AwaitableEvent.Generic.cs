/*
 * Makes a callback-based event awaitable. The bind delegate given to the constructor receives a
 * callback, and an await completes the first time that callback is invoked, returning the value it
 * was given. Each GetAwaiter call builds a new Awaiter that calls bind again, so every await
 * registers its own callback.
 */
using System;
using System.Runtime.CompilerServices;

namespace Obbelix.Helpers
{
    public sealed class AwaitableEvent<T>
    {
        public delegate void BindCallHandler(Action<T> call);

        public AwaitableEvent(BindCallHandler bind)
        {
            if (bind == null)
            {
                throw new ArgumentNullException(nameof(bind));
            }
            Bind = bind;
        }

        private BindCallHandler Bind { get; }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(this);
        }

        public sealed class Awaiter : INotifyCompletion
        {
            private T result;
            private System.Action continuation;

            internal Awaiter(AwaitableEvent<T> awaitable)
            {
                if (awaitable == null)
                {
                    throw new ArgumentNullException(nameof(awaitable));
                }
                // Bind runs inside the constructor, so a callback fired synchronously completes
                // the awaiter before await checks IsCompleted, and no continuation is scheduled.
                // Calls after the first are ignored. The continuation runs outside the lock, on
                // the callback's thread.
                awaitable.Bind(result =>
                {
                    lock (this)
                    {
                        if (IsCompleted)
                        {
                            return;
                        }
                        this.result = result;
                        IsCompleted = true;
                    }
                    continuation?.Invoke();
                });
            }

            public bool IsCompleted { get; private set; }

            /// <summary>
            /// The check and the store share the callback's lock, so the continuation is never
            /// lost to a value delivered on another thread in between.
            /// </summary>
            public void OnCompleted(System.Action continuation)
            {
                lock (this)
                {
                    if (!IsCompleted)
                    {
                        this.continuation = continuation;
                        return;
                    }
                }
                continuation();
            }

            /// <summary>
            /// Returns default(T) if read before the callback has fired.
            /// </summary>
            public T GetResult()
            {
                return result;
            }
        }
    }
}
