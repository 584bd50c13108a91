/*
 * Menu record serialized as XML attributes on a Menu element, holding a mask, an id and a delay.
 */
using System;
using System.Xml.Serialization;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model
{
    [XmlRoot("Menu")]
    public sealed class MenuData : IMenuData
    {
        int delay;

        [XmlAttribute]
        public ulong Mask { get; set; }

        [XmlAttribute]
        public int Delay
        {
            get { return delay; }
            set
            {
                // Delay must fit in one byte (0 to 255); for example, -1 or 256 throws and leaves
                // the stored value unchanged.
                if (value < 0 || value > byte.MaxValue)
                    throw new ArgumentOutOfRangeException("value");

                delay = value;
            }
        }

        [XmlAttribute]
        public Guid Id { get; set; }
    }
}
