/*
 * Provides the base for network device drivers: a connection provider that derived drivers route
 * to their transport, a helper that maps raw numeric fields onto enum members, and a nested base
 * for data groups bound to one driver. Alongside it sits the network exception family, each member
 * supplying a default message and a logging severity, with timeouts also recording whether reading
 * or writing stalled.
 */
using System;
using System.Runtime.CompilerServices;
using Obbelix.Connections.Model;

namespace Obbelix.Devices.Drivers
{
    public abstract class NetworkDeviceDriver
    {
        #region Static methods

        /// <summary>
        /// Walks the members listed by EnumHelper, converts each to long and returns the first one
        /// equal to value; for an enum with A = 1 and B = 2, value 2 gives B and value 3 throws
        /// NetworkDeviceBadContentException, whose default text applies when message is null.
        /// </summary>
        public static TEnum ParseEnum<TEnum>(long value, string message = null)
            where TEnum : struct
        {
            foreach (TEnum current in Obbelix.Helpers.EnumHelper<TEnum>.Values)
            {
                long memberValue = Obbelix.Helpers.DataHelper.ChangeType<long>(current);
                if (value == memberValue)
                {
                    return current;
                }
            }
            throw new NetworkDeviceBadContentException(message);
        }

        #endregion
        #region Constructors

        protected NetworkDeviceDriver()
        {
        }
        #endregion
        #region Properties

        public abstract IConnectionProvider Connection { get; set; }
        #endregion
        #region Data

        /// <summary>
        /// A group of related device data holds the driver it reads through; the generic parameter
        /// lets the group reach driver-specific members without casts, and a null driver is
        /// rejected at construction.
        /// </summary>
        public abstract class DataGroup<T> where T : NetworkDeviceDriver
        {
            #region Constructors

            protected internal DataGroup(T driver)
            {
                if (driver == null)
                {
                    throw new ArgumentNullException(nameof(driver));
                }
                this.driver = driver;
            }
            #endregion
            #region Fields

            protected readonly T driver;
            #endregion
        }

        #endregion
    }

    public abstract class NetworkDeviceException : DeviceException
    {
        #region Constructors

        protected internal NetworkDeviceException(string message)
            : base(message)
        { }

        #endregion
    }

    public sealed class NetworkDeviceNotConnectedException : NetworkDeviceException
    {
        #region Constructors

        internal NetworkDeviceNotConnectedException(string message = null)
            : base(message ?? "Нет связи")
        { }

        #endregion
        #region Properties

        public override Obbelix.Helpers.Model.LoggerLevel Level => Obbelix.Helpers.Model.LoggerLevel.Error;

        #endregion
    }

    public sealed class NetworkDeviceTimeoutException : NetworkDeviceException
    {
        #region Constructors

        /// <summary>
        /// A given message overrides the text; otherwise it comes from the direction, and a
        /// direction other than Receive or Transmit makes GetMessage throw
        /// ArgumentOutOfRangeException while the exception is being built.
        /// </summary>
        internal NetworkDeviceTimeoutException(TransferDirection direction, string message = null)
            : base(message ?? GetMessage(direction))
        {
            Direction = direction;
        }
        #endregion
        #region Methods

        private static string GetMessage(TransferDirection direction)
        {
            switch (direction)
            {
                case TransferDirection.Receive:
                    return "Таймаут чтения";
                case TransferDirection.Transmit:
                    return "Таймаут записи";
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Kept so handlers can tell a read stall from a write stall.
        /// </summary>
        public TransferDirection Direction { get; private set; }
        public override Obbelix.Helpers.Model.LoggerLevel Level => Obbelix.Helpers.Model.LoggerLevel.Warning;

        #endregion
    }

    public sealed class NetworkDeviceBadContentException : NetworkDeviceException
    {
        #region Constructors

        internal NetworkDeviceBadContentException(string message = null)
            : base(message ?? "Полученные данные не корректны")
        { }
        #endregion
        #region Properties

        public override Obbelix.Helpers.Model.LoggerLevel Level => Obbelix.Helpers.Model.LoggerLevel.Error;
        #endregion
    }
}
