using Obbelix.Devices.Wpf.Model;

#nullable enable

namespace Obbelix.Devices.Wpf.Info
{
    /// <summary>
    /// Узел класса устройств, с которого начинается определение устройства: сам он устройство не
    /// определяет, поиск спускается к дочерним узлам.
    /// </summary>
    public sealed class IdentifyClassDeviceInfo : ClassDeviceInfo, IIdentifyDeviceInfo
    {
        internal IdentifyClassDeviceInfo(string id, params BaseDeviceInfo[] childs) : base(id, childs)
        {
        }

        IdentifyDeviceFeedback? IIdentifyDeviceInfo.IdentifyDevice(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope) => null;

        /// <summary>
        /// Свойства этого узла (адрес, пароль, дата) задаёт пользователь, из устройства они не определяются.
        /// </summary>
        IdentifyPropertyFeedback? IIdentifyDeviceInfo.IdentifyProperty(BaseDeviceModel context, PropertyDeviceInfoScope propertyScope, PropertyDeviceInfo property) => null;
    }
}
