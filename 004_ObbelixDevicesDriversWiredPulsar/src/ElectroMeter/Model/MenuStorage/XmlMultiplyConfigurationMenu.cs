/*
 * One named menu configuration in a MenuConfigurations document, stored as id, mask and name
 * attributes.
 */
using System;
using System.Xml.Serialization;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.MenuStorage
{
    public class XmlMultiplyConfigurationMenu : IMenuData
    {
        [XmlAttribute]
        public Guid Id { get; set; }
        [XmlAttribute]
        public ulong Mask { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
    }
}
