/*
 * Wraps a device action so that a BaseDeviceException comes back as a value holding the exception
 * and a message naming the driver, while any other exception still propagates.
 */
using System;

namespace Obbelix.Devices.Drivers {
    public abstract class BaseDeviceDriver {
        public CatchedException CatchExceptions(Action action) {
            try {
                action();
                // Null means the action finished without a device error.
                return null;
            }
            catch (BaseDeviceException e) {
                // ToString() is the driver's own, so a subclass that overrides it decides how the
                // device is named.
                return new CatchedException(e, string.Format("Ошибка при работе с устройством «{0}»: {1}", ToString(), e.Message));
            }
        }

        public sealed class CatchedException {
            internal CatchedException(BaseDeviceException e, string message) {
                if (string.IsNullOrEmpty(message))
                    throw new ArgumentNullException("message");
                if (e == null)
                    throw new ArgumentNullException("e");
                Exception = e;
                Message = message;
            }

            public BaseDeviceException Exception { get; private set; }
            public string Message { get; private set; }
        }
    }
}
