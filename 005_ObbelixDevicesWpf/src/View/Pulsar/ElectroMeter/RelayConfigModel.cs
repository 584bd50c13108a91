/*
 * Holds the view state for a meter's load-disconnect criteria, arranged as groups of bounded
 * numeric parameters. Each CriteriaGroup owns its CriteriaParam list and tracks an arm/disarm
 * state. The groups report changes through property notifications. RelayConfigModel starts with a
 * single group at index 0, and callers add further groups and attach the read and write commands.
 * Clear resets every group back to Unloaded, with each parameter at its minimum.
 */
using System;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter {
    public sealed class RelayConfigModel : BaseViewModel {
        public const string READ_DEVICE_FORMAT =
            "Чтение критериев отключения потреблителя устройства «{0}»...";

        public const string WRITE_DEVICE_FORMAT =
            "Запись критериев отключения потреблителя устройству «{0}»...";

        public const string READ_DEVICE_COMPLETE_FORMAT =
            "Успешно прочитаны критерии отключения потреблителя";

        public const string WRITE_DEVICE_COMPLETE_FORMAT =
            "Успешно записаны критерии отключения потреблителя";

        /// <summary>
        /// Unloaded is the first member, so it is also the default value of a group's state field:
        /// new groups start Unloaded until State is assigned.
        /// </summary>
        public enum CriteriaState {
            Unloaded,
            Unknown,
            Disarm,
            Arm,
            Unlock,
        }

        public sealed class CriteriaParam : BaseViewModel {
            /// <summary>
            /// fracRanks is the number of decimal places used by Text, allowed from 0 to 15. A
            /// minimum equal to the maximum is allowed and gives a fixed parameter.
            /// </summary>
            public CriteriaParam(string name, double minimum, double maximum, int fracRanks = 0) {
                if (string.IsNullOrEmpty(name)) {
                    throw new ArgumentNullException(nameof(name));
                }
                if (fracRanks < 0 || fracRanks > 15) {
                    throw new ArgumentOutOfRangeException(nameof(fracRanks));
                }
                if (double.IsNaN(minimum) || double.IsNaN(maximum) || minimum > maximum) {
                    throw new ArgumentException();
                }

                this.Name = name;
                // The value starts at the minimum, which is also the value Clear restores.
                this.currentValue = minimum;

                this.fracRanks = fracRanks;
                this.minimum = minimum;
                this.maximum = maximum;
            }

            public void Clear() {
                this.Value = this.minimum;
            }

            public string Name { get; private set; }

            private double currentValue;
            public double Value {
                get {
                    return this.currentValue;
                }
                set {
                    // NaN is ignored rather than clamped, so the value always stays within
                    // [minimum, maximum].
                    if (double.IsNaN(value)) {
                        return;
                    }

                    // Clamping comes before the equality test, so an out-of-range assignment that
                    // clamps to the current value raises no notification.
                    value = Math.Max(value, this.minimum);
                    value = Math.Min(value, this.maximum);
                    if (this.currentValue == value) {
                        return;
                    }

                    this.currentValue = value;
                    this.DoPropertyChanged(nameof(this.Value));
                    this.DoPropertyChanged(nameof(this.Text));
                }
            }

            /// <summary>
            /// A standard fixed-point format string, so fracRanks 2 gives "F2" and 3.14159 displays
            /// as "3.14".
            /// </summary>
            private string Format => $"F{this.fracRanks}";
            public string Text {
                get => this.Value.ToString(this.Format);
                set {
                    // Parsing uses the current culture. Unparsable or null input leaves the value
                    // and the displayed text unchanged.
                    if (!double.TryParse(value ?? string.Empty, out var newValue)) {
                        return;
                    }
                    if (this.Value == newValue) {
                        return;
                    }

                    this.Value = newValue;
                    // Text is raised again even when Value did not change. With maximum 10 and
                    // Value already 10, typing "15" clamps back to 10, so the Value setter returns
                    // early. This second notification still makes the box revert to "10".
                    this.DoPropertyChanged(nameof(this.Text));
                }
            }

            private bool isReadonly;
            public bool IsReadonly {
                get => this.isReadonly;
                set {
                    if (this.isReadonly == value) {
                        return;
                    }

                    this.isReadonly = value;
                    this.DoPropertyChanged(nameof(this.IsReadonly));
                }
            }

            private readonly int fracRanks;
            private readonly double minimum;
            private readonly double maximum;
        }

        public sealed class CriteriaGroup : BaseViewModel {
            public CriteriaGroup(int index) {
                // Index selects one bit of a 64-bit mask in IndexTest, so only 0 to 63 are valid.
                if (index < 0 || index > 63) {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                this.Index = index;
                this.Params = new ObservableCollection<CriteriaParam>();
            }

            public void Clear() {
                this.State = CriteriaState.Unloaded;
                foreach (var param in this.Params) {
                    param.Clear();
                }
            }

            /// <summary>
            /// Tests whether this group's bit is set in a device mask. For example, Index 3 checks
            /// the bit with value 8.
            /// </summary>
            public bool IndexTest(ulong mask) {
                return (mask & (1UL << this.Index)) != 0;
            }

            private string name;
            public string Name {
                get => this.name;
                set {
                    if (this.name == value) {
                        return;
                    }

                    this.name = value;
                    this.DoPropertyChanged(nameof(this.Name));
                }
            }

            private bool isActive;
            public bool IsActive {
                get => this.isActive;
                set {
                    if (this.isActive == value) {
                        return;
                    }

                    this.isActive = value;
                    this.DoPropertyChanged(nameof(this.IsActive));
                }
            }

            private CriteriaState state;
            public CriteriaState State {
                get => this.state;
                set {
                    if (this.state == value) {
                        return;
                    }

                    this.state = value;
                    this.DoPropertyChanged(nameof(this.State));
                }
            }

            public IList<CriteriaParam> Params { get; private set; }

            public int Index { get; private set; }
        }

        public RelayConfigModel() {
            this.Groups = new ObservableCollection<CriteriaGroup>() {
                new CriteriaGroup(0) {
                    Name = "Дистанционное отключение",
                },
            };
        }

        public void Clear() {
            foreach (var group in this.Groups) {
                group.Clear();
            }
        }

        public CriteriaGroup GroupByIndex(int index) {
            // First throws InvalidOperationException when no group has the requested index.
            return this.Groups.First(g => g.Index == index);
        }

        public IList<CriteriaGroup> Groups { get; private set; }
        public ICommand ReadCommand { get; set; }
        public ICommand WriteCommand { get; set; }
        /// <summary>
        /// More than one group is required, so the built-in group alone never makes the model
        /// ready. The read and write commands must also be assigned.
        /// </summary>
        public bool IsReady => this.Groups.Count > 1 && this.ReadCommand != null && this.WriteCommand != null;

        private bool supportUnlock;
        public bool SupportUnlock {
            get => this.supportUnlock;
            set {
                if (this.supportUnlock == value) {
                    return;
                }

                this.supportUnlock = value;
                this.DoPropertyChanged(nameof(this.SupportUnlock));
            }
        }
    }
}
