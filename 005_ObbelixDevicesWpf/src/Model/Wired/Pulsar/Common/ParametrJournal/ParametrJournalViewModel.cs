/*
 * Reads two Pulsar journals, parameter changes and radio-module configuration changes, and decodes
 * them into the two section view models. Read pages through both in one connection task with one
 * driver, parameters first, then replaces each section's records and reapplies the date range.
 * DecodeParameters looks each change up in the parameter catalog and formats the old and new
 * values from the record's data by data type. DecodeConfigurations shows the data as hex and takes
 * the old value from the previous record of the same configuration. The date filter properties
 * push the same range to both sections whenever one of them changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal
{
    // ViewModel журнала параметров: читает из устройства журнал изменения параметров и журнал конфигурации радиомодуля
    public sealed class ParametrJournalViewModel : BaseViewModel
    {
        // Данные записи: значения до 4 байт лежат парой «старое | новое», 8-байтовое — одно новое
        private const int HALF_DATA_SIZE = 4;

        private readonly PulsarDeviceModel model;
        private bool isDateFilterEnabled;
        /// <summary>
        /// The default range covers the last seven days up to today, both taken at midnight.
        /// </summary>
        private DateTime startDate = DateTime.Now.AddDays(-7).Date;
        private DateTime endDate = DateTime.Now.Date;

        public ParametrJournalViewModel(PulsarDeviceModel model)
        {
            this.model = model ?? throw new ArgumentNullException(nameof(model));
            ParameterJournal = new ParametrJournalSectionViewModel<ParameterReprogrammingRecord>("Журнал изменения параметров");
            RadioConfigurationJournal = new ParametrJournalSectionViewModel<RadioConfigurationReprogrammingRecord>("Журнал изменения конфигурации радиомодуля");
            ReadCommand = new AsyncCommand(Read);
        }

        public ParametrJournalSectionViewModel<ParameterReprogrammingRecord> ParameterJournal { get; }

        public ParametrJournalSectionViewModel<RadioConfigurationReprogrammingRecord> RadioConfigurationJournal { get; }

        public ICommand ReadCommand { get; }

        public bool IsDateFilterEnabled
        {
            get => isDateFilterEnabled;
            // Set returns true only on a real change, so the filter is reapplied only then.
            set { if (Set(ref isDateFilterEnabled, value)) ApplyDateFilter(); }
        }

        public DateTime StartDate
        {
            get => startDate;
            set { if (Set(ref startDate, value)) ApplyDateFilter(); }
        }

        public DateTime EndDate
        {
            get => endDate;
            set { if (Set(ref endDate, value)) ApplyDateFilter(); }
        }

        private void ApplyDateFilter()
        {
            // Both sections always get the same range and the same enabled flag.
            ParameterJournal.SetDateRange(IsDateFilterEnabled, StartDate, EndDate);
            RadioConfigurationJournal.SetDateRange(IsDateFilterEnabled, StartDate, EndDate);
        }

        private async Task Read()
        {
            // Filled on the connection task and decoded only after the task completes.
            var parameters = new List<GenericEventJournalPulsarAdapter.ParameterHistoryRecord>();
            var configurations = new List<GenericEventJournalPulsarAdapter.RadioConfigurationHistoryRecord>();
            var job = new TaskJobVisual(new IconicHeader("Чтение журнала параметров", "Device.Basic.Console.Journal"));
            TaskJobRegister.Add(job);
            try
            {
                await model.CreateConnectionTask(() =>
                {
                    var driver = model.CreateDriver();
                    Log.Message("Чтение журнала параметров устройства «{0}»...", LoggerLevel.Progress, model);
                    // Both journals share the driver and the job, so a cancel skips the second
                    // read entirely, and progress keeps counting pages across both.
                    ReadAll(offset => model.ReadParameterHistoryRecords(driver, offset), parameters, job);
                    Log.Message("Чтение журнала конфигурации радиомодуля устройства «{0}»...", LoggerLevel.Progress, model);
                    ReadAll(offset => model.ReadRadioConfigurationHistoryRecords(driver, offset), configurations, job);
                    Log.Message("Прочитано записей: параметров {0}, конфигурации радиомодуля {1}", LoggerLevel.Success, parameters.Count, configurations.Count);
                }, job);
            }
            finally
            {
                TaskJobRegister.Remove(job);
                AsyncCommandHelper.AsyncFinalize(ReadCommand);
            }

            // Reached only when the task completed without throwing; each section is cleared and
            // refilled in time order.
            ParameterJournal.Records.Clear();
            foreach (var record in DecodeParameters(parameters))
            {
                ParameterJournal.Records.Add(record);
            }
            RadioConfigurationJournal.Records.Clear();
            foreach (var record in DecodeConfigurations(configurations))
            {
                RadioConfigurationJournal.Records.Add(record);
            }
            // The records were replaced, so the current range is applied to them again.
            ApplyDateFilter();
        }

        // Читает страницы, пока устройство возвращает записи
        private void ReadAll<T>(Func<int, T[]> readPage, List<T> dest, TaskJobVisual job) where T : class
        {
            // Same paging as the event journal: it stops on cancel, on a non-null DriverProcessing
            // result, or on a null or empty page, and cancel is checked only between pages.
            int offset = 0;
            while (!job.IsCanceled)
            {
                T[] page = null;
                if (model.DriverProcessing(() => page = readPage(offset)) != null || page == null || page.Length == 0)
                {
                    break;
                }
                dest.AddRange(page.Where(r => r != null));
                // The offset counts dropped null entries too, and progress rises by one per page
                // rather than per record.
                offset += page.Length;
                job.ProgressBar.Progress++;
            }
        }

        private IEnumerable<ParameterReprogrammingRecord> DecodeParameters(IEnumerable<GenericEventJournalPulsarAdapter.ParameterHistoryRecord> records)
        {
            int number = 0;
            // Sorted oldest first and numbered from 1 in that order.
            foreach (var record in records.OrderBy(r => r.DateTime))
            {
                // The catalog entry is chosen by code and the model's firmware version; null marks
                // the parameter as unsupported.
                var parameter = GeneratedJournalParameterCatalog.Catalog.FindByCode(record.ParameterCode, model.ParameterJournalFirmwareVersion, true);
                // The name falls back from the catalog to the model's own name for the code, then
                // to a generic label with the code.
                var result = new ParameterReprogrammingRecord
                {
                    Number = ++number,
                    DateTime = record.DateTime,
                    Interface = EnumHelper.FriendlyName(record.Source),
                    ParameterNumber = record.ParameterCode,
                    Name = parameter?.Name ?? model.GetEventJournalParameterName(record.ParameterCode) ?? $"Параметр {record.ParameterCode}",
                    IsUnsupported = parameter == null,
                };
                if (parameter == null)
                {
                    // Unknown parameters show their raw bytes as dash-separated hex, e.g. bytes
                    // 0x0A and 0xFF give "0A-FF".
                    result.NewValue = BitConverter.ToString(record.ParameterData);
                }
                else
                {
                    int size = GetSize(parameter.DataType);
                    // Example for UInt16, size 2: the old value is read from bytes 0–1 and the new
                    // one from bytes 4–5. Eight-byte types and types of size 0 take the else
                    // branch.
                    if (size > 0 && size <= HALF_DATA_SIZE)
                    {
                        result.OldValue = FormatValue(parameter, record.ParameterData, 0, size);
                        result.NewValue = FormatValue(parameter, record.ParameterData, HALF_DATA_SIZE, size);
                    }
                    else
                    {
                        // The whole data is passed; the typed cases read from offset 0, and the
                        // hex case prints every byte.
                        result.NewValue = FormatValue(parameter, record.ParameterData, 0, record.ParameterData.Length);
                    }
                }
                yield return result;
            }
        }

        /// <summary>
        /// Reads one value at offset in the machine's byte order, turns it into invariant-culture
        /// text and lets the catalog entry format it; offset plus the type's size must lie inside
        /// data, or BitConverter throws.
        /// </summary>
        private static string FormatValue(JournalParameter parameter, byte[] data, int offset, int size)
        {
            string raw;
            switch (parameter.DataType)
            {
                case ParameterDataType.UInt8: raw = data[offset].ToString(CultureInfo.InvariantCulture); break;
                case ParameterDataType.UInt16: raw = BitConverter.ToUInt16(data, offset).ToString(CultureInfo.InvariantCulture); break;
                case ParameterDataType.UInt32: raw = BitConverter.ToUInt32(data, offset).ToString(CultureInfo.InvariantCulture); break;
                case ParameterDataType.UInt64: raw = BitConverter.ToUInt64(data, offset).ToString(CultureInfo.InvariantCulture); break;
                case ParameterDataType.Int8: raw = ((sbyte)data[offset]).ToString(CultureInfo.InvariantCulture); break;
                case ParameterDataType.Int16: raw = BitConverter.ToInt16(data, offset).ToString(CultureInfo.InvariantCulture); break;
                case ParameterDataType.Int32: raw = BitConverter.ToInt32(data, offset).ToString(CultureInfo.InvariantCulture); break;
                case ParameterDataType.Int64: raw = BitConverter.ToInt64(data, offset).ToString(CultureInfo.InvariantCulture); break;
                // Bool is shown as its byte value before the catalog formats it.
                case ParameterDataType.Bool: raw = data[offset].ToString(CultureInfo.InvariantCulture); break;
                // "R" keeps enough digits for the text to parse back to the same float.
                case ParameterDataType.Float32: raw = BitConverter.ToSingle(data, offset).ToString("R", CultureInfo.InvariantCulture); break;
                case ParameterDataType.Float64: raw = BitConverter.ToDouble(data, offset).ToString("R", CultureInfo.InvariantCulture); break;
                default: raw = BitConverter.ToString(data, offset, size); break;
            }

            var value = parameter.FormatValue(raw);
            // The unit is appended after a space only when the catalog gives one.
            return string.IsNullOrEmpty(value.Unit) ? value.Value : value.Value + " " + value.Unit;
        }

        private static int GetSize(ParameterDataType type)
        {
            switch (type)
            {
                case ParameterDataType.UInt8:
                case ParameterDataType.Int8:
                case ParameterDataType.Bool:
                    return 1;
                case ParameterDataType.UInt16:
                case ParameterDataType.Int16:
                    return 2;
                case ParameterDataType.UInt32:
                case ParameterDataType.Int32:
                case ParameterDataType.Float32:
                    return 4;
                case ParameterDataType.UInt64:
                case ParameterDataType.Int64:
                case ParameterDataType.Float64:
                    return 8;
                // 0 marks types without a fixed size, which DecodeParameters formats from the
                // whole data.
                default:
                    return 0;
            }
        }

        // Конфигурация радиомодуля показывается блоком данных; прежнее значение — из предыдущей записи той же конфигурации
        private static IEnumerable<RadioConfigurationReprogrammingRecord> DecodeConfigurations(IEnumerable<GenericEventJournalPulsarAdapter.RadioConfigurationHistoryRecord> records)
        {
            int number = 0;
            // The last hex text seen for each configuration code, carried from record to record.
            var previous = new Dictionary<ushort, string>();
            foreach (var record in records.OrderBy(r => r.DateTime))
            {
                string data = BitConverter.ToString(record.RadioConfigurationData);
                // Looked up before it is overwritten, so the first record of a code has no old
                // value. Example: code 3 with data A and then B gives a second row with old A and
                // new B.
                previous.TryGetValue(record.ParameterCode, out var oldData);
                previous[record.ParameterCode] = data;

                var result = new RadioConfigurationReprogrammingRecord
                {
                    Number = ++number,
                    DateTime = record.DateTime,
                    Interface = EnumHelper.FriendlyName(record.Source),
                    ConfigurationNumber = record.ParameterCode,
                    ShortDescription = $"Конфигурация {record.ParameterCode}",
                };
                // Each record becomes one block with one field that holds the whole data.
                var block = new RadioConfigurationBlock { Name = "Данные конфигурации" };
                block.Fields.Add(new RadioConfigurationField { Name = "Данные", Value = data, OldValue = oldData });
                result.Blocks.Add(block);
                yield return result;
            }
        }
    }
}
