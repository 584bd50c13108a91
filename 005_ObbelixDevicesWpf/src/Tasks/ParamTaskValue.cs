/*
 * One parameter value with an optional timestamp; either the data or the timestamp may be missing.
 */
using System;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Tasks
{
    public sealed class ParamTaskValue
    {
        public ParamTaskValue(ValueData? data = null, DateTime? timestamp = null)
        {
            Data = data;
            Timestamp = timestamp;
        }
        
        public ValueData? Data
        {
            get;
            private set;
        }
        
        public DateTime? Timestamp
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Falls back to the current local time when no timestamp is stored, so the result can
        /// differ between calls.
        /// </summary>
        public DateTime SafeTimestamp
        {
            get
            {
                return (Timestamp != null) ? Timestamp.Value : DateTime.Now;
            }
        }

        /// <summary>
        /// Shows the safe timestamp as day.month.two-digit-year with 24-hour time, then the data's
        /// Signed value, or n/a when there is no data.
        /// </summary>
        public override string ToString()
        {
            return String.Format("[{0}] \"{1}\"",
                SafeTimestamp.ToString("dd.MM.yy HH:mm:ss"),
                (Data != null) ? Data.Value.Signed.ToString() : "n/a");
        }

        /// <summary>
        /// Equal when the data match (both missing or equal values) and the timestamps are both
        /// missing or equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ParamTaskValue value = obj as ParamTaskValue;

            if (value == null)
            {
                return false;
            }
            else if (value == this)
            {
                return true;
            }
            else if (value.Data.Equals(Data))
            {
                DateTime? otherDate = value.Timestamp;
                DateTime? date = Timestamp;
                return (otherDate.HasValue == date.HasValue) && (!otherDate.HasValue || (otherDate.Value == date.Value));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A missing nullable hashes to 0, so a value with neither data nor timestamp hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return Data.GetHashCode() * 397 ^ Timestamp.GetHashCode();
        }
    }
}
