/*
 * Holds one journal entry for a reprogrammed parameter: its time, interface, number and name, an
 * unsupported flag, and its new and old values as strings.
 */
using System;

#nullable enable
namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal {
    public sealed class ParameterReprogrammingRecord : IParametrJournalRecord {
        public int Number { get; set; }
        public DateTime DateTime { get; set; }
        public string? Interface { get; set; }
        public ushort ParameterNumber { get; set; }
        public string? Name { get; set; }
        public bool IsUnsupported { get; set; }
        public string? NewValue { get; set; }
        public string? OldValue { get; set; }
    }
}
