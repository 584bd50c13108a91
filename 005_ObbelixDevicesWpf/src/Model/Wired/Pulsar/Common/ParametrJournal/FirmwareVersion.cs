/*
 * Holds a firmware version as a major and minor number, formats it as zero-padded text, and orders
 * versions by major number first, then by minor.
 */
using System;
using System.Globalization;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal
{
    public struct FirmwareVersion : IComparable<FirmwareVersion>
    {
        public FirmwareVersion(
          int major,
          int minor)
        {
            Major = major;
            Minor = minor;
        }

        public int Major { get; }
        public int Minor { get; }
        /// <summary>
        /// Major 5 and Minor 3 print as 005-03; the invariant culture keeps the output the same
        /// under any locale.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:000}-{1:00}", Major, Minor);
        public int CompareTo(FirmwareVersion other)
        {
            int num = Major.CompareTo(other.Major);
            return num != 0 ? num : Minor.CompareTo(other.Minor);
        }
    }
}
