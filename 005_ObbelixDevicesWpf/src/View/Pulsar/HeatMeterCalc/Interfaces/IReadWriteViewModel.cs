/*
 * Describes a view model with paired read and write operations, each exposing a start command, a
 * progress model, a busy flag and a cancel command; only the start commands have setters.
 */
using System.Windows.Input;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Interfaces
{
    public interface IReadWriteViewModel
    {
        ICommand ReadCommand { get; set; }
        ICommand WriteCommand { get; set; }

        ProgressViewModel ReadProgress { get; }
        ProgressViewModel WriteProgress { get; }

        bool IsBusyByReading { get; }
        bool IsBusyByWriting { get; }

        ICommand CancelReadingCommand { get; }
        ICommand CancelWritingCommand { get; }
    }
}
