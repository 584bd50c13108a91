/*
 * Holds the outcome of a parameter task: either a device error with no values, or a set of
 * timestamped values with no error. ToString joins the values with semicolons and shows n/a when
 * there is no error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbelix.Devices.Drivers;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.Param.Tasks
{
    public sealed class ParamTaskResult
    {
        public ParamTaskResult(DeviceException error)
        {
            if (error == null)
                throw new ArgumentNullException("error");
            Error = error;
            // Error results still get a non-null, empty Values array, so callers can enumerate it
            // without a null check.
            Values = emptyValues;
        }

        public ParamTaskResult(params ParamTaskValue[] values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            Values = values;
        }

        public ParamTaskResult(IEnumerable<ParamTaskValue> values)
        {
            // The sequence is copied into a new array, so later changes to the source do not
            // affect Values.
            Values = values.ToArray();
        }

        public ParamTaskValue[] Values { get; private set; }

        public DeviceException Error { get; private set; }

        public override string ToString()
        {
            return string.Format("Values: {0}; Error: \"{1}\"", StringHelper.Stringify(Values, "; "), Error == null ? "n/a" : Error.ToString());
        }

        public static readonly ParamTaskResult Empty = new ParamTaskResult(Array.Empty<ParamTaskValue>());
        // ReSharper disable once InconsistentNaming
        private static readonly ParamTaskValue[] emptyValues = new ParamTaskValue[0];
    }
}
