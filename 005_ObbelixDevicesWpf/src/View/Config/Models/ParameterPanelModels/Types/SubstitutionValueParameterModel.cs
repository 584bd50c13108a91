using System;
using System.Collections.Generic;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels.Types
{
    /// <summary>
    /// Edits a value together with a use-value flag. The flag is on when the parent's Real value is
    /// above zero. Turning it off writes zero. Turning it on keeps the current value until the user
    /// enters a new one. isSettingValue stops UpdateState from recomputing the flag during this
    /// model's own writes. So while the flag is on, typing "0" leaves it on even though Real
    /// becomes 0.
    /// </summary>
    public sealed class SubstitutionValueParameterModel : BaseViewModel<ParameterPanelModel>
    {
        private bool isUseValue;
        private bool isSettingValue;

        public SubstitutionValueParameterModel(ParameterPanelModel parent)
            : base(parent)
        {
            // The initial flag follows the value: for example, 5 gives on, and 0 or -5 gives off.
            isUseValue = parent.Value.Real > 0;
            Items = new[]
            {
                new BoolItem("Нет", false),
                new BoolItem("Да", true)
            };
        }

        public IList<BoolItem> Items { get; }
        /// <summary>
        /// Falls back to the parameter name when no flag name is configured or it is blank.
        /// </summary>
        public string FlagName => Parent.Info.VisualInfo.SubstitutionValue?.FlagName is { } name && !String.IsNullOrWhiteSpace(name) ? name : Parent.Info.Name;
        /// <summary>
        /// Falls back to a built-in caption when no value name is configured or it is blank.
        /// </summary>
        public string ValueCaption => Parent.Info.VisualInfo.SubstitutionValue?.ValueName is { } name && !String.IsNullOrWhiteSpace(name) ? name : "Значение";

        public bool IsUseValue
        {
            get
            {
                return isUseValue;
            }
            set
            {
                if (isUseValue == value)
                    return;

                isUseValue = value;

                if (!value)
                {
                    // Writing zero calls UpdateState through the parent, which also computes the
                    // flag as off. NotifyState then raises the change again.
                    Parent.Value = ValueData.FromReal(0);
                    NotifyState();
                    return;
                }

                // Turning the flag on writes nothing, so the value keeps what it had, which may be
                // 0.
                NotifyState();
            }
        }

        /// <summary>
        /// Editing needs both the flag on and a writable parameter.
        /// </summary>
        public bool IsValueEnabled => IsUseValue && Parent.ValueKind.IsWriteable;

        public string ValueText
        {
            get { return Parent.ValueText; }
            set
            {
                // Text typed while the flag is off is ignored.
                if (!IsUseValue)
                    return;

                // Keeps UpdateState from resetting the flag from the new value. The finally block
                // clears this even when parsing throws.
                isSettingValue = true;
                try
                {
                    Parent.ValueText = value;
                }
                finally
                {
                    isSettingValue = false;
                }

                NotifyState();
            }
        }

        /// <summary>
        /// Called by ParameterPanelModel after each accepted change of Value.
        /// </summary>
        public void UpdateState()
        {
            if (isSettingValue)
                return;

            isUseValue = Parent.Value.Real > 0;
            NotifyState();
        }

        private void NotifyState()
        {
            DoPropertyChanged(nameof(IsUseValue));
            DoPropertyChanged(nameof(IsValueEnabled));
            DoPropertyChanged(nameof(ValueText));
        }

        /// <summary>
        /// Caption and value pair for the two choices of the flag selector.
        /// </summary>
        public sealed class BoolItem
        {
            public BoolItem(string name, bool value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; }
            public bool Value { get; }
        }
    }
}
