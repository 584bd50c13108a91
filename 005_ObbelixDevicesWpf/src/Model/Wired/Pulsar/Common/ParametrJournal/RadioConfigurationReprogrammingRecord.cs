/*
 * Describes a journal entry for a reprogrammed radio configuration as a tree. The record holds
 * blocks, each block holds fields and optional queues, and each queue pairs an attempts field with
 * a delay field. Only IsExpanded goes through the base class's Set. The collections are created
 * once with getter-only properties, so callers fill them rather than replace them.
 */
using System;
using System.Collections.ObjectModel;
using Obbelix.Helpers.Model.View;

#nullable enable
namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal {
    public sealed class RadioConfigurationReprogrammingRecord : BaseViewModel, IParametrJournalRecord {
        private bool isExpanded;

        public int Number { get; set; }
        public DateTime DateTime { get; set; }
        public string? Interface { get; set; }
        public ushort ConfigurationNumber { get; set; }
        public string? ShortDescription { get; set; }
        public bool IsExpanded {
            get => isExpanded;
            set => Set(ref isExpanded, value);
        }
        public ObservableCollection<RadioConfigurationBlock> Blocks { get; } = new ObservableCollection<RadioConfigurationBlock>();
    }

    public sealed class RadioConfigurationBlock {
        public string? Name { get; set; }
        public ObservableCollection<RadioConfigurationField> Fields { get; } = new ObservableCollection<RadioConfigurationField>();
        public ObservableCollection<RadioConfigurationQueue> Queues { get; } = new ObservableCollection<RadioConfigurationQueue>();
        /// <summary>
        /// Computed from Queues.Count on each read, so it reflects queues added later.
        /// </summary>
        public bool HasQueues => Queues.Count > 0;
    }

    public sealed class RadioConfigurationQueue {
        public string? Name { get; set; }
        public RadioConfigurationField? Attempts { get; set; }
        public RadioConfigurationField? Delay { get; set; }
    }

    public sealed class RadioConfigurationField {
        public string? Name { get; set; }
        public string? Value { get; set; }
        public string? OldValue { get; set; }
        public bool HasOldValue => !string.IsNullOrEmpty(OldValue);
        /// <summary>
        /// Ordinal comparison is exact, so Value "5" with OldValue "05" counts as changed. A null
        /// or empty OldValue never does.
        /// </summary>
        public bool IsChanged => HasOldValue && !string.Equals(Value, OldValue, StringComparison.Ordinal);
        public bool IsPassword { get; set; }
    }
}
