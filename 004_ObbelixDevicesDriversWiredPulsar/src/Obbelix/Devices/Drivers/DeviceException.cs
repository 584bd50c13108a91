/*
 * Roots a device-error hierarchy in which every concrete exception must carry a non-empty message
 * and report its own logging severity; cancellation is reported as a warning.
 */
using System;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Drivers
{
    public abstract class DeviceException : ApplicationException
    {
        #region Constructors

        protected internal DeviceException(string message)
            : base(message)
        {
            // Runs after the base constructor; a null or empty text throws ArgumentNullException,
            // so subclasses substitute their default text before calling this, though an explicit
            // empty string is not replaced and still throws.
            if (string.IsNullOrEmpty(message))
            {
                // Должно быть сообщение
                throw new ArgumentNullException(nameof(message));
            }
        }

        #endregion
        #region Properties

        public abstract LoggerLevel Level { get; }

        #endregion
    }

    public sealed class OperationCanceledDeviceException : DeviceException
    {
        #region Constructors

        public OperationCanceledDeviceException(string message = null)
            : base(message ?? "Операция отменена")
        { }

        #endregion
        #region Properties

        public override LoggerLevel Level => LoggerLevel.Warning;

        #endregion
    }
}
