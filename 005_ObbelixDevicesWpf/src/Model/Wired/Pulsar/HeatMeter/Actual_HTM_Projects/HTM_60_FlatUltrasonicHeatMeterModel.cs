using System.Collections.Generic;

using Obbelix.Helpers;
using Obbelix.Devices.Wpf.Info;


namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Actual_HTM_Projects
{
    /// <summary>
    /// Квартирный теплосчётчик ультразвукового типа
    /// HTM-60-QUS-NCS-NB (NB-IoT)
    /// </summary>
    public sealed class HTM_60_FlatUltrasonicHeatMeterModel : Base.GenericHeatMeterModel
    {
        /// <summary>
        /// Доступные индексы ошибок
        /// </summary>
        protected override ulong[] AvailableErrorIndexes { get; } = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 16, 17, 18, 19 };


        /// <summary>
        /// Доступные индексы каналов служебной информации
        /// </summary>
        protected override ulong[] AvailableChannelIndexes { get; } = { 0, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };


        /// <summary>
        /// Конструктор параметрической модели
        /// </summary>
        /// <param name="storage">Хранилище свойств</param>
        public HTM_60_FlatUltrasonicHeatMeterModel(PropertyDeviceInfoStorage storage) : base(storage)
        {

        }


        /// <summary>
        /// Полный список всех возможных свойств
        /// </summary>
        /// <remarks>
        /// Данный метод создан по причине оптимизации по производительности (чтобы не путались старые значения свойств)
        /// </remarks>
        protected override string[][] AvailablePropertyNames => new[]
        {
            /* Служебные */
            new[] { "NetWorkingWithErrorsDuration" },
            new[] { "NetWorkingDuration" },
            new[] { "NetBatteryVoltage" },
            /* Настройки импульсных входов и выходов */
            /* Выход №1 */
            new[] { "NetPusleCablesParameters", "Output1", "Mode" },
            new[] { "NetPusleCablesParameters", "Output1", "Weight" },
            new[] { "NetPusleCablesParameters", "Output1", "Duration" },
            /* Вход №1 */
            new[] { "NetPusleCablesParameters", "Input1", "Weight" },
            new[] { "NetPusleCablesParameters", "Input1", "MinimalPulse" },
            /* Вход №2 */
            new[] { "NetPusleCablesParameters", "Input2", "Weight" },
            new[] { "NetPusleCablesParameters", "Input2", "MinimalPulse" },
            /* Вход №3 */
            new[] { "NetPusleCablesParameters", "Input3", "Weight" },
            new[] { "NetPusleCablesParameters", "Input3", "MinimalPulse" },
            /* Вход №4*/
            new[] { "NetPusleCablesParameters", "Input4", "Weight" },
            new[] { "NetPusleCablesParameters", "Input4", "MinimalPulse" },
            /* Канал М-Шины */
            new[] { "NetMBusNetworkAddress" },
            new[] { "NetConsumption" },
            new[] { "NetTemperatureDifference" },
            /* Температура микроконтроллера */
            new[] { "NetMicrocontrollerTemperature" },
            new[] { "NetPower" }

        };



        /// <summary>
        /// This model reports an ultrasonic flow part for the base heat meter logic.
        /// </summary>
        protected override ConsumptionMeterTypes GetConsumptionMeterType()
        {
            // Акустический
            return ConsumptionMeterTypes.Ultrasonic;
        }


        /// <summary>
        /// Создание карты
        /// </summary>
        /// <remarks>
        /// Пока стоит константа.
        /// После того, как один раз получим флаги ошибок, сохраним в течение жизни устройства
        /// </remarks>
        /// <returns>Карта ошибок</returns>
        protected override IDictionary<ulong, string> CreateErrorMask()
        {
            // Получаем базовый список
            IDictionary<ulong, string> codes = base.CreateErrorMask();

            // Добавляем ошибки, которые есть только в этом приборе
            codes.Add(13, "Высокий уровень акустического шума");
            // Codes 13 and 14 are added with Add, so this throws if the base mask already holds
            // either key. The base mask must leave these codes free.
            codes.Add(14, "Низкий уровень ультразвука");

            // The mask keeps the base entries and adds the two acoustic codes on top of them.
            return codes;
        }



        protected override List<Common.EventJournal.EventModel> GetErrorEvents()
        {
            // The base event list is extended rather than replaced. Codes 13 and 14 must match the
            // keys added in CreateErrorMask and the entries in AvailableErrorIndexes.
            var events = base.GetErrorEvents();

            // Акустические ошибки работы микросхемы (.dev)
            events.Add(Common.EventJournal.EventModel.CreateError("Микросхема УЗ", "Высокий уровень акустического шума", 13, Common.EventJournal.Enums.CategoryKind.Warning, null, null));
            // Only this code carries a description saying that flow measurement is impossible.
            // Code 13 is a warning with no description.
            events.Add(Common.EventJournal.EventModel.CreateError("Микросхема УЗ", "Низкий уровень ультразвука", 14, Common.EventJournal.Enums.CategoryKind.Warning, "Измерение расхода невозможно из-за помех в акустическом канале", null));

            return events;
        }


        /// <summary>Фабричная информация</summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("d0f775ad-0056-46e2-c442-b35876c4c890");


        /// <summary>
        /// Фабричная нода
        /// </summary>
        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            /// <summary>
            /// This node is built with only the identifier, so no child property infos are passed.
            /// </summary>
            public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs) : base(id, childs)
            {
            }

            /// <summary>
            /// Every model this node creates uses the given storage. The node itself keeps no
            /// per-device state.
            /// </summary>
            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
            {
                return new HTM_60_FlatUltrasonicHeatMeterModel(storage);
            }

            /// <summary>
            /// Static data is read only after product 60 is confirmed, so no extra reads are made
            /// for devices that belong to other models.
            /// </summary>
            public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // Получаем версию
                VersionInfo version = propertyScope[VersionProperty] as VersionInfo;

                // Версии нет
                if (version == null)
                {
                    // The version has not been read yet, so the caller is asked to read the
                    // version property first, and identification runs again once it is in the
                    // scope.
                    return new PropertyIdentifyDeviceFeedback(VersionProperty);
                }
                // Проверяем указатель продукта
                else if (version.Product != 60)
                {
                    // Any product number other than 60 returns null instead of a failure feedback,
                    // so the identifier rejects this model and detection can go on to other device
                    // types.
                    return null;
                }

                // Читаем серийный номер и скачиваем оставшиеся статические свойства
                Base.GenericHeatMeterModel.ReadStaticDeviceInformation(context, propertyScope);

                // Возвращаем информацию, которая точно идентифицирует прибор
                return new SuccessIdentifyDeviceFeedback(Info);
            }

            public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
