/*
 * The value-less counterpart of AwaitableEvent<T>: the bind delegate receives a parameterless
 * callback, and an await completes on that callback's first call. Every await creates a new
 * Awaiter and therefore makes a new bind call.
 */
using System;
using System.Runtime.CompilerServices;

namespace Obbelix.Helpers
{
    public sealed class AwaitableEvent
    {
        public delegate void BindCallHandler(Action call);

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
            private System.Action continuation;

            internal Awaiter(AwaitableEvent awaitable)
            {
                if (awaitable == null)
                {
                    throw new ArgumentNullException(nameof(awaitable));
                }
                // The first call marks completion under the lock, and later calls return early.
                // The stored continuation, if any, runs afterwards outside the lock on the
                // callback's thread. A callback fired during bind completes the awaiter before
                // await checks it.
                awaitable.Bind(() =>
                {
                    lock (this)
                    {
                        if (IsCompleted)
                        {
                            return;
                        }
                        IsCompleted = true;
                    }
                    continuation?.Invoke();
                });
            }

            public bool IsCompleted { get; private set; }

            /// <summary>
            /// The check and the store share the callback's lock: a completion before it runs the
            /// continuation here, one after it finds the stored continuation.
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
            /// There is no value to return; await only needs this method to exist.
            /// </summary>
            public void GetResult()
            {
            }
        }
    }
}
