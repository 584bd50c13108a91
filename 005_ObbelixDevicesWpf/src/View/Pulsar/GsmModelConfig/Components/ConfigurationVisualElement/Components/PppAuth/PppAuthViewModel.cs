using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.PppAuth
{
    /// <summary>
    /// PPP login settings; the auth flag is on while the edited field or the username is non-blank.
    /// </summary>
    internal sealed class PppAuthViewModel : BaseViewModel
    {
        #region Внутреннее состояние
        private bool isPppAuthUsed;
        private string pppUsername = string.Empty;
        private string pppPassword = string.Empty;
        #endregion

        #region Внешний интерфейс
        public bool IsPppAuthUsed
        {
            get
            {
                return isPppAuthUsed;
            }
            set
            {
                // Raised like the text fields: the user and password fields are enabled by it.
                this.Set(ref this.isPppAuthUsed, value);
            }
        }

        public string PppUsername
        {
            get
            {
                return this.pppUsername;
            }
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();

                // The equality check comes before truncation, so re-entering the same trimmed text
                // leaves IsPppAuthUsed unchanged.
                if (this.pppUsername == value)
                    return;

                value = ConfigurationViewModel.StripText(value, 24);

                if (!ConfigurationViewModel.ValidateText(value))
                    return;

                // The edited field decides the flag here: clearing the username sets it
                // false even while a password is still filled in.
                this.IsPppAuthUsed = !string.IsNullOrWhiteSpace(value);
                this.Set(ref this.pppUsername, value);
            }
        }

        public string PppPassword
        {
            get
            {
                return this.pppPassword;
            }
            set
            {
                value = value ?? string.Empty;
                value = value.Trim();

                if (this.pppPassword == value)
                    return;

                value = ConfigurationViewModel.StripText(value, 24);

                if (!ConfigurationViewModel.ValidateText(value))
                    return;

                this.IsPppAuthUsed = !string.IsNullOrWhiteSpace(value) || !string.IsNullOrWhiteSpace(this.pppUsername);
                this.Set(ref this.pppPassword, value);
            }
        }
        #endregion
    }
}
