/*
 * Display settings for a parameter, holding a table column width that defaults to 1 and must be
 * greater than zero; zero or negative widths throw.
 */
using System;

namespace Obbelix.Devices.Wpf.Info.Params
{
    public sealed class ParamVisualInfo
    {
        public ParamVisualInfo(double tableColumnWidth = 1)
        {
            if (tableColumnWidth <= 0)
            {
                throw new ArgumentOutOfRangeException("tableColumnWidth");
            }
        
            TableColumnWidth = tableColumnWidth;
        }
        
        public double TableColumnWidth
        {
            get;
            private set;
        }
    }
}
