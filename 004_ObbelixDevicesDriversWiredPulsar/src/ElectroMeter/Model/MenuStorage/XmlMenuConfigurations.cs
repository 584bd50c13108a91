/*
 * XML root for a set of menu configurations sharing one delay.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.MenuStorage
{
    [XmlRoot("MenuConfigurations")]
    public sealed class XmlMenuConfigurations
    {
        private int delay;
        [XmlAttribute]
        public int Delay
        {
            get { return delay; }
            set
            {
                // Delay must fit in a byte, 0 to 255; any other value throws, including while
                // deserializing a Delay attribute.
                if ((value < 0) || (value > 255))
                    throw new ArgumentOutOfRangeException("value");
                delay = value;
            }
        }
        [XmlArray("Configurations")]
        [XmlArrayItem("MenuConfiguration")]
        public List<XmlMultiplyConfigurationMenu> Configurations { get; set; } = new List<XmlMultiplyConfigurationMenu>();
    }
}
