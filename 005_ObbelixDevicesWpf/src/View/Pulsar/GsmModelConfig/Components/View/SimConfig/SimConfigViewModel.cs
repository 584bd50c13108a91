/*
 * Holds the SIM PIN and the PDP APN, which starts as "iot". Each setter trims null-safe input,
 * passes it through StripText, then checks it, keeping the old value when the check fails.
 */
#region

using System;
using System.Linq;

using Obbelix.Helpers.Model.View;

#endregion

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.View.SimConfig
{
    internal sealed class SimConfigViewModel : BaseViewModel
    {
        private string simPin = string.Empty;

        private string pdpApn = "iot";

        public string SimPin
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.simPin;
            }

            set
            {
                var newValue = value ?? string.Empty;
                newValue = newValue.Trim();

                newValue = GsmModemConfigModel.StripText(newValue, 4);

                // After stripping with limit 4, any non-digit character rejects the entry, e.g.
                // "12a4"; an empty string has no characters to fail, so it is accepted and clears
                // the PIN.
                if (newValue.Any(c => c < '0' || c > '9'))
                {
                    return;
                }

                this.Set(ref this.simPin, newValue);
            }
        }

        public string PdpApn
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.pdpApn;
            }

            set
            {
                var newValue = value ?? string.Empty;
                newValue = newValue.Trim();

                newValue = GsmModemConfigModel.StripText(newValue, 24);

                // ValidateText is called here without the second argument that ServerId passes.
                if (!GsmModemConfigModel.ValidateText(newValue))
                {
                    return;
                }

                this.Set(ref this.pdpApn, newValue);
            }
        }
    }
}
