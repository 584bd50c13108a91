/*
 * Turns a 32-bit error mask into the values of the dictionary entries whose keys the parsed mask
 * marks.
 */
using System.Collections.Generic;
using System.Linq;

using Obbelix.Helpers;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeter.Legacy_HTM_015
{
    public static class ErrorMapExtension
    {
        public static IEnumerable<T> EncodeErrors<T>(this Dictionary<int, T> errorMap, uint errorMask) where T : struct
        {
            var encoded = Bitmask.Parse32(errorMask);

            // Several keys may share one value, and Distinct returns it once.
            return errorMap.Where(p => encoded[p.Key]).Select(v => v.Value).Distinct();
        }
    }
}
