using System;
using System.Reflection;
using Obbelix.Devices.Wpf.Model;

#nullable enable

namespace Obbelix.Devices.Wpf.Info
{
    /// <summary>
    /// Представляет информацию о фабрике, создающей устройство по его типу (конструктор с хранилищем).
    /// </summary>
    /// <typeparam name="TDeviceModel"> Тип создаваемого устройства. </typeparam>
    public sealed class TypeFactoryDeviceInfo<TDeviceModel> : FactoryDeviceInfo
        where TDeviceModel : BaseDeviceModel
    {
        internal TypeFactoryDeviceInfo(string id, params PropertyDeviceInfo[] childs)
            : base(id, childs)
        {
        }

        protected override BaseDeviceModel CreateInternal(PropertyDeviceInfoStorage storage) =>
            (TDeviceModel)Activator.CreateInstance(
                typeof(TDeviceModel),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new object[] { storage },
                null)!;
    }
}
