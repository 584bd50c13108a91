/*
 * Holds PPP login settings: a flag for whether authentication is used, a username and a password.
 * Both text setters trim null-safe input, skip unchanged values, pass the text through StripText
 * with limit 24 and ValidateText, and on success update the flag from that text before storing it.
 */
#region

using System;

using Obbelix.Helpers.Model.View;

#endregion

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.View.PppAuth
{
    internal sealed class PppAuthViewModel : BaseViewModel
    {
        private bool isPppAuthUsed;

        private string pppUsername = string.Empty;

        private string pppPassword = string.Empty;

        public bool IsPppAuthUsed
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.isPppAuthUsed;
            }

            set
            {
                this.Set(ref this.isPppAuthUsed, value, nameof(this.IsPppAuthUsed), false);
            }
        }

        public string PppUsername
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.pppUsername;
            }

            set
            {
                var newValue = value ?? string.Empty;
                newValue = newValue.Trim();

                // The unchanged check compares trimmed but not yet stripped text, so input that
                // strips down to the current value still runs the rest of the setter.
                if (this.pppUsername == newValue)
                {
                    return;
                }

                newValue = GsmModemConfigModel.StripText(newValue, 24);

                if (!GsmModemConfigModel.ValidateText(newValue))
                {
                    return;
                }

                // The flag follows whichever of username or password was set last: clearing the
                // password sets it false even while a username remains. It changes before the new
                // username is stored.
                this.IsPppAuthUsed = !string.IsNullOrWhiteSpace(newValue);
                this.Set(ref this.pppUsername, newValue);
            }
        }

        public string PppPassword
        {
            get
            {
                // ReSharper disable once ArrangeThisQualifier
                return this.pppPassword;
            }

            set
            {
                var newValue = value ?? string.Empty;
                newValue = newValue.Trim();

                if (this.pppPassword == newValue)
                {
                    return;
                }

                newValue = GsmModemConfigModel.StripText(newValue, 24);

                if (!GsmModemConfigModel.ValidateText(newValue))
                {
                    return;
                }

                this.IsPppAuthUsed = !string.IsNullOrWhiteSpace(newValue);
                this.Set(ref this.pppPassword, newValue);
            }
        }
    }
}
