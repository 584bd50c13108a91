/*
 * A factory node that hands model creation to a function supplied at construction. That function
 * gets the property storage and returns the typed device model. FactoryDeviceInfo.Create validates
 * the storage and then reaches CreateInternal, which only invokes the function.
 */
using System;
using Obbelix.Devices.Wpf.Model;

#nullable enable

namespace Obbelix.Devices.Wpf.Info
{
    /// <summary>
    /// Представляет информацию о фабрике для создания устройства, используя в качестве алокатора делегат.
    /// </summary>
    /// <typeparam name="TDeviceModel"> Тип создаваемого устройства. </typeparam>
    public sealed class DelegateFactoryDeviceInfo<TDeviceModel> : FactoryDeviceInfo
        where TDeviceModel : BaseDeviceModel
    {
        private readonly Func<PropertyDeviceInfoStorage, TDeviceModel> allocator;

        internal DelegateFactoryDeviceInfo(string name, Func<PropertyDeviceInfoStorage, TDeviceModel> allocator, params PropertyDeviceInfo[] childs)
            : base(name, childs)
        {
            if (allocator is null)
            {
                throw new ArgumentNullException(nameof(allocator));
            }

            this.allocator = allocator;
        }

        /// <summary>
        /// The returned model goes back to Create, which calls AfterConstruct on it.
        /// </summary>
        protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage) => allocator(storage);
    }
}
