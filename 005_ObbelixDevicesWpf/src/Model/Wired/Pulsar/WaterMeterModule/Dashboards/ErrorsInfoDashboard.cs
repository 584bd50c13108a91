/*
 * Shows a water meter module's current, accumulated and output error flags as text on a dashboard,
 * and lets the user clear them. The refresh command reads each error register in turn through one
 * driver inside the model's connection tasks. Each 16-bit value is turned into a list of messages
 * with the model's shared error mask, and progress is reported through a registered task job. The
 * output errors item, its read and its reset exist only for devices connected over the pulse
 * output interface. Reset zeroes the registers and writes the "no errors" text without reading the
 * device back.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeterModule;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule.Enums;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Wpf;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeterModule.Dashboards
{
    /// <summary>
    /// Панель «Сведения об ошибках».
    /// </summary>
    public sealed class ErrorsInfoDashboard : DashboardModel
    {
        /// <summary>
        /// Supplies the driver, the connection tasks and the privileged write wrapper used by every
        /// read and reset.
        /// </summary>
        private readonly WaterMeterModuleModel model;

        // Элементы отображения параметров устройства
        private readonly DashboardItem currentErrors = new DashboardItem { Header = "Текущие ошибки" };
        private readonly DashboardItem accumulatedErrors = new DashboardItem { Header = "Накопленные ошибки" };
        /// <summary>
        /// Added to Items only when output errors are supported, but ResetAll still writes its
        /// content.
        /// </summary>
        private readonly DashboardItem pulseOutputErrors = new DashboardItem { Header = "Ошибки выход" };

        /// <summary>
        /// Задача обновления, выполняемая в данный момент.
        /// </summary>
        private TaskJobVisual refreshTaskJobVisual;

        /// <summary>
        /// Флаг поддержки регистра отслеживания ошибок выхода.
        /// </summary>
        private bool isOutputErrorSupport;

        /// <summary>
        /// Kept in a field so ResetAll can finalize this same command once the reset finishes.
        /// </summary>
        private readonly ICommand resetCommand;

        /// <summary>
        /// Создаёт панель «Сведения об ошибках».
        /// </summary>
        /// <param name="model">Модель устройства.</param>
        public ErrorsInfoDashboard(WaterMeterModuleModel model)
        {
            this.model = model;
            // Decided once at construction; the item list, the refresh steps and the reset all
            // follow this flag, so a later change of the device's interface does not alter the
            // dashboard.
            isOutputErrorSupport = model.ConnectionInterface == ConnectionInterface.PulseOutput;


            Name = "Сведения об ошибках";
            Items.Add(currentErrors);
            Items.Add(accumulatedErrors);
            if (isOutputErrorSupport)
            {
                Items.Add(pulseOutputErrors);
            }

            RefreshCommand = new AsyncCommand(RefreshDashboard);

            Actions.Add(new DashboardCommand("сброс", resetCommand = new AsyncCommand(ResetAll), "сбросить всё"));
        }

        private async void RefreshDashboard()
        {
            // A refresh still in progress is cancelled and removed from the register before a new
            // job is created, so only one refresh job is registered at a time.
            if (refreshTaskJobVisual?.IsCanceled == false)
            {
                refreshTaskJobVisual.Cancel();
                TaskJobRegister.Remove(refreshTaskJobVisual);
            }
            // Items holds two or three entries, matching the number of read steps, so the bar is
            // full when every step runs; for a pulse output device that is 3 steps and 3
            // increments.
            var refreshJobsCount = Items.Count;
            refreshTaskJobVisual = new TaskJobVisual(new IconicHeader("Чтение накопленных данных", null), refreshJobsCount);
            TaskJobRegister.Add(refreshTaskJobVisual);

            // One driver is shared by all reads of this refresh.
            var driver = model.CreateDriver();
            // ошибки текущие
            await RefreshCurrentErrors(driver);
            // Current errors are read unconditionally; the cancel check guards only the later
            // steps.
            refreshTaskJobVisual.ProgressBar.Progress++;

            // ошибки накопленные
            if (!refreshTaskJobVisual.IsCanceled)
            {
                await RefreshAccumulatedErrors(driver);
                refreshTaskJobVisual.ProgressBar.Progress++;
            }

            // ошибки выхода
            if (isOutputErrorSupport && !refreshTaskJobVisual.IsCanceled)
            {
                await RefreshPulseOutputErrors(driver);
                refreshTaskJobVisual.ProgressBar.Progress++;
            }

            // Runs whether or not steps were skipped by cancellation, finalizing the command and
            // unregistering the job.
            AsyncCommandHelper.AsyncFinalize(RefreshCommand);
            TaskJobRegister.Remove(refreshTaskJobVisual);
            refreshTaskJobVisual = null;
        }

        private async Task RefreshCurrentErrors(WaterMeterModuleDriver driver)
        {
            // Clearing first means a failed read leaves the item empty instead of showing the
            // previous value.
            currentErrors.Content = null;
            ushort? readedData = null;
            await model.CreateConnectionTask(() =>
            {
                Log.Message("Чтение текущих ошибок устройства «{0}»...", LoggerLevel.DeviceToModel, this);
                readedData = driver.NetErrors;
                Log.Message("Успешно прочитаны текущие ошибки устройства «{0}»", LoggerLevel.OK);
            });
            // readedData stays null when the connection task did not run the lambda through to the
            // assignment, and the item then stays empty.
            if (!readedData.HasValue)
            {
                return;
            }
            currentErrors.Content = MaskToString(readedData.Value, WaterMeterModuleModel.ErrorMask, "ошибок нет");
        }

        private async Task RefreshAccumulatedErrors(WaterMeterModuleDriver driver)
        {
            accumulatedErrors.Content = null;
            ushort? readedData = null;
            await model.CreateConnectionTask(() =>
            {
                Log.Message("Чтение накопленных ошибок устройства «{0}»...", LoggerLevel.DeviceToModel, this);
                readedData = driver.NetAccumulatedErrors;
                Log.Message("Успешно прочитаны накопленные ошибки устройства «{0}»", LoggerLevel.OK);
            });
            if (!readedData.HasValue)
            {
                return;
            }
            accumulatedErrors.Content = MaskToString(readedData.Value, WaterMeterModuleModel.ErrorMask, "ошибок нет");
        }

        private async Task RefreshPulseOutputErrors(WaterMeterModuleDriver driver)
        {
            pulseOutputErrors.Content = null;
            ushort? readedData = null;
            await model.CreateConnectionTask(() =>
            {
                Log.Message("Чтение ошибок выхода устройства «{0}»...", LoggerLevel.DeviceToModel, this);
                readedData = driver.NetOutputErrors;
                Log.Message("Успешно прочитаны ошибки выхода устройства «{0}»", LoggerLevel.OK);
            });
            if (!readedData.HasValue)
            {
                return;
            }
            // Output errors are decoded with the same ErrorMask as the other two registers.
            pulseOutputErrors.Content = MaskToString(readedData.Value, WaterMeterModuleModel.ErrorMask, "ошибок нет");
        }

        private string MaskToString(ushort value, Dictionary<byte, string> mask, string emptyValue)
        {
            var builder = new StringBuilder();
            // Each set bit whose index has a mask entry adds one line, and set bits without an
            // entry are skipped; for value 5 (bits 0 and 2) with both indices in the mask, the
            // result is the two messages on separate lines.
            var bits = Bitmask.Parse32(value);
            for (byte i = 0; i < bits.Length; i++)
            {
                if (bits[i] && mask.TryGetValue(i, out var message))
                {
                    builder.AppendLine(message);
                }
            }
            if (builder.Length > 0)
            {
                // Drops the line break appended after the last message, which assumes a
                // two-character newline as on Windows.
                builder.Remove(builder.Length - 2, 2);
                return builder.ToString();
            }
            // Returned both for value 0 and when none of the set bits has a mask entry.
            return emptyValue;
        }

        private async void ResetAll()
        {
            await model.CreateConnectionTask(() =>
            {
                // Reset creates its own driver inside the connection task rather than reusing the
                // one from a refresh.
                var driver = model.CreateDriver();
                Log.Message("Сброс накопленных ошибок устройства «{0}»...", LoggerLevel.DeviceToModel, this);
                model.DriverProcessingPrivileged(() => driver.NetAccumulatedErrors = 0);
                Log.Message("Успешно сброшены накопленные ошибки устройства «{0}»", LoggerLevel.OK, this);
                // Content is set directly without reading the register back, and current errors
                // are left unchanged.
                accumulatedErrors.Content = "ошибок нет";

                if (isOutputErrorSupport)
                {
                    Log.Message("Сброс ошибок выхода устройства «{0}»...", LoggerLevel.DeviceToModel, this);
                    // Writing zero to the output errors register the refresh reads clears it.
                    model.DriverProcessingPrivileged(() => driver.NetOutputErrors = 0);
                    Log.Message("Успешно сброшены ошибки выхода устройства «{0}»", LoggerLevel.OK, this);
                }
                // Runs even when output errors are unsupported; that item is then not in Items.
                pulseOutputErrors.Content = "ошибок нет";
            });
            // Finalizes the reset command only after the connection task has been awaited.
            AsyncCommandHelper.AsyncFinalize(resetCommand);
        }
    }
}
