/*
 * Backs the header controls of the GSM modem configuration editor. It covers the activated
 * configuration, forced activation method, pool and write-all flags, port number, schedule mode,
 * and JSON import and export of the selected configuration. Import builds a new
 * ConfigurationViewModel and swaps it into the parent's Configurations list. It then redirects
 * SelectedConfiguration, and ActivatedConfiguration when the two were the same, to the new
 * instance. Export writes the selected configuration's driver model and can replace its ServerId
 * with the serial-number marker. ScheduleMode is read by ConfigurationViewModel.ToDriverModel to
 * decide which schedule fields are exported.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using Newtonsoft.Json;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

using Obbelix.Wpf.Themes.Controls.Dialogs.Message;
using static Obbelix.Wpf.Themes.Controls.Dialogs.Message.MessageDialog;

namespace Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.ControlPanel
{
    internal class HeaderViewModel : BaseViewModel<GsmModemConfigViewModel>
    {
        public ObservableCollection<string> ForceActivationMethods { get; } = new();

        /// <summary>
        /// ScheduleMode 1 is treated as calendar mode (see IsWorkDelayParameterSupported), matching
        /// the second entry here.
        /// </summary>
        public string[] ScheduleModeValues { get; } = new[] { "Период", "Календарь" };


        public HeaderViewModel(GsmModemConfigViewModel parent) : base(parent)
        {
            ExportConfigurationCommand = new RelayCommand(ExportConfiguration);
            ImportConfigurationCommand = new RelayCommand(ImportConfiguration);
        }


        /// <summary>
        /// Import compares this against the selected configuration by reference, so it must hold an
        /// instance from the Configurations list.
        /// </summary>
        ConfigurationViewModel activatedConfiguration;

        public ConfigurationViewModel ActivatedConfiguration
        {
            get => activatedConfiguration;
            set => Set(ref activatedConfiguration, value, notify: true);
        }

        string forceActivationMethod;

        public string ForceActivationMethod
        {
            get => forceActivationMethod;
            set => Set(ref forceActivationMethod, value, notify: true);
        }

        bool isConnectToServerPoolEnabled;

        public bool IsConnectToServerPoolEnabled
        {
            get => isConnectToServerPoolEnabled;
            set => Set(ref isConnectToServerPoolEnabled, value, notify: true);
        }

        bool isWriteAllConfigurationsEnabled;

        public bool IsWriteAllConfigurationsEnabled
        {
            get => isWriteAllConfigurationsEnabled;
            set => Set(ref isWriteAllConfigurationsEnabled, value, notify: true);
        }

        byte selectedMasterSlavePortNumber;

        public byte SelectedMasterSlavePortNumber
        {
            get => selectedMasterSlavePortNumber;
            set => Set(ref selectedMasterSlavePortNumber, value, notify: true);
        }

        public ICommand ImportConfigurationCommand { get; }

        /// <summary>
        /// Replaces the selected configuration in place with one read from a JSON text file; read
        /// and parse failures are reported to the user and leave the list unchanged. Before a
        /// configuration has been read there is none to replace, and it does nothing.
        /// </summary>
        void ImportConfiguration()
        {
            var selectedConfigurationIndex = Parent.Configurations.IndexOf(Parent.SelectedConfiguration);

            if (selectedConfigurationIndex == -1)
            {
                return;
            }

            // A null path means the dialog was cancelled.
            var filePath = AppHelper.ShowOpenFileDialog("Текстовые файлы (*.txt)|*.txt");

            if (filePath is null)
            {
                return;
            }

            string text;

            try
            {
                text = File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                ShowError("Не удалось прочитать файл конфигурации.\n" + ex.Message, "Загрузка конфигурации");

                return;
            }

            PulsarIotDeviceDriver.GsmModemSettings driverConfiguration;

            try
            {
                driverConfiguration = JsonConvert.DeserializeObject<PulsarIotDeviceDriver.GsmModemSettings>(text);
            }
            catch
            {
                ShowError("Не удалось распознать файл конфигурации. Файл поврежден.", "Загрузка конфигурации");

                return;
            }

            // An empty file or the literal text null deserializes to null and is ignored without a
            // message.
            if (driverConfiguration is null)
            {
                return;
            }

            // The constructor resolves the serial-number marker, so an imported marker becomes the
            // connected device's number.
            var importedConfiguration = new ConfigurationViewModel(driverConfiguration, Parent);
            // Assigning through the indexer replaces the item, so the list raises a replace
            // notification instead of a remove and an add.
            Parent.Configurations[selectedConfigurationIndex] = importedConfiguration;

            // This check must run before SelectedConfiguration changes, because it compares
            // against the old selected instance.
            if (ActivatedConfiguration == Parent.SelectedConfiguration)
            {
                ActivatedConfiguration = importedConfiguration;
            }

            Parent.SelectedConfiguration = importedConfiguration;

            ShowSuccess("Успешно.", "Загрузка конфигурации");
        }

        public ICommand ExportConfigurationCommand { get; }

        void ExportConfiguration()
        {
            // Must equal ConfigurationViewModel.SERVER_ID_AUTOSET_SERIAL_NUMBER_MARKER, or import
            // will not recognize the marker.
            const string SERVER_ID_AUTOSET_SERIAL_NUMBER = "$#$SERIAL_NUMBER_AUTOSET$#$";

            var filePath = AppHelper.ShowSaveFileDialog(filter: "Текстовые файлы (*.txt)|*.txt");

            if (filePath is null)
            {
                return;
            }

            var driverSettings = Parent.SelectedConfiguration.ToDriverModel();

            // The question is asked only when the device reports a serial number, because the &&
            // skips the dialog otherwise; the dialog defaults to No.
            var isSetupSerialNumberAsId = Parent.ConnectedDevice.SerialNumber.HasValue && Show(
                "Подставлять в поле \"Идентификатор\" заводской номер прибора?",
                "Экспорт конфигурации",
                MessageDialogIcon.Warning,
                MessageDialogButtons.YesNo,
                MessageDialogButton.No) == MessageDialogButton.Yes;

            if (isSetupSerialNumberAsId)
            {
                // Only the exported copy changes; the on-screen ServerId is left as it is.
                driverSettings.ServerId = SERVER_ID_AUTOSET_SERIAL_NUMBER;
            }

            var text = JsonConvert.SerializeObject(driverSettings, Formatting.Indented);

            try
            {
                File.WriteAllText(filePath, text);

                ShowSuccess("Успешно сохранено.", "Экспорт конфигурации");
            }
            catch (Exception ex)
            {
                ShowError("Не удалось записать файл конфигурации.\n" + ex.Message, "Экспорт конфигурации");
            }
        }

        int scheduleMode;

        public int ScheduleMode
        {
            get => scheduleMode;
            set
            {
                // IsWorkDelayParameterSupported is derived from this value, so its change is
                // raised here too.
                Set(ref scheduleMode, value, notify: true);

                DoPropertyChanged(nameof(IsWorkDelayParameterSupported));
            }
        }

        public bool IsWorkDelayParameterSupported => ScheduleMode == 1; // calendar
    }
}
