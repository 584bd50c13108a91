/*
 * Holds only a server port for binding, with the same range rule as the client settings port.
 */
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.ServerSettings
{
    internal sealed class ServerSettingsViewModel : BaseViewModel
    {
        #region Внутреннее состояние
        private ushort serverPort = 4000;
        #endregion

        #region Внешний интерфейс
        public ushort ServerPort
        {
            get
            {
                return this.serverPort;
            }

            // Ports below 1024 are ignored without any message, and the previous value, initially
            // 4000, stays.
            set
            {
                //1024 IANA - UDP or TCP, Registered Ports
                //65535 IANA - UDP or TCP, Dynamic and/or Private Ports
                if (value >= 1024 && value <= 65535)
                    this.Set(ref this.serverPort, value);
            }
        }
        #endregion
    }
}
