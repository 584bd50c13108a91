/*
 * Factory node of the info tree that turns a property storage into a device model. Create checks
 * that the storage belongs to this factory, lets the subclass build the model, and then calls
 * AfterConstruct before returning it. CreateStorage gives an empty storage bound to the factory.
 */
using System;
using Obbelix.Devices.Wpf.Model;

#nullable enable

namespace Obbelix.Devices.Wpf.Info
{
    /// <summary>
    /// Представляет информацию о фабрике для создания устройства.
    /// </summary>
    public abstract class FactoryDeviceInfo : ClassDeviceInfo
    {
        internal FactoryDeviceInfo(string id, params BaseDeviceInfo[] childs) : base(id, childs)
        {
        }

        /// <summary>
        /// Создаёт модель устройства, внутренняя реализация.
        /// </summary>
        /// <param name="storage"> Хранилище данных, используемое при создании. </param>
        /// <returns> Возвращает модель устройсва. </returns>
        protected abstract BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage);

        /// <summary>
        /// Создаёт модель устройства.
        /// </summary>
        /// <param name="storage"> Хранилище данных, используемое при создании. </param>
        /// <returns> Возвращает модель устройсва. </returns>
        public BaseDeviceModel Create(PropertyDeviceInfoStorage storage)
        {
            if (storage is null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            // A storage whose Factory is not equal to this one throws, because its values are
            // keyed by another factory's properties.
            if (!storage.Factory.Equals(this))
            {
                throw new ArgumentOutOfRangeException(nameof(storage));
            }

            var retval = CreateInternal(storage);
            // AfterConstruct runs only after the subclass has fully built the model, so it can
            // rely on a finished object.
            retval.AfterConstruct();
            return retval;
        }
    }

    public static class FactoryDeviceInfoHelper
    {
        public static PropertyDeviceInfoStorage CreateStorage(this FactoryDeviceInfo factory) => new(factory);
    }
}
