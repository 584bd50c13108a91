/*
 * Runs a console for a Pulsar device's 2G/NB-IoT modem settings over one connection, with the
 * driver fixed at address 0. A one-second clock tick starts a background refresh. The refresh
 * identifies the device, probes its features once for each newly seen device, and then keeps
 * polling statistics, SIM data and the activated configuration. The Read and Write commands move
 * one or several modem configurations between the device and the view model, and select the
 * device's editable configuration number before each per-configuration access. All driver work
 * runs through ConnectionProviderHelper.CreateTask under a TaskJobBase that is replaced on each
 * run and cancelled on detach. Calls the device rejects with protocol code 5 are retried by
 * DriverTransactionWrapper after a password is obtained and sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obbelix.Connections.Model;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.Data;
using Obbelix.Devices.Wpf.View.Pulsar;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.PasswordDialog;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Themes.Controls.Dialogs.Message;
using static Obbelix.Devices.Drivers.Wired.Pulsar.PulsarIotDeviceDriver;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.Tools
{
    /// <summary>
    /// Пульсар: настройка GSM-модема
    /// </summary>
    public sealed class PulsarGsmModemConfigTool : VisualTool, IInteractionConsoleShowClock
    {
        /// <summary>
        /// Job for the clock-driven refresh. BackgroundRefreshData replaces it on every tick, and
        /// OnDetached cancels the latest one.
        /// </summary>
        private TaskJobBase backgroundJob;
        /// <summary>
        /// Job for the current Read or Write run. Each command replaces it, so OnDetached cancels
        /// only the most recent run.
        /// </summary>
        private TaskJobBase taskJob;
        private readonly IConnectionProvider connection;
        private readonly PulsarIotDeviceDriver driver;
        /// <summary>
        /// Created on attach and replaced by UnblockDevice each time it shows the dialog. After a
        /// dialog is shown, the remember flag and password are read back from this instance.
        /// </summary>
        private PasswordDialog passwordDialog;
        private readonly GsmModemConfigView panel;
        /// <summary>
        /// Shared state for every step. ConnectedDevice holds the capability flags that decide
        /// which parameters are read, written and polled. Configurations holds one entry per modem
        /// configuration.
        /// </summary>
        private readonly GsmModemConfigViewModel viewModel;
        /// <summary>
        /// Executed on every clock tick through SafeExecute. Each exit path of
        /// BackgroundRefreshData calls AsyncFinalize on it.
        /// </summary>
        private readonly AsyncCommand backgroundRefreshDataCommand;
        private readonly IInteractionFactory factory;

        /// <summary>
        /// Конструктор
        /// </summary>
        public PulsarGsmModemConfigTool(IConnectionProvider connection) : base(new IconicHeader("Настройка GSM модуля", "Device.Pulsar.Common.Console.Gsm"))
        {
            this.connection = connection;
            // The driver always talks to address 0 on the given connection. GetConnectedDevice
            // reads the device's real address through it.
            driver = new PulsarIotDeviceDriver { Address = 0, Connection = connection };
            factory = InteractionFactory.Static(this);

            // Reading and writing are both enabled only when a supported device is in context (see
            // CanReadCommandExecute and CanWriteCommandExecute).
            viewModel = new GsmModemConfigViewModel
            {
                ReadCommand = new AsyncCommand(Read, CanReadCommandExecute),
                WriteCommand = new AsyncCommand(Write, CanWriteCommandExecute)
            };

            backgroundRefreshDataCommand = new AsyncCommand(BackgroundRefreshData);

            panel = new GsmModemConfigView
            {
                DataContext = viewModel
            };
        }


        /// <summary>
        /// Chooses between two paths. If the device answering now equals the one already in
        /// context, only the changing values are polled. Otherwise the new device's capabilities
        /// are probed, it becomes the context, and a full read is started. If nothing answers, the
        /// context is cleared.
        /// </summary>
        private async void BackgroundRefreshData()
        {
            backgroundJob = new TaskJobBase();

            var connectedDevice = await GetConnectedDevice();
            if (connectedDevice == null)
            {
                viewModel.SetDeviceContext(null);
                AsyncCommandHelper.AsyncFinalize(backgroundRefreshDataCommand);
                return;
            }

            // Equals compares the fresh info with the stored one, so a different device on the
            // same connection takes the else branch and is probed again.
            if (viewModel.ConnectedDevice?.Equals(connectedDevice) == true)
            {
                // With a single configuration there is nothing to choose between, so the
                // activated-configuration poll runs only for two or more.
                if (viewModel.Configurations.Count > 1)
                {
                    // множественные конфигурации
                    await RefreshActivatedConfiguration();
                }

                if (viewModel.ConnectedDevice.IsStatisticSupported)
                {
                    await RefreshStatistics();
                }

                if (viewModel.ConnectedDevice.IsExtraStatisticSupported)
                {
                    await RefreshExtraStatistics();
                }

                if (viewModel.ConnectedDevice.CanReadSimInfo)
                {
                    await RefreshSimInfo();
                }

                if (viewModel.ConnectedDevice.CanReadIpAddress)
                {
                    await RefreshIpAddress();
                }

                AsyncCommandHelper.AsyncFinalize(backgroundRefreshDataCommand);
            }
            else
            {
                // The probe must finish before SetDeviceContext so that the view model receives
                // filled capability flags. ReadCommand runs last because Read depends on those
                // flags.
                await GetDeviceConfiguration(connectedDevice);
                viewModel.SetDeviceContext(connectedDevice);
                AsyncCommandHelper.AsyncFinalize(backgroundRefreshDataCommand);       // выключить фоновый опрос, т.к. нужно его сменить устройству

                RelayCommandHelper.SafeExecute(viewModel.ReadCommand);
            }
        }

        #region BackgroundRefreshData
        /// <summary>
        /// Polls which configuration the device is using. The number is 1-based: a reported 3
        /// selects Configurations[2]. Numbers outside the list, or a failed read, leave the current
        /// selection unchanged.
        /// </summary>
        private async Task RefreshActivatedConfiguration()
        {
            byte? activatedConfigurationNumber = null;
            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                try
                {
                    activatedConfigurationNumber = driver.NetGsmActivatedConfigurationNumber;
                }
                catch (DeviceException)
                {
                }
            }, (ITaskJobBase)backgroundJob);

            if (activatedConfigurationNumber.HasValue)
            {
                int index = activatedConfigurationNumber.Value - 1;
                if (index >= 0 && index < viewModel.Configurations.Count)
                {
                    viewModel.HeaderViewModel.ActivatedConfiguration = viewModel.Configurations[index];
                }
            }
        }


        /// <summary>
        /// Statistics are copied into the view model only when the read succeeded. A
        /// DeviceException leaves the previous values on screen.
        /// </summary>
        private async Task RefreshStatistics()
        {
            GsmConnectionStatistic driverStatistic = null;
            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                try
                {
                    driverStatistic = driver.NetGsmConnectionStatistic;
                }
                catch (DeviceException)
                {
                }
            }, (ITaskJobBase)backgroundJob);

            if (driverStatistic != null)
            {
                viewModel.Statistics.Assign(driverStatistic);
            }
        }

        private async Task RefreshExtraStatistics()
        {
            GsmConnectionExtraStatistic driverExtraStatistic = null;
            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                try
                {
                    driverExtraStatistic = driver.NetGsmConnectionExtraStatistic;
                }
                catch (DeviceException)
                {
                }
            }, (ITaskJobBase)backgroundJob);

            // Assign is called even when the read failed, in which case the argument is null.
            viewModel.Statistics.Extra.Assign(driverExtraStatistic);
        }

        /// <summary>
        /// All four SIM values are read in one task. If one read throws, the rest keep null, and
        /// every field is still written to the view model, so a failure blanks the values not yet
        /// read.
        /// </summary>
        private async Task RefreshSimInfo()
        {
            string iccid = null;
            string imei = null;
            string imsi = null;
            string firmware = null;
            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                try
                {
                    iccid = driver.ActiveSimCardInfo.NetActiveSimIccid;
                    imei = driver.ActiveSimCardInfo.NetActiveSimImei;
                    imsi = driver.ActiveSimCardInfo.NetActiveSimImsi;
                    firmware = driver.ActiveSimCardInfo.NetActiveSimFirmware;
                }
                catch (DeviceException)
                {
                }
            }, (ITaskJobBase)backgroundJob);

            viewModel.SimInfoViewModel.Iccid = iccid;
            viewModel.SimInfoViewModel.Imei = imei;
            viewModel.SimInfoViewModel.Imsi = imsi;
            viewModel.SimInfoViewModel.Firmware = firmware;
        }

        private async Task RefreshIpAddress()
        {
            // Starts as an empty array so that a failed read falls into the length check below and
            // clears the IP.
            byte[] ip = new byte[0];
            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                try
                {
                    ip = driver.NetActiveSimIpAddress;
                }
                catch (DeviceException)
                {
                }
            }, (ITaskJobBase)backgroundJob);

            if (ip.Length != 4)
            {
                viewModel.SimInfoViewModel.Ip = null;
                return;
            }

            viewModel.SimInfoViewModel.Ip = $"{ip[0]}.{ip[1]}.{ip[2]}.{ip[3]}";
        }
        #endregion

        #region Help methods
        /// <summary>
        /// Обработчик исключений при работе с драйвером
        /// </summary>
        /// <param name="action">Действие, связанное с драйвером</param>
        /// <returns><see langword="true"/> - действие успешно выполнено, <see langword="false"/> - случилась проблема с паролем</returns>
        private bool DriverTransactionWrapper(Action action)
        {
            // Repeats the action until it either completes or the user refuses to give a password.
            // Each protocol error with code 5 asks UnblockDevice for a password and tries again.
            // Any other code, and any other exception type, propagates at once. Because success is
            // the only way to return, the method returns true or throws.
            bool isUserRefuseToUsePassword = false;
            bool isDone = false;
            while (!isUserRefuseToUsePassword && !isDone)
            {
                try
                {
                    action();
                    isDone = true;
                }
                catch (PulsarDeviceProtocolException ex)
                {
                    if (ex.Code != 5)
                    {
                        throw;
                    }
                    // иначе запросить пароль и повторить попытку

                    viewModel.ConnectedDevice.Password = UnblockDevice(viewModel.ConnectedDevice.Password);
                    if (viewModel.ConnectedDevice.Password == null)
                    {
                        isUserRefuseToUsePassword = true;
                    }
                }
            }

            if (isUserRefuseToUsePassword)
            {
                // Refusal becomes a plain Exception. Callers that catch only DeviceException let
                // it through, so it can cancel a whole Read, Write or probe.
                throw new Exception("Операция отменена.");
            }

            return isDone;
        }


        /// <summary>
        /// Попытка отпровки устройства от блокировки
        /// </summary>
        /// <param name="password">Значение пароля</param>
        /// <returns>Пароль, если отправка была успешной. Иначе <see langword="null"/></returns>
        private uint? UnblockDevice(uint? password = null)
        {
            bool? isPasswordValid = null;
            bool isDialogShown = false;
            var properties = new Properties();
            properties.Load();

            // Source order for the password: the argument first, then the stored one if the
            // remember flag is set, then a dialog inside the loop.
            password ??= properties.Remember2GPassword ? properties.Password2G : null;

            // Loop rule: NetSetPassword returning false clears the password, so the next pass
            // shows the dialog with the invalid-password flag set. True ends the loop with that
            // password. An exception or a cancelled dialog ends it with null. For example, a wrong
            // stored password leads to one dialog. A correct password typed there exits with
            // isDialogShown true, so it gets saved.
            do
            {
                if (password == null)
                {
                    isDialogShown = true;
                    // The dialog is created and shown through Caller.Gui, because this method runs
                    // inside connection tasks rather than on the UI side.
                    Caller.Gui(() =>
                    {
                        passwordDialog = new PasswordDialog();
                        if (isPasswordValid == false)
                        {
                            passwordDialog.InvalidPasswordError = true;
                        }
                        password = passwordDialog.ShowDialog();
                    }
                    );

                    if (password == null)
                    {
                        isPasswordValid = null;
                        Log.Message("Операция отменена (пользователь отказался вводить пароль)", LoggerLevel.Warning);
                        break;
                    }
                }

                try
                {
                    // The same value is passed for both password arguments. The result decides
                    // whether to ask again, and any failure counts as giving up.
                    isPasswordValid = driver.NetSetPassword(password.Value, password.Value);
                }
                catch 
                {
                    isPasswordValid = null;
                }

                if (isPasswordValid == false)
                {
                    password = null;
                }
            }
            while (isPasswordValid == false);

            // Null reaches the caller, and DriverTransactionWrapper treats it as the user
            // refusing.
            if (isPasswordValid == null)
            {
                return null;
            }

            // The remember flag and the password are saved from a dialog shown by this call; a
            // stored or passed password leaves what is stored as it is.
            if (isDialogShown)
            {
                properties.Remember2GPassword = passwordDialog.RememberPassword;
                properties.Password2G = passwordDialog.Password;
                properties.Save();
            }

            return password;
        }
        #endregion

        #region Get device configuration
        /// <summary>
        /// Identifies whatever answers at address 0 by reading version, address and info. Both
        /// version and info must be non-null to build a ConnectedDeviceInfo. When info has no
        /// complex name, the display name falls back to "Устройство:" plus the legacy type code.
        /// </summary>
        private async Task<ConnectedDeviceInfo> GetConnectedDevice()
        {
            ConnectedDeviceInfo deviceInfo = null;
            bool lastTransactionHasData = false;

            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                try
                {
                    // проверка на существование устройства и поддерживается ли протокол
                    connection.Stream.TransferEvent += CallbackForValueRead;
                    var version = driver.NetVersion;
                    var address = driver.NetAddress;
                    var info = driver.NetInfo;
                    if (version != null && info != null)
                    {
                        deviceInfo = new ConnectedDeviceInfo(version, address, info.GetComplexName() ?? $"Устройство: {info.LegacyTypeCode}");
                    }

                    // A successful probe clears the flag, so a previous many-devices warning
                    // disappears once one device answers cleanly.
                    viewModel.ManyDevicesConnectedError = false;
                }
                catch (DeviceException ex)
                {
                    // A timeout or bad-content error after non-empty incoming data means a reply
                    // arrived but could not be used. Only that combination raises the many-devices
                    // warning, while a silent line leaves the flag as it was.
                    if ((ex is NetworkDeviceTimeoutException || ex is NetworkDeviceBadContentException) && lastTransactionHasData)
                    {
                        viewModel.ManyDevicesConnectedError = true;
                    }
                }
                finally
                {
                    // Unsubscribing in finally keeps the local handler from staying attached to
                    // the stream after this probe, whether it succeeded or failed.
                    connection.Stream.TransferEvent -= CallbackForValueRead;
                }
            }, backgroundJob);

            return deviceInfo;

            // если устройство ответило, значит, мы попались его эходанным
            void CallbackForValueRead(byte[] data, TransferDirection transferDirection)
            {
                if (transferDirection != TransferDirection.Incoming)
                {
                    return;
                }

                // Only the most recent incoming packet counts. An empty packet after a non-empty
                // one resets the flag to false.
                lastTransactionHasData = data.Length > 0;
            }
        }

        /// <summary>
        /// Fills the capability flags of a freshly seen device in one connection task. Probes run
        /// in a fixed order, and IsDeviceSupported is checked first so that an unsupported device
        /// stops there. The outer catch swallows everything, so a probe that throws leaves it and
        /// all later flags at their defaults.
        /// </summary>
        private async Task GetDeviceConfiguration(ConnectedDeviceInfo deviceInfo)
        {
            if (!deviceInfo.IsDeviceSupported)
            {
                return;
            }

            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                try
                {
                    deviceInfo.IsDeviceSupported = DetemineIsDeviceSupported();
                    if (!deviceInfo.IsDeviceSupported)
                    {
                        return;
                    }

                    deviceInfo.SerialNumber = DetermineSerialNumber();

                    deviceInfo.IsStatisticSupported = DetermineIsStatisticSupported();

                    var extraStatistic = DetermineIsExtraStatisticSupported();
                    deviceInfo.IsExtraStatisticSupported = extraStatistic != null;
                    // With no extra statistics to read, server mode is assumed supported.
                    // Otherwise the device's own report decides.
                    deviceInfo.IsServerModeSupported = extraStatistic?.IsServerModeSupported ?? true;

                    deviceInfo.IsScheduleModeChangeSupportedOld = DetermineIsScheduleModeChangeSupportedOld();
                    deviceInfo.IsScheduleModeChangeSupportedSmart = DetermineIsScheduleModeChangeSupportedSmart();
                    deviceInfo.IsAdditionalConnectAttemptsSupported = DetermineIsAdditionalConnectAttemptsSupported();
                    // The local function returns true for the old firmware that must not get the
                    // schedule write, hence the negation. Product 51 with software 12 gives false
                    // here, and software 13 gives true.
                    deviceInfo.IsEnableScheduleWriteSupported = !DetermineIsEnableScheduleWriteSupported();
                    deviceInfo.IsConnectEveryDayModeInScheduleCalendarSupported = DetermineIsConnectEveryDayModeInScheduleCalendarSupported();
                    deviceInfo.GsmModemConfigurationsCount = DetermineGsmModemConfigurationsCount();
                    deviceInfo.CanActivateConfigurations = DetermineCanActivateConfigurations();
                    deviceInfo.CanReadSimInfo = DetermineCanReadSimInfo();
                    deviceInfo.CanReadIpAddress = DetermineCanReadIpAddress();
                    deviceInfo.CanSetNetworkTypePriority = DetermineCanSetNetworkTypePriority();
                    deviceInfo.CanConnectToServerPool = DetermineCanConnectToServerPool();
                    var masterModePort = DetermineIsMasterModeSupport();
                    deviceInfo.IsMasterModeSupported = masterModePort != null;
                    // An unsupported master mode still gets an empty port list rather than null.
                    deviceInfo.MasterModePorts = masterModePort ?? Array.Empty<byte>();
                    deviceInfo.IsMccMncCodeSupported = DetemineIsMccMncCodeSupported();
                }
                catch
                {

                }
            }, backgroundJob);

            #region local functions
            bool DetemineIsDeviceSupported()
            {
                GsmModemSettings v = TryRead(() => driver.NetGsmModemSettings);
                return v != null;
            }

            // Here T is inferred as uint, not uint?, so a failed read of parameter 3 yields 0,
            // which is then converted to a uint? holding 0.
            uint? DetermineSerialNumber() => TryRead(() => driver.NetReadParameter<uint>(3));

            bool DetermineIsStatisticSupported()
            {
                var v = TryRead(() => driver.NetGsmConnectionStatistic);
                return v != null;
            }

            GsmConnectionExtraStatistic DetermineIsExtraStatisticSupported()
            {
                return TryRead(() => driver.NetGsmConnectionExtraStatistic);
            }

            // The "Old" and "Smart" schedule-mode flags are decided only by product number, with
            // no device read.
            bool DetermineIsScheduleModeChangeSupportedOld() => deviceInfo.Version.Product == 51;

            bool DetermineIsScheduleModeChangeSupportedSmart() => deviceInfo.Version.Product == 99;

            // Casting to a nullable type makes TryRead return null on failure, so a failure can be
            // told apart from a real 0. The other probes use the same cast.
            bool DetermineIsAdditionalConnectAttemptsSupported() => TryRead(() => (ulong?)driver.NetGsmAdditionalConnectAttemptsQueueConfigRaw) != null;

            bool DetermineIsEnableScheduleWriteSupported()
            {
                bool isLegacyStopWriteFirmware = deviceInfo.Version.Product == 51 && deviceInfo.Version.Software < 13;
                return isLegacyStopWriteFirmware;
            }

            bool DetermineIsConnectEveryDayModeInScheduleCalendarSupported()
            {
                // True for every device except product 51 with software below 9. For example,
                // software 8 gives false and software 9 gives true.
                bool isLegacyDeviceSupportFirst9EdtVersion = deviceInfo.Version.Product == 51 && deviceInfo.Version.Software < 9;
                return !isLegacyDeviceSupportFirst9EdtVersion;
            }

            // Takes the count the device reports whenever NetConfigurationsCount can be read,
            // which overwrites the provisional 1. On a DeviceException, H1 and N8 devices are
            // given 2. Otherwise the count stays 1 if the settings read succeeded first, and 0 if
            // it did not.
            byte DetermineGsmModemConfigurationsCount()
            {
                byte count = 0;
                try
                {
                    DriverTransactionWrapper(() =>
                    {
                        if (driver.NetGsmModemSettings != null)
                        {
                            count = 1;
                        }
                        count = driver.NetConfigurationsCount;    // прибыльнее, всегда работает..
                    });
                }
                catch (DeviceException)
                {
                    if (TryDetermineIsH1Supported())
                    {
                        return 2;     // h1 пока захардкодить
                    }
                    if (TryDetermineIsN8Supported())
                    {
                        return 2;     // n8 пока захардкодить
                    }
                }
                return count;

                #region called
                bool TryDetermineIsH1Supported()
                {
                    const uint APPEX_4 = 364; // дополнительно 4 параметра (не забывать менять на объёмном ВПО)
                    ulong v;
                    try
                    {
                        // Reads parameter 364 as a 64-bit value. A DeviceException here means the
                        // H1 check simply fails.
                        v = driver.NetReadParameter<ulong>(APPEX_4);
                    }
                    catch (DeviceException)
                    {
                        return false;
                    }
                    // BitConverter uses the machine's byte order. Byte 6 equal to 4 is the
                    // condition tested.
                    var bytes = BitConverter.GetBytes(v);
                    //Атрибут Гсм модемов+
                    return bytes[6] == 4;
                }

                bool TryDetermineIsN8Supported()
                    => (deviceInfo.Version.Hardware == 9 || deviceInfo.Version.Hardware == 7) && deviceInfo.Version.Modification == 16;
                #endregion
            }

            bool DetermineCanActivateConfigurations() => TryRead(() => (byte?)driver.NetGsmForceSelectingConfigurationNumber) != null;

            bool DetermineCanReadSimInfo()
            {
                try
                {
                    // Reads the ICCID only as a test. A protocol error means SIM info is
                    // unavailable, while other exceptions escape to the outer catch.
                    var v = driver.ActiveSimCardInfo.NetActiveSimIccid;
                    return true;
                }
                catch (PulsarDeviceProtocolException)
                {
                    return false;
                }
            }

            bool DetermineCanReadIpAddress()
            {
                byte[] ip = TryRead(() => driver.NetActiveSimIpAddress);
                return ip != null;
            }

            bool DetermineCanSetNetworkTypePriority()
            {
                byte? v = TryRead(() => (byte?)driver.NetGsmNetworkTypePriority);
                if (v == null)
                {
                    return false;
                }

                // For product 78 a readable value is not enough. The value just read is written
                // back unchanged, and a protocol error code 4 marks the feature unsupported. Any
                // other protocol code still counts as supported.
                bool isH1 = deviceInfo.Version.Product == 78;
                if (isH1)
                {
                    try
                    {
                        driver.NetGsmNetworkTypePriority = v.Value;
                    }
                    catch (PulsarDeviceProtocolException ex)
                    {
                        if (ex.Code == 4)  // command code not support
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            bool DetermineCanConnectToServerPool()
            {
                bool? v = TryRead(() => (bool?)driver.NetGsmIsForcedIterationOfClientConfigurationsEnabled);
                return v != null;
            }

            // Returns the master-mode port list, or null when unsupported. The port-number
            // parameter must be readable, and the version must also match: product 49 with
            // software 12 or later, or product 53 with software 9 or later. Hardware 14 then gets
            // ports 0 and 3, and hardware 7, 8 or 9 get 0 and 2. For example, product 53, software
            // 9, hardware 8 gives {0, 2}. Any other hardware gives null even when the parameter is
            // readable.
            byte[] DetermineIsMasterModeSupport()
            {
                byte? v = TryRead(() => (byte?)driver.NetGsmMasterSlavePortNumber);
                if (v == null)
                {
                    return null;
                }

                var lastKnownVersion = deviceInfo.Version;
                if (lastKnownVersion.Product == 49 && lastKnownVersion.Software >= 12 ||
                    lastKnownVersion.Product == 53 && lastKnownVersion.Software >= 9)
                {
                    if (lastKnownVersion.Hardware == 14)
                    {
                        return new byte[] { 0x00, 0x03 };
                    }

                    if (lastKnownVersion.Hardware == 7 ||
                        lastKnownVersion.Hardware == 8 ||
                        lastKnownVersion.Hardware == 9)
                    {
                        return new byte[] { 0x00, 0x02 };
                    }
                }

                return null;
            }

            bool DetemineIsMccMncCodeSupported()
            {
                try
                {
                    // The value is read only to see whether the device answers. It reads the
                    // MCC/MNC of whichever configuration is currently editable.
                    var v = driver.NetGsmMccMncCodeOfEditableConfiguration;
                    return true;
                }
                catch (PulsarDeviceProtocolException)
                {
                    return false;
                }
            }
            #endregion
        }
        #endregion

        #region Read
        /// <summary>
        /// Runs a read through the password wrapper and turns a DeviceException into default(T).
        /// With the nullable casts used by the probes, that default is null. A refused password is
        /// a plain Exception and is not caught here.
        /// </summary>
        private T TryRead<T>(Func<T> readAction)
        {
            T readed = default;
            try
            {
                DriverTransactionWrapper(() =>
                {
                    readed = readAction();
                });
            }
            catch (DeviceException)
            {
            }

            return readed;
        }

        /// <summary>
        /// Reloads everything from the device. The selected configuration's position is saved
        /// before the list is cleared, so the same slot is selected again after a
        /// multi-configuration read. If the old selection is not in the list, position 0 is used.
        /// </summary>
        private async void Read()
        {
            taskJob = new TaskJobBase();
            viewModel.Loading = LoadingState.Reading;

            int selectedConfigurationIndex = 0;
            if (viewModel.SelectedConfiguration != null)
            {
                selectedConfigurationIndex = viewModel.Configurations.IndexOf(viewModel.SelectedConfiguration);
                if (selectedConfigurationIndex == -1)
                {
                    selectedConfigurationIndex = 0;
                }
            }

            viewModel.Configurations.Clear();
            string errorMessage = string.Empty;

            try
            {
                Log.Message("Чтение настроек 2G/NB-IoT модуля...", LoggerLevel.Debug);
                // This uses the count found during probing, not Configurations.Count, because the
                // list was just cleared.
                if (viewModel.ConnectedDevice.GsmModemConfigurationsCount > 1)
                {
                    // есть множественные конфигурации
                    await ReadFromDeviceWithMultiplyConfiguration(selectedConfigurationIndex);
                }
                else
                {
                    await ReadFromDeviceWithSingleConfiguration();
                }

                if(viewModel.ConnectedDevice.IsMasterModeSupported)
                {
                    byte masterModePort = 0;
                    await ConnectionProviderHelper.CreateTask(connection, () =>
                    {
                        masterModePort = driver.NetGsmMasterSlavePortNumber;
                    }, taskJob);

                    viewModel.HeaderViewModel.SelectedMasterSlavePortNumber = masterModePort;
                }

                int scheduleMode = 0;
                if (viewModel.ConnectedDevice.IsScheduleModeChangeSupportedOld)
                {
                    await ConnectionProviderHelper.CreateTask(connection, () =>
                    {
                        // Any value other than false, including null, counts as schedule mode 1.
                        // If both schedule flags are set, the Smart read runs second and its value
                        // wins.
                        scheduleMode = driver.IsScheduleCalendarUsage != false ? 1 : 0;
                    }, taskJob);
                }

                if (viewModel.ConnectedDevice.IsScheduleModeChangeSupportedSmart)
                {
                    await ConnectionProviderHelper.CreateTask(connection, () =>
                    {
                        scheduleMode = driver.IsScheduleCalendarUsageSmart != false ? 1 : 0;
                    }, taskJob);
                }
                viewModel.HeaderViewModel.ScheduleMode = scheduleMode;
                Log.Message("Настройки 2G/NB-IoT модуля успешно прочитаны", LoggerLevel.Info);
            }
            catch (Exception ex)
            {
                // Any failure, including a refused password, stops the remaining reads. The
                // message is shown in a dialog and kept in ErrorMessage. A successful read sets
                // ErrorMessage to the empty string.
                errorMessage = ex.Message;
                Log.Message("Ошибка при работе с устройством: \"{0}\"", LoggerLevel.Error, errorMessage);
            }

            // Finalizing the command and resetting Loading come after the try/catch, so they run
            // on both success and failure.
            AsyncCommandHelper.AsyncFinalize(viewModel.ReadCommand);
            viewModel.Loading = LoadingState.None;
            if (!string.IsNullOrEmpty(errorMessage))
            {
                MessageDialog.ShowError(errorMessage, "Ошибка");
            }
            viewModel.ErrorMessage = errorMessage;
        }

        private bool CanReadCommandExecute() => viewModel.ConnectedDevice?.IsDeviceSupported ?? false;
        #endregion

        #region Read methods
        /// <summary>
        /// Reads one settings block, plus the additional connect attempts when supported. A null
        /// settings result still adds a null entry, so Configurations holds exactly one item and
        /// SelectedConfiguration may be null.
        /// </summary>
        private async Task ReadFromDeviceWithSingleConfiguration()
        {
            GsmModemSettings settings = null;
            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                settings = driver.NetGsmModemSettings;
            }, taskJob);

            if (settings != null && viewModel.ConnectedDevice.IsAdditionalConnectAttemptsSupported)
            {
                await ConnectionProviderHelper.CreateTask(connection, () =>
                {
                    settings.AdditionalConnectAttempts = driver.NetGsmAdditionalConnectAttemptsQueueConfig;
                }, taskJob);
            }

            viewModel.Configurations.Add(settings != null ? new ConfigurationViewModel(settings, viewModel) : null);
            viewModel.SelectedConfiguration = viewModel.Configurations.FirstOrDefault();
        }


        /// <summary>
        /// Reads every configuration in a single connection task. Configuration numbers are 1-based
        /// and match the loop counter, and the loop bound is the capacity set from the probed
        /// count. Each pass selects the editable configuration on the device first, so the
        /// settings, attempts, MCC/MNC and priority read next belong to that configuration. The
        /// activated number, force-selection value and server-pool flag are read once after the
        /// loop.
        /// </summary>
        private async Task ReadFromDeviceWithMultiplyConfiguration(int selectedIndex)
        {
            byte? activatedConfigurationNumber = null;
            byte? forceSelectingConfigurationNumber = null;
            bool? isServerPoolEnabled = null;

            var configurations = new List<GsmModemSettings>(viewModel.ConnectedDevice.GsmModemConfigurationsCount);
            configurations.Clear();

            await ConnectionProviderHelper.CreateTask(connection, () =>
            {
                for (byte i = 1; i <= configurations.Capacity; i++)
                {
                    GsmModemSettings s = null;
                    DriverTransactionWrapper(() =>
                    {
                        // Only this selection goes through the password wrapper. The reads that
                        // follow are not wrapped and depend on this call having succeeded.
                        driver.NetGsmEditableConfigurationNumber = i;
                    });

                    s = driver.NetGsmModemSettings;
                    if (viewModel.ConnectedDevice.IsAdditionalConnectAttemptsSupported)
                    {
                        s.AdditionalConnectAttempts = driver.NetGsmAdditionalConnectAttemptsQueueConfig;
                    }

                    if (viewModel.ConnectedDevice.IsMccMncCodeSupported)
                    {
                        s.MccMncCode = driver.NetGsmMccMncCodeOfEditableConfiguration;
                    }

                    if (viewModel.ConnectedDevice.CanSetNetworkTypePriority)
                    {
                        s.NetworkPriority = driver.NetGsmNetworkTypePriority;
                    }

                    configurations.Add(s);
                }

                activatedConfigurationNumber = driver.NetGsmActivatedConfigurationNumber;

                if (viewModel.ConnectedDevice.CanActivateConfigurations)
                {
                    forceSelectingConfigurationNumber = driver.NetGsmForceSelectingConfigurationNumber;
                }

                if (viewModel.ConnectedDevice.CanConnectToServerPool)
                {
                    isServerPoolEnabled = driver.NetGsmIsForcedIterationOfClientConfigurationsEnabled;
                }

            }, taskJob);

            foreach (var config in configurations)
            {
                viewModel.Configurations.Add(new ConfigurationViewModel(config, viewModel));
            }

            // A saved position beyond the new list falls back to the first configuration. Example:
            // position 3 with 2 configurations gives 0.
            if(selectedIndex >= configurations.Count)
            {
                selectedIndex = 0;
            }
            viewModel.SelectedConfiguration = viewModel.Configurations.ElementAtOrDefault(selectedIndex);

            // устанавливаем активную Конфигурацию
            viewModel.HeaderViewModel.ActivatedConfiguration = null;
            // The same 1-based mapping as RefreshActivatedConfiguration is used, and the selection
            // is reset to null first so that a missing or out-of-range number clears it.
            if (activatedConfigurationNumber.HasValue)
            {
                int index = activatedConfigurationNumber.Value - 1;
                if (index >= 0 && index < viewModel.Configurations.Count)
                {
                    viewModel.HeaderViewModel.ActivatedConfiguration = viewModel.Configurations[index];
                }
            }
            
            viewModel.HeaderViewModel.ForceActivationMethods.Clear();
            viewModel.HeaderViewModel.ForceActivationMethod = null;
            if (forceSelectingConfigurationNumber.HasValue)
            {
                // The list position equals the device's force-selection number: 0 is automatic and
                // i is configuration i. A device value of 2 therefore selects "Конфигурация 2",
                // and WriteMultiplyConfiguration writes the position back by the same rule.
                viewModel.HeaderViewModel.ForceActivationMethods.Add("Автоматически");
                for (int i = 1; i <= configurations.Count; i++)
                {
                    viewModel.HeaderViewModel.ForceActivationMethods.Add("Конфигурация " + i);
                }

                viewModel.HeaderViewModel.ForceActivationMethod = viewModel.HeaderViewModel.ForceActivationMethods[forceSelectingConfigurationNumber.Value];
            }
            
            if (isServerPoolEnabled.HasValue)
            {
                viewModel.HeaderViewModel.IsConnectToServerPoolEnabled = isServerPoolEnabled.Value;
            }
        }
        #endregion

        #region Write
        /// <summary>
        /// Writes the view model to the device in one connection task, in this order: schedule
        /// mode, the configurations, then the master/slave port. A refused password, or any other
        /// exception, stops the remaining writes, and the message is stored in ErrorMessage.
        /// </summary>
        private async void Write()
        {
            taskJob = new TaskJobBase();
            viewModel.Loading = LoadingState.Writing;
            Log.Message("Запись настроек 2G/NB-IoT модуля...", LoggerLevel.Debug);
            viewModel.ErrorMessage = string.Empty;
            string errorMessage = string.Empty;

            // Refuses to write when the number of view-model configurations differs from the
            // probed count. For example, a device reporting 2 with only 1 loaded entry gets this
            // error, and nothing is sent.
            if (viewModel.Configurations.Count != viewModel.ConnectedDevice.GsmModemConfigurationsCount)
            {
                errorMessage = "Неверная конфигурация вьюмодели может привести к ошибке записи конфигураций";
            }
            errorMessage = errorMessage.TrimEnd();

            if (string.IsNullOrEmpty(errorMessage))
            {
                try
                {
                    await ConnectionProviderHelper.CreateTask(connection, () =>
                    {
                        // The old-style schedule flag is written only when the firmware allows it.
                        // Product 51 below software 13 is skipped even though its mode was read.
                        if (viewModel.ConnectedDevice.IsScheduleModeChangeSupportedOld && viewModel.ConnectedDevice.IsEnableScheduleWriteSupported)
                        {
                            DriverTransactionWrapper(() =>
                            {
                                driver.IsScheduleCalendarUsage = viewModel.HeaderViewModel.ScheduleMode == 1;
                            });
                        }

                        if (viewModel.ConnectedDevice.IsScheduleModeChangeSupportedSmart)
                        {
                            DriverTransactionWrapper(() =>
                            {
                                driver.IsScheduleCalendarUsageSmart = viewModel.HeaderViewModel.ScheduleMode == 1;
                            });
                        }

                        // есть множественные конфигурации
                        if (viewModel.ConnectedDevice.GsmModemConfigurationsCount > 1)
                        {
                            WriteMultiplyConfiguration();
                        }
                        else
                        {
                            WriteSingleConfiguration();
                        }

                        if(viewModel.ConnectedDevice.IsMasterModeSupported)
                        {
                            DriverTransactionWrapper(() =>
                            {
                                driver.NetGsmMasterSlavePortNumber = viewModel.HeaderViewModel.SelectedMasterSlavePortNumber;
                            });
                        }
                    }, taskJob);
                    Log.Message("Настройки 2G/NB-IoT модуля успешно записаны", LoggerLevel.Info);
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    Log.Message("Ошибка записи настроек 2G/NB-IoT модуля: {0}", LoggerLevel.Error, errorMessage);
                }
            }
            else
            {
                // Only this pre-check error opens a dialog. Errors raised during the write itself
                // go only to ErrorMessage and the log.
                MessageDialog.ShowError(errorMessage, "Ошибка");
            }

            AsyncCommandHelper.AsyncFinalize(viewModel.WriteCommand);
            viewModel.Loading = LoadingState.None;
            viewModel.ErrorMessage = errorMessage;
        }

        private bool CanWriteCommandExecute() => viewModel.ConnectedDevice?.IsDeviceSupported ?? false;
        #endregion

        #region Write methods
        /// <summary>
        /// Writes Configurations[0] without selecting an editable number, because a
        /// single-configuration device has none to choose. The additional attempts come from the
        /// same converted settings object.
        /// </summary>
        private void WriteSingleConfiguration()
        {
            var lastSettings = viewModel.Configurations[0].ToDriverModel();
            DriverTransactionWrapper(() =>
            {
                driver.NetGsmModemSettings = lastSettings;
            });

            if (viewModel.ConnectedDevice.IsAdditionalConnectAttemptsSupported)
            {
                DriverTransactionWrapper(() =>
                {
                    driver.NetGsmAdditionalConnectAttemptsQueueConfig = lastSettings.AdditionalConnectAttempts;
                });
            }
        }

        /// <summary>
        /// Writes either every configuration or only the selected one, depending on the header
        /// switch. The force-activation choice and the server-pool flag are then written once,
        /// after the configurations. With no configuration selected, writing stops with an error
        /// before anything is sent.
        /// </summary>
        private void WriteMultiplyConfiguration()
        {
            if (viewModel.HeaderViewModel.IsWriteAllConfigurationsEnabled)
            {
                // запись всех конфигураций
                for (int i = 0; i < viewModel.Configurations.Count; i++)
                {
                    WriteConfiguration(i);
                }
            }
            else
            {
                // запись выбранной конфигурации
                int index = viewModel.Configurations.IndexOf(viewModel.SelectedConfiguration);
                if (index < 0)
                {
                    throw new Exception("Не выбрана конфигурация для записи");
                }
                WriteConfiguration(index);
            }

            if (viewModel.ConnectedDevice.CanActivateConfigurations)
            {
                DriverTransactionWrapper(() =>
                {
                    // The byte written is the choice's position in ForceActivationMethods:
                    // "Автоматически" is 0 and "Конфигурация 2" is 2, the same mapping used when
                    // reading.
                    driver.NetGsmForceSelectingConfigurationNumber
                    = (byte)viewModel.HeaderViewModel.ForceActivationMethods.IndexOf(viewModel.HeaderViewModel.ForceActivationMethod);
                });
            }

            if (viewModel.ConnectedDevice.CanConnectToServerPool)
            {
                DriverTransactionWrapper(() =>
                {
                    driver.NetGsmIsForcedIterationOfClientConfigurationsEnabled = viewModel.HeaderViewModel.IsConnectToServerPoolEnabled;
                });
            }
        }


        /// <summary>
        /// The editable number must be set first. The device applies the settings, attempts,
        /// MCC/MNC and network priority that follow to the configuration currently selected for
        /// editing. A list position of 0 selects configuration 1.
        /// </summary>
        private void WriteConfiguration(int configurationIndex)
        {
            DriverTransactionWrapper(() =>
            {
                driver.NetGsmEditableConfigurationNumber = (byte)(configurationIndex + 1);
            });

            var settings = viewModel.Configurations[configurationIndex].ToDriverModel();
            DriverTransactionWrapper(() =>
            {
                driver.NetGsmModemSettings = settings;
            });

            if (viewModel.ConnectedDevice.IsAdditionalConnectAttemptsSupported)
            {
                DriverTransactionWrapper(() =>
                {
                    driver.NetGsmAdditionalConnectAttemptsQueueConfig = settings.AdditionalConnectAttempts;
                });
            }

            if (viewModel.ConnectedDevice.IsMccMncCodeSupported)
            {
                DriverTransactionWrapper(() =>
                {
                    driver.NetGsmMccMncCodeOfEditableConfiguration = settings.MccMncCode;
                });
            }

            if (viewModel.ConnectedDevice.CanSetNetworkTypePriority)
            {
                DriverTransactionWrapper(() =>
                {
                    driver.NetGsmNetworkTypePriority = (byte)settings.NetworkPriority;
                });
            }
        }
        #endregion

        #region IInteraction
        protected override IEnumerable<IInteractionFactory> InteractionFactories
        {
            // Exposes only the factory created in the constructor.
            get { yield return factory; }
        }

        IInteractionFactory IInteraction.SourceFactory => factory;

        public object Content => panel;

        public void OnClockStart(Action<TimeSpan> config)
        {
            // Asks for a one-second clock, so the background refresh is triggered every second
            // while the clock runs.
            config(new TimeSpan(0, 0, 0, 1));
        }

        public void OnClockTick()
        {
            // SafeExecute runs the refresh command on each tick. The command was built without a
            // CanExecute check.
            RelayCommandHelper.SafeExecute(backgroundRefreshDataCommand);
        }

        public void OnClockStop()
        {
        }
        #endregion

        #region IDisposable
        void IDisposable.Dispose()
        {
        }
        #endregion

        #region IInteractionConsole
        void IInteractionConsole.OnAttached()
        {
            // Makes sure a dialog instance exists before any refresh or command can need it.
            passwordDialog ??= new PasswordDialog();
        }

        void IInteractionConsole.OnDetached()
        {
            // Cancels the latest refresh job and the latest read or write job. Each may be null if
            // it never ran.
            backgroundJob?.Cancel();
            taskJob?.Cancel();
        }
        #endregion
    }
}
