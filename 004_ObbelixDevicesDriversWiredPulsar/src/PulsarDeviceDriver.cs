/*
 * Pulsar device driver core. It owns the adapter that carries the address, turns error replies
 * into protocol exceptions, and converts parameter strings using code page 1251. The partial files
 * build their operations on Transaction. CheckIncomingPacket here is what makes a device error
 * surface as a PulsarDeviceProtocolException with a code that callers can test.
 */
using System;
using System.Linq;
using System.Text;
using Obbelix.Connections.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Protocols.Adapters;
using Obbelix.Protocols.Adapters.Generic.Pulsar;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    public partial class PulsarDeviceDriver : PacketNetworkDeviceDriver
    {
        /// <summary>
        /// Parameter strings (and the electricity meter adapter) use code page 1251, which .NET
        /// only knows once the code pages provider is registered.
        /// </summary>
        static PulsarDeviceDriver()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Default construction uses a fresh adapter that also knows the journal replies the
        /// NetRead*Journal/History methods ask for; the other constructor lets callers supply a
        /// configured one.
        /// </summary>
        public PulsarDeviceDriver() : this(new GenericEventJournalPulsarAdapter())
        {
        }

        public PulsarDeviceDriver(PulsarAdapter adapter) : base(adapter)
        {
        }

        /// <summary>
        /// The cast always succeeds, because both constructors hand the base a PulsarAdapter.
        /// </summary>
        private PulsarAdapter Adapter
        {
            get
            {
                return (PulsarAdapter)this.adapter;
            }
        }

        /// <summary>
        /// The address is kept on the adapter, and NetInfo copies it to the legacy adapter it
        /// creates.
        /// </summary>
        public uint Address
        {
            get
            {
                return this.Adapter.Address;
            }

            set
            {
                this.Adapter.Address = value;
            }
        }

        protected string ParameterDataToString(byte[] data)
        {
            // The data must be exactly one parameter long. Trailing zero bytes decode to null
            // characters that stay in the returned string.
            if (data.Length != PulsarAdapter.PARAMETER_SIZE)
            {
                throw new ArgumentOutOfRangeException();
            }

            return Encoding.GetEncoding(1251).GetString(data);
        }

        protected byte[] ParameterDataFromString(string data)
        {
            // Code page 1251 uses one byte per character. Longer strings are cut to PARAMETER_SIZE
            // bytes and shorter ones are padded with zero bytes.
            var dataBytes = Encoding.GetEncoding(1251).GetBytes(data);
            var result = new byte[PulsarAdapter.PARAMETER_SIZE];
            Array.Copy(dataBytes, result, Math.Min(result.Length, dataBytes.Length));
            return result;
        }

        protected virtual string ErrorCodeToString(int code)
        {
            switch (code)
            {
                case 1:
                    return "Неподдерживаемая функция";

                case 2:
                    return "Неверная запрашиваемая маска";

                case 3:
                    return "Неверная длина запроса";

                case 4:
                    return "Неподдерживаемый параметр";

                case 5:
                    return "Операция заблокирована";

                case 6:
                    return "Значение вне диапазона";

                case 7:
                    return "Неподдерживаемый архив";

                case 8:
                    return "Предел по количеству данных";
            }

            // An unknown code returns null, and CheckIncomingPacket then falls back to a hex
            // message.
            return null;
        }

        protected override void CheckIncomingPacket(PacketAdapter.BaseIncomingPacket packet)
        {
            base.CheckIncomingPacket(packet);

            var errorIncomingPacket = packet as PulsarAdapter.ErrorIncomingPacket;

            if (errorIncomingPacket != null)
            {
                // For example, an unknown code 9 produces the message "Код ошибки 0x09". Code 5
                // keeps its text, and the password helper reacts to that code.
                throw new PulsarDeviceProtocolException(errorIncomingPacket.Code, ErrorCodeToString((int)errorIncomingPacket.Code) ?? String.Format("Код ошибки 0x{0:X2}", errorIncomingPacket.Code));
            }
        }

        public sealed override string ToString()
        {
            // The address is padded to eight digits, so 123 becomes "00000123". Longer numbers are
            // not cut.
            return String.Format("{0:D8}", Address);
        }
    }
}
