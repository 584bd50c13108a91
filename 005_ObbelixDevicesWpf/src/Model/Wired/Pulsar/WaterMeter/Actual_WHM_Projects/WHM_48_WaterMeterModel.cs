/*
 * Describes one water meter product to the device model framework. The nested factory node
 * recognises the device by product number 48 in the version read from it, then builds a
 * WHM_48_WaterMeterModel. The model overrides parts of GenericWaterMeterModel with this product's
 * data: which error bits and pulse channels exist, which driver properties to show, a mechanical
 * meter type, and how the interface type follows from the modification number. The archive channel
 * mask written during identification must stay in step with the channel list.
 */
using System;
using System.Collections.Generic;
using Obbelix.Devices.Drivers.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects.Base;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.WaterMeter.Actual_WHM_Projects
{
    public sealed class WHM_48_WaterMeterModel : GenericWaterMeterModel
    {
        /// <summary>
        /// Error bit positions reported for this product; the list skips positions such as 5, 7, 8,
        /// 11 and 12.
        /// </summary>
        protected override List<ulong> AvailableErrorIndexes { get; } = new()
        {
            0,  // Сброс при включении
            1,  // Ошибка ПЗУ (Flash)
            2,  // Ошибка EEPROM
            3,  // Низкое напряжение батареи
            4,  // Ошибка магнита (если есть датчик)
            6,  // Неудачная инициализация датчика потока
            9,  // Обратный поток
            10, // Низкий поток
            13  // Дроссель 1 переключился на второй
        };

        /// <summary>
        /// Only two channels, 0 and 7, are exposed; the archive mask 129u set in IdentifyDevice has
        /// exactly bits 0 and 7 set.
        /// </summary>
        protected override List<ulong> AvailableChannelIndexes { get; } = new()
        {
            0,  // Импульсы общего расхода
            7   // Подключение к MBus
        };

        public WHM_48_WaterMeterModel(PropertyDeviceInfoStorage storage)
            : base(storage)
        { }

        /// <summary>
        /// Single shared factory node with a fixed id; identification returns it on success, so
        /// CreateInternal on this node is what produces the model.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new PrivateFactoryInfoNode("c3c5b602-1854-49ee-dcdf-cc56b8ee785c");

        private sealed class PrivateFactoryInfoNode : FactoryDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateFactoryInfoNode(string id, params PropertyDeviceInfo[] childs)
                : base(id, childs)
            { }

            protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage)
                => new WHM_48_WaterMeterModel(storage);

            /// <summary>
            /// Runs in three steps: ask for the version if it is not known yet, reject other
            /// products, then fill the scope and report success.
            /// </summary>
            public IdentifyDeviceFeedback IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                // When the version has not been read into the scope, the feedback names
                // VersionProperty so it can be supplied before this method is called again.
                if (propertyScope[PulsarIotDeviceModel.VersionProperty] is not VersionInfo version)
                    return new PropertyIdentifyDeviceFeedback(PulsarIotDeviceModel.VersionProperty);

                // A null result means the device is not this model.
                if (version.Product != 48)
                    return null;

                ReadStaticDeviceInformation(context, propertyScope);
				// 129 is binary 10000001, so bits 0 and 7 are on, the same indexes as
				// AvailableChannelIndexes; the mask is written after the static device information
				// is read.
				propertyScope.Set(GenericWaterMeterModel.archiveChannelsMaskProperty, 129u);

                return new SuccessIdentifyDeviceFeedback(Info);
            }

            /// <summary>
            /// Per-property identification is not offered by this node and always throws.
            /// </summary>
            public IdentifyPropertyFeedback IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
                => throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a new list on each read; each entry is a path of driver property names, and here
        /// every path has one element.
        /// </summary>
        protected override List<string[]> AvailablePropertyNames
        {
            get
            {
                List<string[]> propsNames = new();
                propsNames.Add(new[] { nameof(GenericWaterMeterDriver.NetBatteryVoltage) });
                propsNames.Add(new[] { nameof(GenericWaterMeterDriver.NetConsumption) });

                return propsNames;
            }
        }

        protected override ConsumptionMeterTypes GetConsumptionMeterType() => ConsumptionMeterTypes.Mechanical;

        protected override ConnectionInterfaceTypes GetConnectionInterface()
        {
            ConnectionInterfaceTypes interfaceType;
            // Only the last decimal digit of Modification selects the interface, so 23 gives 3 and
            // maps to PulsarIot; digits 2, 5, 7, 8 and 9 give Unknown.
            if (Version.Modification % 10 == 0)
                interfaceType = ConnectionInterfaceTypes.Pulse;
            else if (Version.Modification % 10 == 1)
                interfaceType = ConnectionInterfaceTypes.RS485;
            else if (Version.Modification % 10 == 3)
                interfaceType = ConnectionInterfaceTypes.PulsarIot;
            else if (Version.Modification % 10 == 4)
                interfaceType = ConnectionInterfaceTypes.Lora;
            else if (Version.Modification % 10 == 6)
                interfaceType = ConnectionInterfaceTypes.WMBus;
            else
                interfaceType = ConnectionInterfaceTypes.Unknown;
            return interfaceType;
        }

        /// <summary>
        /// Takes the base error labels and adds a label for bit 13, which is also the last entry of
        /// AvailableErrorIndexes.
        /// </summary>
        protected override IDictionary<ulong, string> CreateErrorMask ()
        {
            IDictionary<ulong, string> errors = base.CreateErrorMask();
            errors.Add(13, "Дроссель 1");
            return errors;
        }
	}
}
