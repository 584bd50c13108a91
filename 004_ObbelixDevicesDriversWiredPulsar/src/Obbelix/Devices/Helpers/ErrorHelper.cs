/*
 * Turns a 32-bit error mask into the enum values whose map key, used as an index into the flags
 * returned by Bitmask.Parse32, is set, in dictionary enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using Obbelix.Helpers;
namespace Obbelix.Devices.Helpers
{
    public static class ErrorHelper
    {
        #region Methods
        public static List<TEnum> EncodeErrors<TEnum>(this IReadOnlyDictionary<uint, TEnum> errorMap, uint errorMask)
        where TEnum : struct
        {
            bool[] encoded = Bitmask.Parse32(errorMask);
            return errorMap.Where(pair => encoded[pair.Key]).Select(pair => pair.Value).ToList();
        }
        #endregion
    }
}
