/*
 * Edits SIM-related configuration: a PIN of digits, an access point name, a network priority index
 * and an MccMnc code entered as text. The code text is the stored state. MccMncCode parses that
 * text on read and writes its value as text. Every text change looks the code up in a list of
 * known entries and sets a bracketed friendly name. Each known entry has a command that writes its
 * code back through MccMncCode, so choosing an entry and typing the code take the same path.
 */
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.View.SimConfig
{
    internal sealed class SimConfigViewModel : BaseViewModel<ConfigurationViewModel>
    {
        #region Внутреннее состояние
        private int networkPriority;

        private string simPin = string.Empty;
        private string mccMncCodeText;
        private string mccMncCodeFriendlyName;

        private string pdpApn = "iot";
        #endregion

        #region Внешний интерфейс
        public string[] NetworkPriorityValues { get; } = new string[] { "2G", "NbIot" };

        public SimConfigViewModel(ConfigurationViewModel parent)
            : base(parent)
        {
            // Each entry holds a reference back to this view model for its command; the first
            // entry has a null code, which also matches blank text in MccMncCodeText.
            KnownMccMncCodes = new List<SupportedMccMncCode>()
            {
                new SupportedMccMncCode(this, null, "Любой оператор"),
                new SupportedMccMncCode(this, 11111, "Пропуск"),
                new SupportedMccMncCode(this, 25001, "МТС"),
                new SupportedMccMncCode(this, 25002, "Мегафон"),
                new SupportedMccMncCode(this, 25039, "Ростелеком"),
                new SupportedMccMncCode(this, 25020, "Теле2"),
                new SupportedMccMncCode(this, 25099, "Билайн"),
                new SupportedMccMncCode(this, 25011, "Yota")
            };
        }

        public string SimPin
        {
            get
            {
                return this.simPin;
            }
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();
                value = ConfigurationViewModel.StripText(value, 4);

                // After trimming and StripText with limit 4, any non-digit character rejects the
                // value; an empty string has no characters, so it is accepted and clears the PIN.
                if (value.Any(c => c < '0' || c > '9'))
                    return;

                this.Set(ref this.simPin, value);
            }
        }

        public string PdpApn
        {
            get
            {
                return this.pdpApn;
            }
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();
                value = ConfigurationViewModel.StripText(value, 24);

                // Same trimming and stripping as the PIN but with limit 24, and the shared
                // ValidateText check decides acceptance instead of a digit test.
                if (!ConfigurationViewModel.ValidateText(value))
                    return;

                this.Set(ref this.pdpApn, value);
            }
        }

        public int NetworkPriority
        {
            get { return this.networkPriority; }
            set { this.Set(ref this.networkPriority, value); }
        }

        public List<SupportedMccMncCode> KnownMccMncCodes { get; }

        public uint? MccMncCode
        {
            get
            {
                // Empty text reads as null. Text that does not parse, including a number too large
                // for uint, is reset to empty inside the getter. That reset raises change
                // notifications and sets the friendly name to that of the null-code entry.
                if (string.IsNullOrEmpty(this.MccMncCodeText))
                    return null;

                try
                {
                    return uint.Parse(this.MccMncCodeText);
                }
                catch
                {
                    this.MccMncCodeText = "";
                    return null;
                }
            }
            set
            {
                // A null value becomes empty text.
                this.MccMncCodeText = (value?.ToString()) ?? "";
            }
        }

        public string MccMncCodeText
        {
            get { return this.mccMncCodeText; }
            set
            {
                // The text is stored before parsing, so unparsable text stays in place and only
                // the friendly name reacts to it.
                this.Set(ref this.mccMncCodeText, value);

                try
                {
                    uint? code = null;

                    // Blank text leaves the code null, and null equals the null code of the first
                    // known entry, so blank text shows that entry's name in brackets. A parse
                    // failure goes to the catch and sets an empty friendly name. For example,
                    // 25001 gives its bracketed name and 12345 gives an empty one.
                    if (!string.IsNullOrWhiteSpace(value))
                        code = uint.Parse(value);

                    var item = this.KnownMccMncCodes
                        .FirstOrDefault(p => (p.Code == code) && (p.Code == code));

                    if (item == null)
                    {
                        this.MccMncCodeFriendlyName = "";
                    }
                    else
                    {
                        this.MccMncCodeFriendlyName = "[" + item.FriendlyName + "]";
                    }

                    return;
                }
                catch
                {
                    this.MccMncCodeFriendlyName = "";
                }
            }
        }

        public string MccMncCodeFriendlyName
        {
            get { return this.mccMncCodeFriendlyName; }
            set { this.Set(ref this.mccMncCodeFriendlyName, value); }
        }
        #endregion
    }

    internal class SupportedMccMncCode
    {
        private readonly SimConfigViewModel parent;

        public SupportedMccMncCode(SimConfigViewModel vm, uint? code, string name)
        {
            this.parent = vm;
            this.Code = code;
            this.FriendlyName = name;

            this.SetMccMncCodeCommand = new RelayCommand(this.SetMccMncCode);
        }

        public uint? Code { get; }
        public string FriendlyName { get; }

        public RelayCommand SetMccMncCodeCommand { get; }

        /// <summary>
        /// Writing MccMncCode turns the code into text, and the text setter then updates the
        /// friendly name; for the null-code entry the text becomes empty.
        /// </summary>
        private void SetMccMncCode()
        {
            this.parent.MccMncCode = this.Code;
        }
    }
}
