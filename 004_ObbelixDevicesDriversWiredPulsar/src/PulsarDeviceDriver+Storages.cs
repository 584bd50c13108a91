/*
 * Describes device channels by index and byte width and converts their raw bytes to values. A raw
 * layer reads and writes a fixed-width TRaw at a given offset. An optional value layer converts
 * between TRaw and a caller-facing TValue through two overridable hooks. ChannelStorage holds the
 * results NetReadChannels builds.
 */
using System;
using System.Collections.Generic;
using Obbelix.Connections.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    partial class PulsarDeviceDriver
    {
        public abstract class ChannelInfo
        {
            public abstract int Size { get; }
            public abstract byte[] ConvertToRaw(object value);
            public abstract object ConvertFromRaw(IList<byte> source, int offset);

            protected internal ChannelInfo(int index)
            {
                // Index 0 to 63 is the range a single 64-bit channel mask can address in
                // NetReadChannels.
                if ((index < 0) || (index >= 64))
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                this.Index = index;
            }

            public int Index { get; private set; }

            /// <summary>
            /// Equality and hashing use only Index and are sealed. Two channels with the same index
            /// but different raw types therefore count as the same channel everywhere they are
            /// compared or hashed.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var other = obj as ChannelInfo;

                if (other == null)
                {
                    return false;
                }

                if (other == this)
                {
                    return true;
                }

                return other.Index == this.Index;
            }

            public sealed override int GetHashCode()
            {
                return this.Index.GetHashCode();
            }
        }

        public class ChannelInfo<TRaw> : ChannelInfo
        {
            internal ChannelInfo(int index) : base(index)
            {
            }

            public override int Size
            {
                get
                {
                    // The width of TRaw is how many bytes NetReadChannels and NetReadArchive take
                    // for each value of this channel.
                    return DataHelper.DataWidth<TRaw>();
                }
            }

            public override byte[] ConvertToRaw(object value)
            {
                return DataHelper.ConvertTo<TRaw>(DataHelper.ChangeType<TRaw>(value));
            }

            public override object ConvertFromRaw(IList<byte> source, int offset)
            {
                return DataHelper.ConvertFrom<TRaw>(source, offset);
            }
        }

        public class ChannelInfo<TRaw, TValue> : ChannelInfo<TRaw>, ITypeValue<TValue>
        {
            internal ChannelInfo(int index) : base(index)
            {
            }

            /// <summary>
            /// Writing changes the value to TValue, maps it to TRaw through ConvertFromValue, and
            /// then encodes it. Subclasses customise only the two hooks, because both conversions
            /// are sealed.
            /// </summary>
            public sealed override byte[] ConvertToRaw(object value)
            {
                return base.ConvertToRaw(ConvertFromValue(DataHelper.ChangeType<TValue>(value)));
            }

            public sealed override object ConvertFromRaw(IList<byte> source, int offset)
            {
                // The base returns an object, so the raw value is changed back to TRaw before
                // ConvertToValue runs.
                return ConvertToValue(DataHelper.ChangeType<TRaw>(base.ConvertFromRaw(source, offset)));
            }

            protected virtual TValue ConvertToValue(TRaw value)
            {
                return DataHelper.ChangeType<TValue>(value);
            }

            protected virtual TRaw ConvertFromValue(TValue value)
            {
                return DataHelper.ChangeType<TRaw>(value);
            }
        }

        public sealed class ChannelStorage : TypeValueStorage<ChannelInfo>
        {
            public ChannelStorage()
            {
            }
        }
    }
}
