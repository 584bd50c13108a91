/*
 * Base for device errors, each of which reports its own log level and must have a non-empty
 * message.
 */
using System;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Drivers {
    public abstract class BaseDeviceException : ApplicationException {
        public abstract LoggerLevel Level { get; }

        protected internal BaseDeviceException(string message)
            : base(message) {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException("message");
        }
    }
}
