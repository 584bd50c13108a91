/*
 * Reads and writes the device's numbered configuration parameters. The raw byte forms do the
 * transaction, and the typed and uint overloads only convert the value or cast the index before
 * calling them.
 */
using System;
using Obbelix.Connections.Model;
using Obbelix.Helpers;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    partial class PulsarDeviceDriver
    {
        protected byte[] NetReadParameter(int index)
        {
            return Transaction<PulsarAdapter.ReadParameterIncomingPacket>(new PulsarAdapter.ReadParameterOutgoingPacket(index)).Data;
        }

        public T NetReadParameter<T>(int index)
        {
            // The value is decoded from the start of the parameter bytes. Any bytes beyond T's
            // width are ignored.
            return DataHelper.ConvertFrom<T>(NetReadParameter(index), 0);
        }

        public T NetReadParameter<T>(uint index)
        {
            return NetReadParameter<T>((int)index);
        }

        public T NetReadParameterEnum<T>(int index)
            where T : struct
        {
            // The value is read as a long from offset 0 and then must match a defined member of T.
            // An undefined value counts as bad device content.
            var value = Enum.ToObject(typeof(T), NetReadParameter<long>(index));

            if (!Enum.IsDefined(typeof(T), value))
            {
                throw new NetworkDeviceBadContentException();
            }

            return (T)value;
        }

        protected void NetWriteParameter(int index, byte[] data)
        {
            var code = Transaction<PulsarAdapter.WriteParameterIncomingPacket>(new PulsarAdapter.WriteParameterOutgoingPacket(index, data)).Result;

            // A nonzero result code becomes a write-failed exception, so
            // DriverProcessingWithPassword can retry after entering the password.
            if (code != 0)
            {
                throw new PulsarDeviceWriteParamFailedException(index, code);
            }
        }

        protected void NetWriteParameter<T>(int index, T data)
        {
            NetWriteParameter(index, DataHelper.ConvertTo<T>(data));
        }

        protected void NetWriteParameter<T>(uint index, T data)
        {
            // The index is cast without a range check, so values above Int32.MaxValue become
            // negative.
            NetWriteParameter<T>((int)index, data);
        }
    }
}
