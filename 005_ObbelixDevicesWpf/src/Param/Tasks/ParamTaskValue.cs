/*
 * Immutable pair of an optional value and its optional timestamp, as returned by parameter tasks.
 * Equality and hashing use the raw nullable fields, so two values with no data and no timestamp
 * compare equal to each other and to Empty.
 */
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    public sealed class ParamTaskValue
    {
        public ParamTaskValue(ValueData? value = null, DateTime? packDateTime = null)
        {
            Data = value;
            Timestamp = packDateTime;
        }

        public ValueData? Data { get; private set; }

        public DateTime? Timestamp { get; private set; }

        public DateTime SafeTimestamp
        {
            // Falls back to the current local time when no timestamp was recorded, so ToString of
            // Empty shows the moment it is printed.
            get { return Timestamp != null ? Timestamp.Value : DateTime.Now; }
        }

        public override string ToString()
        {
            return string.Format(
                "[{0}] \"{1}\"",
                SafeTimestamp.ToString("dd.MM.yy HH:mm:ss"),
                Data != null ? Data.Value.Signed.ToString() : "n/a");
        }

        public override bool Equals(object obj)
        {
            var other = obj as ParamTaskValue;
            if (other == null)
                return false;
            if (ReferenceEquals(other, this))
                return true;
            // Compares Timestamp rather than SafeTimestamp, so a missing timestamp only matches
            // another missing one.
            return other.Data.Equals(Data) && other.Timestamp == Timestamp;
        }

        public override int GetHashCode()
        {
            return (Data.GetHashCode() * 397) ^ Timestamp.GetHashCode();
        }

        // ReSharper disable once InconsistentNaming
        public static readonly ParamTaskValue Empty = new ParamTaskValue();
    }
}
