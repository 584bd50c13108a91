/*
 * Holds the state behind the GSM modem configuration screen: the connected device, its
 * configurations, the selected configuration, a password, and error flags. Property changes go
 * through the base Set helper. The SIM info and header view models get this instance so they can
 * read the shared state. SetDeviceContext switches the device, drops the old configurations and
 * makes the Read and Write commands re-query whether they can run.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ConfigurationVisualElement.Components.SimInfo;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ControlPanel;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig
{
    internal sealed class GsmModemConfigViewModel : LoadingViewModel
    {
        public ModemStatisticsModel Statistics { get; } = new ModemStatisticsModel();
        public ObservableCollection<ConfigurationViewModel> Configurations { get; } = new ObservableCollection<ConfigurationViewModel>();

        public GsmModemConfigViewModel()
        {
            // The only command this class creates itself. Read and Write come from outside.
            DownloadGprsConfiguratorCommand = new RelayCommand(DownloadGprsConfigurator);

            // Both child view models receive this instance, so they see the same device and
            // configuration state.
            SimInfoViewModel = new SimInfoViewModel(this);
            HeaderViewModel = new HeaderViewModel(this);
        }

        public SimInfoViewModel SimInfoViewModel { get; }
        public HeaderViewModel HeaderViewModel { get; }

        /// <summary>
        /// These are never assigned here. They must be set before SetDeviceContext runs past its
        /// early return, because that method calls both of them.
        /// </summary>
        public ICommand ReadCommand { get; set; }
        public ICommand WriteCommand { get; set; }
        public ICommand DownloadGprsConfiguratorCommand { get; }

        /// <summary>
        /// Opens a fixed download address through the shell, so the system's default handler takes
        /// it over. The result is not awaited or checked.
        /// </summary>
        private void DownloadGprsConfigurator()
        {
            var psi = new ProcessStartInfo
            {
                FileName = "https://pulsarm.ru/upload/iblock/951/nao2kh03j8wo600x3zo4ajiidsc01wcq.rar",
                UseShellExecute = true
            };
            Process.Start(psi);
        }

        public ConnectedDeviceInfo ConnectedDevice
        {
            get => connectedDevice;
            private set => Set(ref connectedDevice, value);
        }

        public ConfigurationViewModel SelectedConfiguration
        {
            get => selectedConfiguration;
            set => Set(ref selectedConfiguration, value);
        }

        public uint Password
        {
            get => password;
            set => Set(ref password, value);
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set => Set(ref errorMessage, value);
        }

        public bool ManyDevicesConnectedError
        {
            get => manyDevicesConnectedError;
            set => Set(ref manyDevicesConnectedError, value);
        }

        /// <summary>
        /// Returns early only when both the old and the new device are null. Every other call,
        /// including one with the same device, clears the configuration list.
        /// </summary>
        public void SetDeviceContext(ConnectedDeviceInfo device)
        {
            if (ConnectedDevice == null && device == null)
                return;

            ConnectedDevice = device;
            // Configurations belong to the previous device, so they are dropped whenever the
            // device changes.
            Configurations.Clear();
            // Read and Write are enabled by the connected device.
            ReadCommand.DoCanExecuteChanged();
            WriteCommand.DoCanExecuteChanged();
        }

        private ConnectedDeviceInfo connectedDevice;
        private ConfigurationViewModel selectedConfiguration;
        private uint password;
        private string errorMessage;
        private bool manyDevicesConnectedError;
    }
}
