/*
 * Model of a Pulsar-protocol heat meter device. It keeps the serial number, the address and the
 * energy and pressure units in a property storage, and it fills four summary dashboards:
 * checksums, battery voltage, sensor types and system errors. Each dashboard reads the device
 * through a fresh HeatMeterCalcDriver inside a connection task and then rebuilds its items from
 * the stored result. The parameter set it reports depends on the units chosen at the moment of
 * enumeration. A serial-number read task is answered from the cached value, and three interaction
 * consoles are added to the base factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Pulsar;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using static Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    /// <summary>
    /// Модель счётчика теплоты СТД-Тепловычислитель
    /// </summary>
    [PulsarDeviceSupportPassword]
    [PulsarDeviceSupportDateTime]
    [PulsarDeviceSupportNetAddress]
    public sealed partial class HeatMeterCalcModel : PulsarIotDeviceModel, IPulsarSerialResponsible, IVisualParamProvider, IParamProvider
    {
        #region Параметры устройства
        /// <summary>
        /// Storage key for the serial number. The constructor copies its value once into
        /// SerialNumber, so a later change in storage is not seen by SerialNumber.
        /// </summary>
        private static readonly UintPropertyDeviceInfo serialNumberProperty =
            new UintPropertyDeviceInfo("203f3791-0a5c-4dd9-b3d6-5a91d0a5d433");
        /// <summary>
        /// Серийный номер
        /// </summary>
        public uint SerialNumber { get; private set; }

        /// <summary>
        /// The getter reads the storage on every call, so ParamSet always picks the energy
        /// parameter groups for the unit stored right now.
        /// </summary>
        private static readonly EnumPropertyDeviceInfo<EnergyUnit> energyUnitProperty =
            new EnumPropertyDeviceInfo<EnergyUnit>("79c3d79b-4359-463d-9124-fcea18180aab");
        /// <summary>
        /// Единицы измерения тепловой энергии
        /// </summary>
        public EnergyUnit EnergyUnit { get => Storage.Get(energyUnitProperty); set => Storage.Set(energyUnitProperty, value); }

        /// <summary>
        /// Like EnergyUnit, this is read live from storage and chooses which pressure parameter
        /// groups ParamSet returns.
        /// </summary>
        private static readonly EnumPropertyDeviceInfo<PressureUnit> pressureUnitProperty =
            new EnumPropertyDeviceInfo<PressureUnit>("19d524dd-09aa-4e65-9372-c7c5636c2103");
        /// <summary>
        /// Единицы измерения давления
        /// </summary>
        public PressureUnit PressureUnit { get => Storage.Get(pressureUnitProperty); set => Storage.Set(pressureUnitProperty, value); }
        #endregion

        #region Краткая информация об устройстве
        /// <summary>
        /// Each instance has its own dashboards. InitializeUiElements inserts them into summaryInfo
        /// at positions 1 to 4.
        /// </summary>
        private readonly DashboardModel ErrorsDashboard = new DashboardModel() { Name = "Системные ошибки" };
        private readonly DashboardModel BattaryDashboard = new DashboardModel() { Name = "Напряжение батареи" };
        private readonly DashboardModel ChecksumDashboard = new DashboardModel() { Name = "Контрольные суммы" };
        private readonly DashboardModel TypeVolumeSensorsDashboard = new DashboardModel() { Name = "Типы датчиков давления" };
        private const int PRODUCT_CODE = 18;
        #endregion



        /// <summary>
        /// The steps must run in this order: icon, cached serial number and address from storage,
        /// and only then the dashboards and the SummaryInfoRequired subscription.
        /// </summary>
        internal HeatMeterCalcModel(PropertyDeviceInfoStorage storage) : base(storage)
        {
            summaryInfo.IconName = ICON_NAME_DEVICE;

            SerialNumber = Storage.Get(serialNumberProperty);
            Address = Storage.Get(AddressProperty);

            InitializeUiElements();
        }

        private const string ICON_NAME_DEVICE = "018";
        /// <summary>
        /// The device-specific parameters that ParamSet returns right after the base ones. The
        /// static constructor fills it with the serial number parameter only.
        /// </summary>
        private static readonly IList<ParamKindInfo> parameters;
        /// <summary>
        /// Static field initializers run in textual order, so the three property keys declared
        /// above are already assigned when this node is built. Moving this field above them would
        /// pass null keys.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("5d27ac66-1a38-4d61-a1e4-ad1084c0c0d3",
            serialNumberProperty, energyUnitProperty, pressureUnitProperty);

        static HeatMeterCalcModel()
        {
            parameters = new List<ParamKindInfo>()
            {
                Params.SerialNumberParameter
            };
        }

        #region Управление картой параметров

        /// <summary>
        /// Утилита преобразования системных ошибок из битовой структуры в список ошибок
        /// </summary>
        private static readonly IReadOnlyDictionary<uint, HeatMeterCalcSystemErrors> ErrorMap = new Dictionary<uint, HeatMeterCalcSystemErrors>()
            {
                { 0, HeatMeterCalcSystemErrors.ResetRam },
                { 1, HeatMeterCalcSystemErrors.NoExternalPowerSupply },
                { 2, HeatMeterCalcSystemErrors.LowBattery },
                { 3, HeatMeterCalcSystemErrors.EEPROMReadWriteError },
                { 4, HeatMeterCalcSystemErrors.ErrorRestoringDataFromCache },
            };

        /// <summary>
        /// Локализованные названия системных ошибок
        /// </summary>
        private static readonly Dictionary<HeatMeterCalcSystemErrors, string> LocalizatedErrors =
            ErrorMap.ToDictionary(error => error.Value, error => error.Value.FriendlyName());

        /// <summary>
        /// Результат чтения системных ошибок устройства
        /// </summary>
        private Dictionary<HeatMeterCalcSystemErrors, bool> SystemErrors;

        /// <summary>
        /// Runs inside a connection task. It replaces SystemErrors with the decoded cumulative
        /// error mask, so SystemErrors stays null until a read succeeds.
        /// </summary>
        private void ReadErrors()
        {
            var driver = CreateDriver();

            Obbelix.Helpers.Model.Log.Message($"Чтение информации об ошибках устройства «{this}»...");
            SystemErrors = EncodeErrors(driver.NetCumulativeSystemErrors);
            Obbelix.Helpers.Model.Log.Message("Информация об ошибках устройства успешно прочитана");
        }

        /// <summary>
        /// Turns the 32-bit mask into one flag per error. The flag for each error is the entry of
        /// the Parse32 array at the bit index given by the ErrorMap key. For example, if the array
        /// holds true at indexes 0 and 2, ResetRam and LowBattery are true and the other three are
        /// false. If two bit indexes map to the same error, the error is true when any of them is
        /// set.
        /// </summary>
        private Dictionary<HeatMeterCalcSystemErrors, bool> EncodeErrors(uint errorMask)
        {
            bool[] bits = Bitmask.Parse32(errorMask);

            var encode = new Dictionary<HeatMeterCalcSystemErrors, bool>();

            foreach (var error in ErrorMap)
            {
                // The ErrorMap keys are 0 to 4, so they always fall inside the 32 entries.
                bool bit = bits[error.Key];

                if (encode.ContainsKey(error.Value))
                {
                    if (bit)
                        encode[error.Value] = true;
                }
                else
                {
                    encode.Add(error.Value, bit);
                }
            }
            return encode;
        }
        #endregion




        #region Управление элементами, входящими в состав краткой информации об устройстве
        /// <summary>
        /// Insert at indexes 1 to 4 needs summaryInfo.Dashboards to hold at least one entry
        /// already. Otherwise the first Insert throws ArgumentOutOfRangeException.
        /// </summary>
        private void InitializeUiElements()
        {
            summaryInfo.Dashboards.Insert(1, ChecksumDashboard);
            summaryInfo.Dashboards.Insert(2, BattaryDashboard);
            summaryInfo.Dashboards.Insert(3, TypeVolumeSensorsDashboard);
            summaryInfo.Dashboards.Insert(4, ErrorsDashboard);

            // Only these three dashboards get a RefreshCommand. The sensor-type dashboard is read
            // directly by the summary handler instead.
            InitializeErrorsDashboard();
            InitializeBattaryDashboard();
            InitializeChecksumDashboard();

            // From here on, every summary request refreshes the dashboards through
            // UpdateSummaryInfoHandler.
            SummaryInfoRequired += UpdateSummaryInfoHandler;
        }

        /// <summary>
        /// Checksums, battery voltage and sensor types are read again on every summary request.
        /// System errors are read from the device only while no result is stored; after a
        /// successful read, the stored SystemErrors are only redrawn.
        /// </summary>
        private void UpdateSummaryInfoHandler()
        {
            RelayCommandHelper.SafeExecute(ChecksumDashboard.RefreshCommand);
            RelayCommandHelper.SafeExecute(BattaryDashboard.RefreshCommand);
            // This is an async void call, so the handler goes on once the method reaches its first
            // await, without waiting for the read to finish.
            InitializeTypeVolumeSensorsDashboard();

            if (SystemErrors != null)
                UpdateErrorsDashboardItems();
            else
                RelayCommandHelper.SafeExecute(ErrorsDashboard.RefreshCommand);
        }

        #region Системные ошибки
        private void InitializeErrorsDashboard()
        {
            // The command awaits the device read, finalizes the command, and then rebuilds the
            // items. If SystemErrors is still null at that point, the dashboard shows that the
            // errors could not be read.
            ErrorsDashboard.RefreshCommand = new AsyncCommand(async () =>
            {
                await CreateConnectionTask(ReadErrors);

                AsyncCommandHelper.AsyncFinalize(ErrorsDashboard.RefreshCommand);
                UpdateErrorsDashboardItems();
            });
        }
        /// <summary>
        /// Rebuilds the list from SystemErrors. It shows only the errors flagged true, each with
        /// "зафиксировано", or the "no errors" line when none are flagged. The LocalizatedErrors
        /// lookup can't miss, because both dictionaries take their keys from the ErrorMap values.
        /// </summary>
        private void UpdateErrorsDashboardItems()
        {
            ErrorsDashboard.Items.Clear();

            if (SystemErrors == null)
            {
                ErrorsDashboard.Add("Не удалось вычитать ошибки.");
                return;
            }

            foreach (var error in SystemErrors.Where(p => p.Value))
            {
                ErrorsDashboard.Add(LocalizatedErrors[error.Key], "зафиксировано");
            }

            if (ErrorsDashboard.Items.Count == 0)
                ErrorsDashboard.Add("Ошибки отсутствуют.");
        }
        #endregion Системные ошибки

        #region Напряжение батареи
        /// <summary>
        /// Результат чтения напряжения встроенной батареи
        /// </summary>
        public ushort BattaryVoltage { get; private set; }

        /// <summary>
        /// Чтение встроенной батареи
        /// </summary>
        private void ReadBatteryVoltage()
        {
            // A new driver is created for every read, on the connection that CreateConnectionTask
            // provides.
            var driver = CreateDriver();

            Log.Message($"Чтение напряжения батареи устройства «{this}»...");
            BattaryVoltage = driver.NetBatteryVoltage;
            Log.Message("Напряжения батареи успешно прочитано");
        }

        private void InitializeBattaryDashboard()
        {
            BattaryDashboard.RefreshCommand = new AsyncCommand(async () =>
            {
                await CreateConnectionTask(ReadBatteryVoltage);

                AsyncCommandHelper.AsyncFinalize(BattaryDashboard.RefreshCommand);
                UpdateBattaryDashboardItems();
            });
        }

        private void UpdateBattaryDashboardItems()
        {
            BattaryDashboard.Items.Clear();
            // Shows the raw ushort followed by "мВ". For example, a reading of 3600 is shown as
            // "3600 мВ".
            BattaryDashboard.Add("Напряжение", $"{BattaryVoltage} мВ");
        }
        #endregion

        #region Контрольные суммы
        /// <summary>
        /// Результат чтения контрольной суммы данных БД1
        /// </summary>
        public ushort ChecksumDB1 { get; private set; }

        /// <summary>
        /// Результат чтения контрольной суммы данных БД2
        /// </summary>
        public ushort ChecksumDB2 { get; private set; }

        /// <summary>
        /// Результат чтения общей контрольной суммы
        /// </summary>
        public ushort ChecksumCommon { get; private set; }

        /// <summary>
        /// Чтение контрольных сумм
        /// </summary>
        private void ReadChecksums()
        {
            // Reads the common checksum first, then DB1 and DB2, logging before and after each
            // one. A failed read leaves the later values unchanged.
            var driver = CreateDriver();

            Log.Message($"Чтение общей контрольной суммы устройства «{this}»...");
            ChecksumCommon = driver.NetChecksumAccountingParameters;
            Log.Message("Общей контрольной суммы успешно прочитана");

            Log.Message($"Чтение контрольной суммы БД1 устройства «{this}»...");
            ChecksumDB1 = driver.NetCommon.CheckSumDB1;
            Log.Message("Контрольная сумма БД1 успешно прочитана");

            Log.Message($"Чтение контрольной суммы БД2 устройства «{this}»...");
            ChecksumDB2 = driver.NetCommon.CheckSumDB2;
            Log.Message("Контрольная сумма БД2 успешно прочитана");
        }

        private void InitializeChecksumDashboard()
        {
            ChecksumDashboard.RefreshCommand = new AsyncCommand(async () =>
            {
                await CreateConnectionTask(ReadChecksums);

                AsyncCommandHelper.AsyncFinalize(ChecksumDashboard.RefreshCommand);
                UpdateChecksumDashboardItems();
            });
        }

        private void UpdateChecksumDashboardItems()
        {
            ChecksumDashboard.Items.Clear();
            // "X4" writes the value as four uppercase hexadecimal digits padded with zeros. For
            // example, 255 becomes "00FF" and 43981 becomes "ABCD".
            ChecksumDashboard.Add("Общая", ChecksumCommon.ToString("X4"));
            ChecksumDashboard.Add("БД1", ChecksumDB1.ToString("X4"));
            ChecksumDashboard.Add("БД2", ChecksumDB2.ToString("X4"));
        }
        #endregion Контрольные суммы

        #region Тип датчиков объёма
        /// <summary>
        /// Результат чтения типов датчиков объёма #1..#6
        /// </summary>
        public TypeVolumeSensor[] TypeSensorsVolume { get; private set; }

        /// <summary>
        /// A new six-slot array is assigned before the loop. If the loop stops early, the slots it
        /// didn't reach keep the enum's default value.
        /// </summary>
        private void ReadTypeVolumeSensors()
        {
            var driver = CreateDriver();
            TypeSensorsVolume = new TypeVolumeSensor[6];

            for (int i = 0; i < TypeSensorsVolume.Length; i++)
            {
                Log.Message($"Чтение тип датчика давления #{i + 1} устройства «{this}»...");
                TypeSensorsVolume[i] = driver.NetTypeSensorsVolume[i];
                Log.Message($"Тип датчика давления #{i + 1} успешно прочитана");
            }
        }

        /// <summary>
        /// Clearing RefreshCommand leaves this dashboard with no refresh command of its own. It is
        /// filled only through this method, which runs on each summary request.
        /// </summary>
        private async void InitializeTypeVolumeSensorsDashboard()
        {
            TypeVolumeSensorsDashboard.RefreshCommand = null;

            await CreateConnectionTask(ReadTypeVolumeSensors);

            UpdateTypeVolumeSensorsDashboardItems();
        }

        /// <summary>
        /// Relies on TypeSensorsVolume having been assigned by ReadTypeVolumeSensors. It writes one
        /// row per array slot, numbered from 1 and showing the enum's friendly name.
        /// </summary>
        private void UpdateTypeVolumeSensorsDashboardItems()
        {
            TypeVolumeSensorsDashboard.Items.Clear();
            for (int i = 0; i < TypeSensorsVolume.Length; i++)
            {
                TypeVolumeSensorsDashboard.Add($"Тип датчика давления {i + 1}", EnumHelper<TypeVolumeSensor>.FriendlyName(TypeSensorsVolume[i]));
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Lets the base class work with the same typed driver that the dashboard reads use.
        /// </summary>
        protected override PulsarDeviceDriver CreatePulsarDriver()
        {
            return CreateDriver();
        }

        /// <summary>
        /// Создаётся новый драйвер устройства по существующему соединению
        /// </summary>
        public HeatMeterCalcDriver CreateDriver()
        {
            return CreateDriver<HeatMeterCalcDriver>();
        }

        /// <summary>
        /// The sequence is lazy, so EnergyUnit and PressureUnit are read when enumeration reaches
        /// their groups. Order: base parameters, serial number, the two energy groups, the four
        /// pressure groups, heat inputs, the current pulse input, and then the systems.
        /// </summary>
        public override IEnumerable<ParamKindInfo> ParamSet
        {
            get
            {
                foreach (var param in base.ParamSet)
                    yield return param;

                foreach (var param in parameters)
                    yield return param;

                foreach (var param in Params.ThermalEnergies1[EnergyUnit])
                    yield return param;

                foreach (var param in Params.ThermalEnergies2[EnergyUnit])
                    yield return param;

                foreach (var param in Params.PressuresByPipe1[PressureUnit])
                    yield return param;

                foreach (var param in Params.PressuresByPipe2[PressureUnit])
                    yield return param;

                foreach (var param in Params.Pressures1[PressureUnit])
                    yield return param;

                foreach (var param in Params.Pressures2[PressureUnit])
                    yield return param;

                // The slots the calculator has no heat input for stay empty and are skipped.
                foreach (var heatInput in Params.HeatInputs.Where(h => h.ThermalPowerHeating != null))
                    foreach (var param in heatInput.Parameters())
                        yield return param;

                // The pulse input's parameters are always added, after any heat inputs.
                foreach (var param in Params.CurrentPulseInput.Parameters())
                    yield return param;

                foreach (var param in Params.Systems)
                    yield return param;
            }
        }

        /// <summary>
        /// The name is built from the device group and the manufacturer only.
        /// </summary>
        public override string FriendlyName => BaseDeviceModel.GetFriendlyName(DeviceGroup.HeatMeterCalc, Manufacturer.Pulsar, null);

        public override string SmallIconKey => DeviceGroupHelper.GetIconKey(DeviceGroup.HeatMeterCalc);

        /// <summary>
        /// Takes the first serial-number read task out of the caller's list and answers it from the
        /// cached SerialNumber, without asking the device. Any further serial-number tasks and all
        /// other tasks go on to the base implementation. The list passed in is changed by this
        /// call.
        /// </summary>
        protected override void ExecuteParamTask(IList<ParamTaskInfo> source)
        {
            var serialNumberTask = source.OfType<ReadCurrentParamTaskInfo>()
                .FirstOrDefault(t => Equals(t.ParamKind, Params.SerialNumberParameter));

            if (serialNumberTask != null)
            {
                // The task is removed before the base call, so the base never handles it a second
                // time.
                source.Remove(serialNumberTask);
                ParamTaskInfoHelper.Execute(serialNumberTask, this, () => serialNumberTask.ResultReceive(this,
                    new ParamTaskValue(ValueData.FromUnsigned(SerialNumber))));
            }

            base.ExecuteParamTask(source);
        }

        /// <summary>
        /// Предоставляет настройки отображения элемента, который использует
        /// данный экземпляр в качестве источника информации
        /// </summary>
        public override ParamVisualInfo ParamProviderVisualInfo => new ParamVisualInfo(3.05);

        /// <summary>
        /// Предоставляет человекочитаемое название источника информации
        /// </summary>
        public override string ParamProviderName => ToString();

        #region Фабрики взаимодействия с устройством

        /// <summary>
        /// Returns the base factories first and then the three device consoles, in a fixed order.
        /// </summary>
        public override IEnumerable<IInteractionFactory> Factories
        {
            get
            {
                foreach (var factory in base.Factories)
                    yield return factory;

                yield return dataBaseConfiguratorFactory;
                yield return verificationFactory;
                yield return measurementUnitsFactory;
            }
        }
        /// <summary>
        /// The lambda refers to its own field, which works because it runs only after the field has
        /// been assigned. First() throws InvalidOperationException if the context holds no
        /// HeatMeterCalcModel.
        /// </summary>
        private static readonly IInteractionFactory dataBaseConfiguratorFactory = InteractionFactory
            .Default(context => new DataBaseConfiguratorConsole(dataBaseConfiguratorFactory, context.OfType<HeatMeterCalcModel>().First()),
                     InteractionInfo<DataBaseConfiguratorConsole, HeatMeterCalcModel>.Single);

        private static readonly IInteractionFactory verificationFactory = InteractionFactory
            .Default(context => new VerificationConsole(verificationFactory, context.OfType<HeatMeterCalcModel>().First()),
                     InteractionInfo<VerificationConsole, HeatMeterCalcModel>.Single);

        /// <summary>
        /// Unlike the two consoles above, this one is registered with InteractionInfo Multiple
        /// rather than Single.
        /// </summary>
        private static readonly IInteractionFactory measurementUnitsFactory = InteractionFactory
            .Default(context => new MeasurementUnitsConsole(measurementUnitsFactory, context.OfType<HeatMeterCalcModel>().First()),
                     InteractionInfo<MeasurementUnitsConsole, HeatMeterCalcModel>.Multiple);



        /// <summary>
        /// These static fields are shared by every HeatMeterCalcModel instance, not kept per
        /// device.
        /// </summary>
        private static bool isVerifyEnable = false;

        private static VerificationViewModel verificationViewModel;

        private static MeasurementUnitsViewModel measurementUnitsViewModel;
        #endregion





        /// <summary>
        /// The event journal is reported as supported for every instance, without asking the
        /// device.
        /// </summary>
        protected override bool CheckEventJournalSupported()
        {
            return true;
        }
    }
}
