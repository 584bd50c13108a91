/*
 * Abstract base for console interactions: it requires an iconic header at construction and exposes
 * it read-only beside subclass-supplied content. Attach, detach and dispose are empty hooks for
 * subclasses to override.
 */
using System;

namespace Obbelix.Helpers.Model.Interactions {
    public abstract class InteractionConsole : Interaction, IInteractionConsole, IDisposable {
        public IIconicHeader Header { get; private set; }
        public abstract object Content { get; }

        protected InteractionConsole(IInteractionFactory sourceFactory, IIconicHeader header)
            : base(sourceFactory) {
            // A header is mandatory, so Header is never null after construction.
            if (header == null) {
                throw new ArgumentNullException(nameof(header));
            }
            Header = header;
        }

        public virtual void Dispose() {
        }

        public virtual void OnAttached() {
        }

        public virtual void OnDetached() {
        }
    }
}
