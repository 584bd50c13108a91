/*
 * Describes Pulsar devices older than the IoT generation and owns InfoProperty, the basic device
 * information that identification reads through the driver's NetInfo. InfoProperty is internal so
 * that the IoT model can check the device generation from it before reading a version.
 */
using System;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar
{
    /// <summary>
    /// Устройства до нового поколения
    /// </summary>
    public abstract class PulsarLegacyDeviceModel : PulsarDeviceModel
    {
        protected internal PulsarLegacyDeviceModel(PropertyDeviceInfoStorage storage) : base(storage)
        {

        }

        internal static readonly PropertyDeviceInfo InfoProperty = new DeviceInfoPropertyInfoNode("33d740f9-8e1c-48ea-99b8-144f302a64a9");

        public static readonly ClassDeviceInfo Info = new PrivateDeviceInfoNode("0c6afeb5-d7d7-4074-bc43-8222ca5080ef", InfoProperty);

        /// <summary>
        /// InfoProperty
        /// </summary>
        /// <remarks>
        /// Создана только для использования PulsarLegacyDeviceModel, не для общего пользования
        /// </remarks>
        private sealed class DeviceInfoPropertyInfoNode : PropertyDeviceInfo<PulsarDeviceDriver.DeviceInfo>
        {
            public DeviceInfoPropertyInfoNode(string name) : base(name)
            {

            }

            /// <summary>
            /// Null serializes to an empty string and other values use ToString, so
            /// DeserializeGeneric can restore a value only if DeviceInfo.Parse accepts that text.
            /// </summary>
            public override string SeriaizeGeneric(PulsarDeviceDriver.DeviceInfo value)
            {
                return value == null ? string.Empty : value.ToString();
            }

            public override PulsarDeviceDriver.DeviceInfo DeserializeGeneric(string data)
            {
                // When Parse returns null, the property's default value is returned instead.
                return PulsarDeviceDriver.DeviceInfo.Parse(data) ?? DefaultValueGeneric;
            }
        }

        /// <summary>
        /// Используется для определения параметров устройства
        /// </summary>
        private sealed class PrivateDeviceInfoNode : ClassDeviceInfo, IIdentifyDeviceInfo
        {
            public PrivateDeviceInfoNode(string name, params BaseDeviceInfo[] childs) : base(name, childs)
            {

            }

            /// <summary>
            /// Nothing is identified at device level; this node only supplies InfoProperty.
            /// </summary>
            IdentifyDeviceFeedback IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope)
            {
                return null;
            }

            /// <summary>
            /// Handles only InfoProperty; any other property throws NotSupportedException.
            /// </summary>
            IdentifyPropertyFeedback IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property)
            {
                if (property != InfoProperty)
                    throw new NotSupportedException();

                IdentifyPropertyFeedback feedback = null;

                var device = (PulsarDeviceModel)context;
                var driver = device.CreateDriver();

                // The feedback is set only when NetInfo returns a value, so a failed read leaves
                // the method returning null.
                device.DriverProcessing(() =>
                {
                    Log.Message("Чтение базовой информации о устройстве «{0}»...", LoggerLevel.Waiting, device);

                    var info = driver.NetInfo;

                    if (info == null)
                    {
                        Log.Message("Не удалось определить базовую информацию!", LoggerLevel.Error);
                        return;
                    }

                    feedback = new SuccessIdentifyPropertyFeedback(info);

                    Log.Message("Успешно прочтена базовая информация «{0}»", LoggerLevel.Message, info);
                });

                return feedback;
            }
        }
    }
}
