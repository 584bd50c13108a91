using System;
using System.Collections.Generic;
using System.Text;

namespace Obbelix.Protocols.Adapters.Devices.Detector
{
    using Adapters.Generic.Pulsar;
    
    /// <summary>
    /// Адаптер протокола обмена с БЦД.
    /// </summary>
    public sealed class BcdAdapter : PulsarAdapter
    {
        #region Коды функций

        /// <summary>
        /// Код функции запроса для настроек детектора.
        /// </summary>
        private const int READ_CONFIG_FUNCTION_CODE = 0x80;

        /// <summary>
        /// Код функции записи настроек детектора.
        /// </summary>
        private const int WRITE_CONFIG_FUNCTION_CODE = 0x81;

        #endregion
        /// <summary>
        /// Размер доп. информации запроса на чтение и сохранение настроек. 
        /// </summary>
        private const int BCD_CONFIG_OFFSET_SIZE = 2;

        /// <summary>
        /// Данные адаптера - регистрируемые типы пакетов.
        /// </summary>
        private static readonly Type[] RegisteredPacketTypes = new Type[]
        {
            typeof(ReadConfigIncomingPacket),
            typeof(WriteConfigIncomingPacket),
        };

        /// <summary>
        /// В случае пакетов нескольких типов, для разрешения конфликтов используем
        /// тип пакета на основе кода функции.
        /// </summary>
        /// <param name="function">Код функции из потока данных.</param>
        /// <returns>Тип данных или null, если на адаптер повешен неизвестный код функции.</returns>
        protected override Type ResolveIncomingPacketType(int function)
        {
            // The base adapter resolves first; the registered packet list is consulted only when
            // the base returns null, so a base mapping for 0x80 or 0x81 would take precedence.
            return base.ResolveIncomingPacketType(function) ?? FunctionCodeHelper.ResolveTypeByFunction(RegisteredPacketTypes, function);
        }

        #region Входящие пакеты

        /// <summary>
        /// Запрос на чтение настроек детектора.
        /// </summary>
        [FunctionCode(READ_CONFIG_FUNCTION_CODE)]
        public sealed class ReadConfigIncomingPacket : IncomingPacket
        {
            /// <summary>
            /// Байты доступных к считыванию данных.
            /// </summary>
            public ushort Availble { get; private set; }
            
            /// <summary>
            /// Значения регистров.
            /// </summary>
            public byte[] Data { get; private set; }

            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);

                // The available-bytes field takes two bytes; a reply shorter than that after the
                // base header is rejected rather than read past the end.
                if (data.Length - offset < BCD_CONFIG_OFFSET_SIZE)
                {
                    throw new BadContentException();
                }

                // BitConverter uses the machine's byte order, which on .NET Framework on x86/x64
                // is little-endian, so the two bytes are read low byte first.
                Availble = BitConverter.ToUInt16(data, offset);
                offset += BCD_CONFIG_OFFSET_SIZE;

                // A reply with no bytes after the count leaves Data as null, not an empty array,
                // so callers must check for null.
                if (data.Length - offset <= 0)
                {
                    return;
                }

                // Everything after the count is taken as register data, e.g. 10 bytes left after
                // the header give a count of 2 bytes and 8 data bytes.
                Data = new byte[data.Length - offset];
                Array.Copy(data, offset, Data, 0, Data.Length);
                offset += Data.Length;
            }
        }

        /// <summary>
        /// Запрос на запись настроек детектора.
        /// </summary>
        [FunctionCode(WRITE_CONFIG_FUNCTION_CODE)]
        public sealed class WriteConfigIncomingPacket : IncomingPacket
        {
            protected override void Decode(byte[] data, ref int offset)
            {
                base.Decode(data, ref offset);
                var dataLeft = data.Length - offset;
                // After the base header nothing more is expected; any remaining bytes are consumed
                // so the offset ends at the end of the reply.
                if (dataLeft < 0)
                {
                    throw new BadContentException();
                }

                offset += dataLeft;
            }
        }

        #endregion

        #region Исходящие пакеты

        /// <summary>
        /// Запрос на чтение настроек детектора.
        /// </summary>
        [FunctionCode(READ_CONFIG_FUNCTION_CODE)]
        public sealed class ReadConfigOutgoingPacket : OutgoingPacket
        {
            /// <summary>
            /// Смещение относительно начала настроек в байтах.
            /// </summary>
            public int Offset { get; private set; }

            /// <summary>
            /// Конструирует пакет с начала чтения данных.
            /// </summary>
            public ReadConfigOutgoingPacket(int offset)
            {
                // The offset is sent as an unsigned 16-bit value, so only 0..65535 fits; larger
                // values would be truncated by the cast.
                if (offset < 0 || offset > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException("offset");
                    
                Offset = offset;
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                // The two offset bytes follow the base header in machine byte order, e.g. offset
                // 300 (0x012C) is written as 0x2C, 0x01.
                dest.AddRange(BitConverter.GetBytes((UInt16)Offset));
            }

        }


        /// <summary>
        /// Запрос на запись настроек детектора.
        /// </summary>
        [FunctionCode(WRITE_CONFIG_FUNCTION_CODE)]
        public sealed class WriteConfigeOutgoingPacket : OutgoingPacket
        {
            /// <summary>
            /// Смещение относительно начала настроек в байтах.
            /// </summary>
            public int Offset { get; private set; }

            /// <summary>
            /// Данные.
            /// </summary>
            public byte[] Data { get; private set; }

            public WriteConfigeOutgoingPacket(int offset, byte[] data)
            {
                if (offset < 0 || offset > UInt16.MaxValue)
                    throw new ArgumentOutOfRangeException("offset");
                
                Offset = offset;
                // An empty array is accepted and produces a request carrying only the offset.
                Data = data ?? throw new ArgumentNullException("data");
            }

            public override void Encode(List<byte> dest)
            {
                base.Encode(dest);
                dest.AddRange(BitConverter.GetBytes((UInt16)Offset));
                // The data is appended as-is with no length prefix, so the receiver takes its size
                // from the packet length.
                dest.AddRange(Data);
            }
        }
        #endregion
    }
}
