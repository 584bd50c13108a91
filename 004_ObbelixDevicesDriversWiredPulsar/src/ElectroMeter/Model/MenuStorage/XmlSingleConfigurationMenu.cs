/*
 * XML root for a single menu configuration: a mask, a delay and an id, all stored as attributes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.MenuStorage
{
    [XmlRoot("Menu")]
    public sealed class XmlSingleConfigurationMenu : IMenuData
    {
        [XmlAttribute]
        public ulong Mask { get; set; }
        private int delay;
        [XmlAttribute]
        public int Delay
        {
            get { return delay; }
            set
            {
                // Same 0 to 255 range as XmlMenuConfigurations.Delay; out-of-range values throw.
                if ((value < 0) || (value > 255))
                    throw new ArgumentOutOfRangeException("value");
                delay = value;
            }
        }
        [XmlAttribute]
        public Guid Id { get; set; }
    }
}
