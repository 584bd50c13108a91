/*
 * Exposes a selected sign string and an OnSignChanged event whose argument is a string.
 */
using System;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public interface IMassSignProvider
    {
        event EventHandler<string> OnSignChanged;

        string SelectedSign { get; }
    }
}
