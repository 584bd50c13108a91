/*
 * Collects values for a parameter task result one at a time and turns them, together with an
 * optional error, into a ParamTaskResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Connections.Tcp;
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Protocols.DsTcp;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Tasks
{
    public sealed class ParamTaskResultBuilder
    {
        /// <summary>
        /// When a caught driver exception is given, its Exception becomes the initial Error, and
        /// Error stays settable afterwards.
        /// </summary>
        public ParamTaskResultBuilder(BaseDeviceDriver.CatchedException ce = null)
        {
            Values = new List<ParamTaskValue>();
            
            if (ce != null)
            {
                Error = ce.Exception;
            }
        }

        public Exception Error
        {
            get;
            set;
        }

        public IList<ParamTaskValue> Values
        {
            get;
            private set;
        }
        
        public void AddValue(ValueData? data = null, DateTime? timestamp = null)
        {
            Values.Add(new ParamTaskValue(data, timestamp));
        }

        /// <summary>
        /// Copies the values into a new array, so values added after Build don't change a result
        /// already returned.
        /// </summary>
        public ParamTaskResult Build()
        {
            return new ParamTaskResult(Error, Values.ToArray());
        }
    }
}
