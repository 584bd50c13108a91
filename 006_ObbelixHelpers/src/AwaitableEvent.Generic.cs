using System;
using System.Runtime.CompilerServices;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Awaitable wrapper for a callback that delivers one value of T, which becomes the await
    /// result.
    /// </summary>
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
                // Bind runs immediately; a synchronous callback completes the awaiter before it is
                // awaited.
                awaitable.Bind(result =>
                {
                    if (IsCompleted)
                    {
                        return;
                    }
                    // Result is stored before IsCompleted is set, so an awaiter seeing completion
                    // always has the value.
                    this.result = result;
                    IsCompleted = true;
                    continuation?.Invoke();
                });
            }

            public bool IsCompleted { get; private set; }

            public void OnCompleted(System.Action continuation)
            {
                if (IsCompleted)
                {
                    continuation();
                    return;
                }
                this.continuation = continuation;
            }

            /// <summary>
            /// Returns default(T) if read before the callback fires.
            /// </summary>
            public T GetResult()
            {
                return result;
            }
        }
    }
}
