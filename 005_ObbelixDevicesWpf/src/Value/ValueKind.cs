/*
 * Base for value kinds, each identified by a Guid parsed from its id text; ParamKindInfo uses that
 * Guid as its own Id.
 */
using System;

namespace Obbelix.Devices.Wpf.Value
{
    /// <summary>Тип данных.</summary>
    public abstract class ValueKind
    {
        protected internal ValueKind(string id)
        {
            Id = new Guid(id);
        }

        /// <summary>Идентификатор.</summary>
        public Guid Id { get; private set; }
    }
}
