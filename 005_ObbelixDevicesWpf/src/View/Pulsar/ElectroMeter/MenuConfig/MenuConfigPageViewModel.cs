/*
 * View model for a page that edits, reads, writes, imports and exports the display-menu
 * configurations of one or more electricity meters. The first device is primary: the page edits
 * its MenuConfigurations, and Write copies them into every other device before each one writes.
 * Delay is the menu switching delay, and DelayMode presents it as an index into a fixed list of
 * steps. Import and Export pick the multi-configuration or single-configuration XML format from
 * the primary device's capability. Every exit from Read and Write calls
 * AsyncCommandHelper.AsyncFinalize on its command.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.MenuStorage;
using Obbelix.Devices.Wpf.Model;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.ElectroMeter;
using Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig.Components;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;
using Obbelix.Wpf.Themes.Controls.Dialogs.Message;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.MenuConfig
{
    public class MenuConfigPageViewModel : LoadingViewModel
    {
        /// <summary>
        /// Import and export both use this filter, whichever XML format the device gets.
        /// </summary>
        private const string FILE_FILTER = "XML файл режимов индикации (*.tvh.em.ms.xml)|*.tvh.em.ms.xml";

        /// <summary>
        /// Selectable delay steps; DelayMode is an index into this array, so it runs from 0 to 6.
        /// </summary>
        private static readonly int[] delayValues = { 0, 3, 5, 10, 15, 20, 30 };

        private Components.MenuConfigModel selectedMenu;
        private int delay;

        public MenuConfigPageViewModel(ElectroMeterModel[] deviceModels)
        {
            Devices = deviceModels;
            ReadCommand = new AsyncCommand(Read, CanRead);
            WriteCommand = new AsyncCommand(Write, CanWrite);
            ImportCommand = new RelayCommand(Import);
            ExportCommand = new RelayCommand(Export);

            // With no devices, PrimaryDevice and SelectedMenu stay null and both CanRead and
            // CanWrite return false; otherwise the page starts on the primary device's first
            // configuration.
            if (Devices.Length > 0)
            {
                PrimaryDevice = Devices[0];

                SelectedMenu = PrimaryDevice.MenuConfigurations[0];
            }
        }

        public ElectroMeterModel[] Devices { get; }

        public ElectroMeterModel PrimaryDevice { get; }

        public Components.MenuConfigModel SelectedMenu
        {
            get => selectedMenu;
            set => Set(ref selectedMenu, value);
        }

        public int DelayMode
        {
            get
            {
                // Returns the index of the first step at least as large as Delay, or the last
                // index for larger values: Delay 7 fails against 0, 3 and 5 and stops at 10,
                // giving 3, and Delay 40 gives 6.
                int mode = 0;
                for (int i = 0; i < delayValues.Length; i++)
                {
                    mode = i;
                    if (Delay <= delayValues[i])
                        break;
                }

                return mode;
            }
            set
            {
                // Compares with the derived mode, not the stored delay, so choosing the mode that
                // already covers Delay leaves an off-step value such as 7 as it is.
                if (DelayMode == value)
                    return;

                // value is used directly as an array index and must be 0 to 6.
                Delay = delayValues[value];
            }
        }

        public int Delay
        {
            get => delay;
            set
            {
                if (delay == value)
                    return;

                // Values outside 0 to 255 throw; a valid change also raises DelayMode, since that
                // is derived from Delay.
                if (value < 0 || value > 255)
                    throw new ArgumentOutOfRangeException(nameof(value));

                delay = value;
                DoPropertyChanged(nameof(Delay));
                DoPropertyChanged(nameof(DelayMode));
            }
        }

        #region Read

        public ICommand ReadCommand { get; }

        public async void Read()
        {
            Loading = LoadingState.Writing;
            var device = PrimaryDevice;
            string errorMessage = null;
            // Runs on the primary device's connection task; failures are caught inside it, and
            // only their message is kept for the dialog shown afterwards.
            await device.CreateConnectionTask(() =>
            {
                try
                {
                    device.ReadMenuConfig();

                    var driver = device.CreateDriver();
                    Delay = driver.NetMenuSwitchDelay;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
            });

            AsyncCommandHelper.AsyncFinalize(ReadCommand);

            Loading = LoadingState.Done;

            if (errorMessage != null)
                MessageDialog.ShowError($"Не удалось прочитать режим индикации - {errorMessage}", "Ошибка");
        }

        public bool CanRead()
        {
            // Reading fills a single device model, so it is offered only when exactly one device
            // is on the page.
            return Devices.Length == 1;
        }

        #endregion Read

        #region Write

        public ICommand WriteCommand { get; }

        public async void Write()
        { 
            // Validation runs before any connection: a zero mask means no item in that
            // configuration is visible.
            if (PrimaryDevice.MenuConfigurations.Any(c => c.Mask == 0UL))
            {
                MessageDialog.ShowError("Не удалось записать меню индикации:\nОдна или несколько конфигураций не заполнены.", "Ошибка");

                AsyncCommandHelper.AsyncFinalize(WriteCommand);

                return;
            }

            foreach (Components.MenuConfigModel menu in PrimaryDevice.MenuConfigurations)
            {
                // A configuration with no required items at all also fails here, because All over
                // an empty sequence is true.
                if (menu.Items.Where(i => i.IsRequired).All(i => !i.IsVisible))
                {
                    var message = "Не удалось записать меню индикации:\nВыберите как минимум один пункт со знаком *";

                    // The configuration name is added only when there is more than one
                    // configuration to tell apart.
                    if (PrimaryDevice.MenuConfigurations.Length > 1)
                    {
                        message += $" в конфигурации \"{menu.Name}\"";
                    }

                    MessageDialog.ShowError(message, "Ошибка");

                    AsyncCommandHelper.AsyncFinalize(WriteCommand);

                    return;
                }
            }

            Loading = LoadingState.Updating;

            string errorMessage = null;
            bool rangeException = false;
            // errorMessage and rangeException are shared by every call of the action for the
            // devices passed in, so later failures overwrite earlier ones, which is why each
            // failure is also written to the log.
            await NetworkDeviceModel.CreateConnectionTask<ElectroMeterModel>(device =>
            {
                try
                {
                    if (device != PrimaryDevice)
                    {
                        // We can't just assign the models since we need keep foreach to function (`collection modified exception` error).
                        for (int i = 0; i < PrimaryDevice.MenuConfigurations.Length; i++)
                        {
                            // Copying is by position, so every other device needs at least as many
                            // configurations as the primary one.
                            device.MenuConfigurations[i].Assign(PrimaryDevice.MenuConfigurations[i]);
                        }
                    }
                    
                    device.WriteMenuConfig();

                    // The delay is written after the menu, so a failed menu write leaves that
                    // device's delay unwritten.
                    var driver = device.CreateDriver();
                    driver.NetMenuSwitchDelay = Delay;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Log.Message($"Не удалось записать режим индикации - {ex.Message}", LoggerLevel.Error);

                    if (ex is PulsarDeviceProtocolException protocolException)
                    {
                        // A protocol error with code 0x06 switches the final dialog to the
                        // unsupported-modes text; a later failure of another kind does not reset
                        // the flag.
                        rangeException = protocolException.Code == 0x06;
                    }
                }
            }, null, Devices);

            AsyncCommandHelper.AsyncFinalize(WriteCommand);

            Loading = LoadingState.Done;

            if (errorMessage != null)
            {
                var message = $"Не удалось записать режим индикации - {errorMessage}";

                if (Devices.Length > 1)
                {
                    message += "\nБолее подробная информация по каждому прибору представлена в журнале программы.";
                }

                if (rangeException)
                {
                    // This text replaces the whole message, including the hint about the log for
                    // several devices.
                    message = "Не удалось записать режим индикации - один или несколько выбранных режимов не поддерживаются данным прибором.\nПроведите процедуру определения прибора и повторите попытку.";
                }
                MessageDialog.ShowError(message, "Ошибка");
            }
        }

        public bool CanWrite()
        {
            return Devices.Length > 0;
        }

        #endregion Write

        #region Import

        public ICommand ImportCommand { get; }

        private void Import()
        {
            string fileName = AppHelper.ShowOpenFileDialog(FILE_FILTER);
            if (fileName == null)
                return;

            string message;

            // A device that supports several configurations tries the multi-configuration file
            // first and falls back to the single format, which then fills SelectedMenu only; the
            // multi-format error is shown only if both attempts fail.
            if (!PrimaryDevice.IsSupportMultiMenuConfigurations)
            {
                message = ImportSingleConfiguration(fileName);
            }
            else
            {
                message = ImportMultipleConfiguration(fileName);

                if (message != null && ImportSingleConfiguration(fileName) is null)
                {
                    message = null;
                }
            }

            if (message is null)
            {
                MessageDialog.ShowSuccess("Файл успешно импортирован!", "Успех");
            }
            else
            {
                MessageDialog.ShowError($"Не удалось импортировать файл:\n{message}", "Ошибка");
            }
        }

        /// <summary>
        /// Returns null on success or an error text; the file must describe the same item set as
        /// SelectedMenu, judged by the XOR-based Id, before its states and delay are taken over.
        /// </summary>
        private string ImportSingleConfiguration(string inputFilePath)
        {
            var menu = new XmlSingleConfigurationMenu();
            if (XmlStorage.LoadFromXmlFile(menu, inputFilePath) == null)
                return "Не удалось открыть файл режимов индикации!";

            if (menu.Id != SelectedMenu.Id)
                return "Файл содержит не подходящую данному устройству структуру режимов индикации";

            MenuDataHelper.Assign(SelectedMenu, menu);
            Delay = menu.Delay;

            return null;
        }

        private string ImportMultipleConfiguration(string inputFilePath)
        {
            var menus = new XmlMenuConfigurations();
            if (XmlStorage.LoadFromXmlFile(menus, inputFilePath) == null)
                return "Не удалось открыть файл режимов индикации!";

            // The count and every Id are checked in order before anything is assigned, so a
            // mismatched file leaves all configurations untouched.
            if (menus.Configurations.Count != PrimaryDevice.MenuConfigurations.Length)
                return "Файл содержит не подходящую данному устройству структуру режимов индикации.";

            for (int i = 0; i < PrimaryDevice.MenuConfigurations.Length; i++)
            {
                if (menus.Configurations[i].Id != PrimaryDevice.MenuConfigurations[i].Id)
                    return "Файл содержит не подходящую данному устройству структуру режимов индикации!";
            }

            for (int i = 0; i < PrimaryDevice.MenuConfigurations.Length; i++)
            {
                MenuDataHelper.Assign(PrimaryDevice.MenuConfigurations[i], menus.Configurations[i]);
            }

            Delay = menus.Delay;

            return null;
        }

        #endregion

        #region Export

        public ICommand ExportCommand { get; }

        private void Export()
        {
            string fileName = AppHelper.ShowSaveFileDialog(FILE_FILTER);

            if (fileName == null)
                return;

            // There is no fallback here: a device that supports several configurations always
            // exports the multi-configuration format.
            bool result = PrimaryDevice.IsSupportMultiMenuConfigurations ? ExportMultipleConfiguration(fileName) : ExportSingleConfiguration(fileName);

            if (result)
            {
                MessageDialog.ShowSuccess("Успешно сохранено!", "Успех");
            }
            else
            {
                MessageDialog.ShowError("Не удалось сохранить файл режимов индикации!", "Ошибка");
            }
        }

        private bool ExportSingleConfiguration(string outputFilePath)
        {
            var file = new XmlSingleConfigurationMenu();
            // Only SelectedMenu goes into the single format, together with the page delay.
            MenuDataHelper.Assign(file, SelectedMenu);
            file.Delay = Delay;

            return XmlStorage.SaveToXmlFile(file, outputFilePath);
        }

        private bool ExportMultipleConfiguration(string outputFilePath)
        {
            var file = new XmlMenuConfigurations()
            {
                Delay = Delay,
                Configurations = PrimaryDevice.MenuConfigurations.Select(c =>
                {
                    // Each configuration is stored with its Name, in the device's order, which
                    // import later checks by index.
                    var model = new XmlMultiplyConfigurationMenu();
                    MenuDataHelper.Assign(model, c);
                    model.Name = c.Name;
                    return model;
                }).ToList()
            };

            return XmlStorage.SaveToXmlFile(file, outputFilePath);
        }
        #endregion
    }
}
