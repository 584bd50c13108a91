/*
 * Builds the selectable tariff years: the Any marker 255 labelled "Любой", then offsets 0 to 99
 * labelled with the full years 2000 to 2099.
 */
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
namespace Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.DLMS
{
    public static class TariffYear
    {
        public static readonly NamedValue<int>[] Values;
        public const int Any = 255;
        static TariffYear()
        {
            var values = new List<NamedValue<int>>();
            values.Add(new NamedValue<int>("Любой", Any));
            for (int i = 0; i < 100; i++)
                values.Add(new NamedValue<int>((2000 + i).ToString(), i));
            Values = values.ToArray();
        }
    }
}
