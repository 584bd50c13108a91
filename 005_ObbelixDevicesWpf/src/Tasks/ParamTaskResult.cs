/*
 * Outcome of a parameter task, holding an array of values and an optional error; both are set only
 * in the constructor.
 */
using System;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.Tasks
{
    public sealed class ParamTaskResult
    {
        /// <summary>
        /// Values must be a non-null array, which may be empty; a null error means none was
        /// recorded.
        /// </summary>
        public ParamTaskResult(Exception error = null, params ParamTaskValue[] values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            
            Error = error;
            Values = values;
        }
        
        public ParamTaskResult(params ParamTaskValue[] values)
            : this(null, values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
        }

        public ParamTaskValue[] Values
        {
            get;
            private set;
        }
        
        public Exception Error
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Lists the values separated by semicolons and shows the error text, or n/a when there is
        /// none.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Values: {0}; Error: \"{1}\"", StringHelper.StringifyArray(Values, "; "),
                (Error != null) ? Error.ToString() : "n/a");
        }
    }
}
