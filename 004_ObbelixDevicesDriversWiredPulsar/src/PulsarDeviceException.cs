/*
 * Exceptions raised by the Pulsar driver, each reporting its own logger level. Not-supported
 * errors log at Notify, and the rest log at Error. The write-failed branch groups refused
 * parameter and clock writes, which are the errors DriverProcessingWithPassword answers by
 * entering the password. Its other triggers are a protocol exception with code 5 and, while
 * setting the password, a not-supported exception. Every constructor here is internal or protected
 * internal, so only this assembly throws them.
 */
using System;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Drivers.Wired.Pulsar
{
    public abstract class PulsarDeviceException : PacketNetworkDeviceException
    {
        protected internal PulsarDeviceException(string message) : base(message)
        {
        }
    }

    public class PulsarDeviceNotSupportedException : PulsarDeviceException
    {
        internal PulsarDeviceNotSupportedException(String message = null) : base(message ?? "Операция не поддерживается")
        {
        }

        public override LoggerLevel Level
        {
            get
            {
                return LoggerLevel.Notify;
            }
        }
    }

    public abstract class PulsarDeviceWriteFailedException : PulsarDeviceException
    {
        protected internal PulsarDeviceWriteFailedException(string message) : base(message)
        {
        }
    }

    public sealed class PulsarDeviceWriteParamFailedException : PulsarDeviceWriteFailedException
    {
        /// <summary>
        /// The code is shown in decimal and the index in four hex digits. For example, index 18
        /// with code 3 gives "Ошибка #3 при записи настроечного параметра 0x0012". The base message
        /// is built before these range checks run.
        /// </summary>
        internal PulsarDeviceWriteParamFailedException(int index, int code) : base(String.Format("Ошибка #{0} при записи настроечного параметра 0x{1:X4}", code, index))
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (code < 0)
            {
                throw new ArgumentOutOfRangeException("code");
            }

            this.Index = index;
            this.Code = code;
        }

        public int Index { get; private set; }
        public int Code { get; private set; }

        public override LoggerLevel Level
        {
            get
            {
                return LoggerLevel.Error;
            }
        }
    }

    public sealed class PulsarDeviceWriteDateTimeFailedException : PulsarDeviceWriteFailedException
    {
        internal PulsarDeviceWriteDateTimeFailedException(string message = null) : base(message ?? "Ошибка записи даты/времени")
        {
        }

        public override LoggerLevel Level
        {
            get
            {
                return LoggerLevel.Error;
            }
        }
    }

    public sealed class PulsarDeviceProtocolException : PulsarDeviceException
    {
        /// <summary>
        /// Code holds the device's error number as CheckIncomingPacket received it. Callers compare
        /// it against 4 and 5 to choose a fallback or a password retry.
        /// </summary>
        internal PulsarDeviceProtocolException(int code, string message) : base(message)
        {
            if (code < 0)
            {
                throw new ArgumentOutOfRangeException("code");
            }

            this.Code = code;
        }

        public int Code { get; private set; }

        public override LoggerLevel Level
        {
            get
            {
                return LoggerLevel.Error;
            }
        }
    }
}
