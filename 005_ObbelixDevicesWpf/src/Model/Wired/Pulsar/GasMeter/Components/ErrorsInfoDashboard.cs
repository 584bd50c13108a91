/*
 * Shows a gas meter's current and accumulated errors, changed settings and, when
 * IsSoftwareYoungerOctober2024 is set, its radio transmission reasons, and offers commands that
 * reset them. The refresh command reads each item through one driver in a fixed order, one
 * connection task per item, and tracks progress in a registered TaskJobVisual that a new refresh
 * cancels. Bit values are turned into text lines through the model's bit-position dictionaries.
 * The reset commands write zeros through privileged driver calls and set item text directly
 * instead of reading it back.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Obbelix.Devices.Drivers.Wired.Pulsar.GasMeter;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.GasMeter.Components
{
    public sealed class ErrorsInfoDashboard : DashboardModel
    {
        /// <summary>
        /// Supplies the driver, the connection tasks, the version flag and the bit-to-text
        /// dictionaries used by every read and reset.
        /// </summary>
        private readonly GasMeterModelBase model;

        private DashboardItem currentErrors = new DashboardItem() { Header = "Текущие ошибки" };
        private DashboardItem accumulatedErrors = new DashboardItem() { Header = "Накопленные ошибки" };
        private DashboardItem changedSettings = new DashboardItem() { Header = "Изменение настроек" };
        /// <summary>
        /// This item and the next are added to Items, read and reset only when
        /// IsSoftwareYoungerOctober2024 is set.
        /// </summary>
        private DashboardItem connectionReasons = new DashboardItem() { Header = "Причины радиопередачи" };
        private DashboardItem lastConnectionReason = new DashboardItem() { Header = "Причина последней радиопередачи" };

        /// <summary>
        /// Non-null only while a refresh is running, and set back to null when it ends.
        /// </summary>
        private TaskJobVisual refreshTaskJobVisual;
        private ICommand resetCommand;
        private ICommand resetAlarmDevicesCommand;

        public ErrorsInfoDashboard(GasMeterModelBase model)
        {
            this.model = model;

            Name = "Сведения об ошибках и настройках";
            Items.Add(currentErrors);
            Items.Add(accumulatedErrors);
            Items.Add(changedSettings);
            if (model.IsSoftwareYoungerOctober2024)
            {
                Items.Add(connectionReasons);
                Items.Add(lastConnectionReason);
            }

            RefreshCommand = new AsyncCommand(RefreshDashboard);

            Actions.Add(new DashboardCommand("сброс уведомлений", resetCommand = new AsyncCommand(ResetAll), "сбросить уведомления"));

            // The alarm reset action exists only for GasMeterSmartModel, which is what lets
            // ResetAlarmDevices cast the model without a check.
            if (model is GasMeterSmartModel)
            {
                Actions.Add(new DashboardCommand("сброс сигнализаторов", resetAlarmDevicesCommand = new AsyncCommand(ResetAlarmDevices), "сбросить систему сигнализаторов"));
            }
        }

        private async void RefreshDashboard()
        {
            // True only when a job exists and is not already canceled, so a second refresh stops
            // the first before starting its own job.
            if (refreshTaskJobVisual?.IsCanceled == false)
            {
                refreshTaskJobVisual.Cancel();
                TaskJobRegister.Remove(refreshTaskJobVisual);
            }
            // The step count must match the number of reads below (three, plus two under the
            // version flag), or the progress bar will not reach its end.
            int taskCounter = 3;
            if (model.IsSoftwareYoungerOctober2024)
            {
                taskCounter += 2;
            }
            refreshTaskJobVisual = new TaskJobVisual(new IconicHeader("Чтение накопленных данных"), taskCounter);
            TaskJobRegister.Add(refreshTaskJobVisual);

            // One driver is shared by all reads of this refresh.
            var driver = model.CreateDriver();

            // The first read runs without a cancel check; each later step is skipped once the job
            // is canceled, and skipped items keep the null content their read method would have
            // set.
            await RefreshCurrentErrors(driver);
            refreshTaskJobVisual.ProgressBar.Progress++;

            if (!refreshTaskJobVisual.IsCanceled)
            {
                await RefreshAccumulatedErrors(driver);
                refreshTaskJobVisual.ProgressBar.Progress++;
            }

            if (!refreshTaskJobVisual.IsCanceled)
            {
                await RefreshChangedSettings(driver);
                refreshTaskJobVisual.ProgressBar.Progress++;
            }

            if (model.IsSoftwareYoungerOctober2024)
            {
                if (!refreshTaskJobVisual.IsCanceled)
                {
                    await RefreshConnectionReasons(driver);
                    refreshTaskJobVisual.ProgressBar.Progress++;
                }

                if (!refreshTaskJobVisual.IsCanceled)
                {
                    await RefreshLastConnectionReason(driver);
                    refreshTaskJobVisual.ProgressBar.Progress++;
                }
            }

            RefreshCommand.AsyncFinalize();
            TaskJobRegister.Remove(refreshTaskJobVisual);
            refreshTaskJobVisual = null;
        }

        private async Task RefreshCurrentErrors(MembraneGasMeterDriver driver)
        {
            // Clearing first keeps an old value from showing while the read is in progress or
            // after it fails.
            currentErrors.Content = null;

            uint? readedData = null;
            await model.CreateConnectionTask(() =>
            {
                Log.Message("Чтение текущих ошибок устройства «{0}»...", LoggerLevel.Debug, model);
                var channel = MembraneGasMeterDriver.ErrorsChannelInfo;
                readedData = (uint)driver.NetReadChannels(channel)[channel];
                Log.Message("Успешно прочитаны текущие ошибки устройства «{0}»", LoggerLevel.Info, model);
            });

            // readedData stays null when the lambda does not reach its assignment, and the item is
            // then left empty.
            if (!readedData.HasValue)
            {
                return;
            }

            currentErrors.Content = MaskToString(readedData.Value, model.GetErrorMask(), "ошибок нет");
        }
        private async Task RefreshAccumulatedErrors(MembraneGasMeterDriver driver)
        {
            accumulatedErrors.Content = null;

            uint? readedData = null;
            await model.CreateConnectionTask(() =>
            {
                Log.Message("Чтение накопленных ошибок устройства «{0}»...", LoggerLevel.Debug, model);
                readedData = driver.NetAccumulatedErrors;
                Log.Message("Успешно прочитаны накопленные ошибки устройства «{0}»", LoggerLevel.Info, model);
            });

            if (!readedData.HasValue)
            {
                return;
            }

            accumulatedErrors.Content = MaskToString(readedData.Value, model.GetErrorMask(), "ошибок нет");
        }
        private async Task RefreshChangedSettings(MembraneGasMeterDriver driver)
        {
            changedSettings.Content = null;

            ulong? readedData = null;
            var channel = MembraneGasMeterDriver.ChangedSettingsChannelInfo;
            bool isSmart = model is GasMeterSmartModel;
            var channelExt = MembraneGasMeterSmartDriver.ChangedSettingsExtChannelInfo;
            await model.CreateConnectionTask(() =>
            {
                Log.Message("Чтение информации об изменении настроек устройства «{0}»...", LoggerLevel.Debug, model);
                var readChannels = driver.NetReadChannels(channel);
                // The base channel supplies the low 32 bits. For a smart model the extended
                // channel fills the high 32. For example, base 0x5 and extended 0x1 give
                // 0x1_0000_0005, meaning bits 0, 2 and 32.
                readedData = (ulong)(uint)readChannels[channel];
                if (isSmart)
                {
                    readChannels = driver.NetReadChannels(channelExt);
                    readedData |= (ulong)(uint)readChannels[channelExt] << 32;
                }
                Log.Message("Успешно прочитана информация об изменении настроек устройства «{0}»", LoggerLevel.Info, model);
            });

            if (!readedData.HasValue)
            {
                return;
            }

            changedSettings.Content = MaskToString(readedData.Value, model.GetChangedSettingsMask(), "настройки не изменялись");
        }
        private async Task RefreshConnectionReasons(MembraneGasMeterDriver driver)
        {
            connectionReasons.Content = null;

            uint? readedData = null;
            await model.CreateConnectionTask(() =>
            {
                Log.Message("Чтение накопленных причин вызовов радиопередачи устройства «{0}»...", LoggerLevel.Debug, model);
                readedData = driver.NetAccumulatedConnectionReasons;
                Log.Message("Успешно прочитаны накопленные причины вызовов радиопередачи устройства «{0}»", LoggerLevel.Info, model);
            });

            if (!readedData.HasValue)
            {
                return;
            }

            connectionReasons.Content = MaskToString(readedData.Value, model.GetConnectionReasonsMask(), "нет причин");
        }
        private async Task RefreshLastConnectionReason(MembraneGasMeterDriver driver)
        {
            lastConnectionReason.Content = null;

            byte? readedData = null;
            await model.CreateConnectionTask(() =>
            {
                Log.Message("Чтение последней причины вызова радиопередачи устройства «{0}»...", LoggerLevel.Debug, model);
                readedData = driver.NetLastConnectionReason;
                Log.Message("Успешно прочитана последняя причина вызова радиопередачи устройства «{0}»", LoggerLevel.Info, model);
            });

            if (!readedData.HasValue)
            {
                return;
            }

            // The byte read here is used directly as a key in the same dictionary that
            // MaskToString uses for bit positions. A value with no entry is shown as its decimal
            // number.
            lastConnectionReason.Content = model.GetConnectionReasonsMask().TryGetValue(readedData.Value, out var reason) ? reason : readedData.Value.ToString();
        }

        /// <summary>
        /// Builds one line for each bit that is both set in value and present in mask, in ascending
        /// bit order. Set bits with no mask entry are dropped, so a value holding only unknown bits
        /// returns emptyValue.
        /// </summary>
        private string MaskToString(ulong value, Dictionary<byte, string> mask, string emptyValue)
        {
            StringBuilder contentBuilder = new StringBuilder();
            var bits = Bitmask.Parse64(value);
            for (byte bitPos = 0; bitPos < bits.Length; bitPos++)
            {
                if (bits[bitPos] && mask.TryGetValue(bitPos, out var content))
                {
                    contentBuilder.AppendLine(content);
                }
            }
            if (contentBuilder.Length > 0)
            {
                // Strips the final line break that AppendLine added, which is two characters on
                // Windows. For example, value 0b101 with mask {0:"A", 2:"C"} builds "A\r\nC\r\n",
                // which becomes "A\r\nC".
                contentBuilder.Remove(contentBuilder.Length - 2, 2);
                return contentBuilder.ToString();
            }
            return emptyValue;
        }

        private async void ResetAll()
        {
            // Both resets run inside one connection task, each through a privileged driver call.
            await model.CreateConnectionTask(() =>
            {
                var driver = model.CreateDriver();

                if (model.IsSoftwareYoungerOctober2024)
                {
                    Log.Message("Сброс накопленных причин выхода на радиопередачу устройства «{0}»...", LoggerLevel.Debug, model);
                    model.DriverProcessingPrivileged(() => driver.NetAccumulatedConnectionReasons = 0);
                    Log.Message("Успешно сброшены накопленные причины выхода на радиопередачу устройства «{0}»", LoggerLevel.Info, model);

                    // This text and the texts below match the emptyValue strings that the refresh
                    // methods pass to MaskToString, so the dashboard looks the same as after a
                    // refresh of a cleared device.
                    connectionReasons.Content = "нет причин";
                }

                Log.Message("Сброс накопленных ошибок устройства «{0}»...", LoggerLevel.Debug, model);
                model.DriverProcessingPrivileged(() => driver.NetAccumulatedErrors = 0);
                Log.Message("Успешно сброшены накопленные ошибки устройства «{0}»", LoggerLevel.Info, model);

                accumulatedErrors.Content = "ошибок нет";

                changedSettings.Content = "настройки не изменялись";
            });
            // Called after the connection task completes, so the command is finalized only once
            // the writes are done.
            resetCommand.AsyncFinalize();
        }
        private async void ResetAlarmDevices()
        {
            await model.CreateConnectionTask(() =>
            {
                // The cast is valid because the constructor wires this command only for
                // GasMeterSmartModel.
                var driver = ((GasMeterSmartModel)model).CreateDriver();

                Log.Message("Сброс системы сигнализаторов устройства «{0}»...", LoggerLevel.Debug, model);
                model.DriverProcessingPrivileged(() => driver.NetAlarmDevicesSystemReset = 0);
                Log.Message("Успешно сброшена система сигнализаторов устройства «{0}»", LoggerLevel.Info, model);
            });
            resetAlarmDevicesCommand.AsyncFinalize();
        }
    }
}
