using System;
using System.Collections.Generic;
using Obbelix.Devices.Wpf.Info;
using Obbelix.Devices.Wpf.Meta;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar
{
    /// <summary>
    /// Defines atrribute for defining that device model is NetAddressable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PulsarDeviceSupportNetAddress : BaseAttribute
    {
    }

    /// <summary>
    /// Defines atrribute for defining that device model is DateTimeable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PulsarDeviceSupportDateTime : BaseAttribute
    {
    }

    /// <summary>
    /// Defines atrribute for defining that device model is Passwordable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PulsarDeviceSupportPassword : BaseAttribute
    {
    }

    /// <summary>
    /// Подключаецмое устройство.
    /// </summary>
    public sealed class PulsarUnknownDeviceModel : PulsarDeviceModel
    {
        /// <summary>
        /// Информация об устройстве.
        /// </summary>
        public static readonly FactoryDeviceInfo Info = new TypeFactoryDeviceInfo<PulsarUnknownDeviceModel>(
            "b2b01eef-5550-40ae-93cf-4ff21b17009f",
            new PropertyDeviceInfo[]
            {

            }
        );

        #region Construct and okover

        /// <summary>
        /// Конструктор.
        /// </summary>
        public PulsarUnknownDeviceModel(
            PropertyDeviceInfoStorage storage
        ) : base(storage)
        {
        }

        #endregion

        #region TypeDeviceInfo

        /// <summary>
        /// Дружественное имя.
        /// </summary>
        public override string FriendlyName => GetFriendlyName(DeviceGroup.Unknown, Manufacturer.Pulsar);

        /// <summary>
        /// Ключ иконки.
        /// </summary>
        public override string SmallIconKey => DeviceGroupHelper.GetIconKey(DeviceGroup.Unknown);

        /// <summary>
        /// Фабрики на создание.
        /// </summary>
        public override IEnumerable<IInteractionFactory> Factories
        {
            // Enumeration is deferred, so base factories are read each time the sequence is
            // iterated, not once when the property is accessed.
            get
            {
                // The override adds no factories of its own, so this model offers exactly the
                // interactions the base model provides; extend here rather than replacing the base
                // sequence.
                foreach (var i in base.Factories)
                    yield return i;
            }
        }

        #endregion

        /// <summary>
        /// Создает сторадж.
        /// </summary>
        public static PropertyDeviceInfoStorage CreateStorage(uint address)
        {
            // The storage comes from this model's Info, so calling CreateDevice on it yields a
            // PulsarUnknownDeviceModel, which the cast in CreateDevice relies on.
            var result = Info.CreateStorage();
            // The address is the only property set; the Info property list is empty, so every
            // other value stays as the storage creates it.
            result.Set(AddressProperty, address);
            return result;
        }

        /// <summary>
        /// Создает устройство.
        /// </summary>
        public static PulsarUnknownDeviceModel CreateDevice(
            uint address
        ) => (PulsarUnknownDeviceModel)CreateStorage(address).CreateDevice();
    }
}
