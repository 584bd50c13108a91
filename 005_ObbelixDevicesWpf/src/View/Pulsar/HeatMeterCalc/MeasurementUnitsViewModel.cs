/*
 * Holds the energy and pressure units chosen for a heat meter calculator and exposes each as an
 * enum value and as an integer index. Every unit change raises notifications for both forms, so
 * bindings to either stay in step. It uses the same read and write pattern as the database
 * configurator: externally assigned commands whose CanExecuteChanged refreshes the busy flags and
 * cancel commands. A TaskJob setter cancels any earlier job, and two progress bars run to a
 * maximum of 2.
 */
using System.Windows.Input;
using System.Xml.Serialization;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Interfaces;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class MeasurementUnitsViewModel : BaseViewModel, IReadWriteViewModel
    {
        HeatMeterCalcDriver.EnergyUnit energyUnit;
        HeatMeterCalcDriver.PressureUnit pressureUnit;

        ICommand readCommand;
        ICommand writeCommand;

        bool isBusyByReading;
        bool isBusyByWriting;

        ITaskJobBase taskJob;

        public HeatMeterCalcDriver.EnergyUnit EnergyUnit
        {
            get => energyUnit;
            // EnergyUnitIndex is computed from this field and has no setter, so its notification
            // must be raised here.
            set
            {
                energyUnit = value;
                DoPropertyChanged(nameof(EnergyUnit));
                DoPropertyChanged(nameof(EnergyUnitIndex));
            }
        }

        /// <summary>
        /// The index is the enum's underlying integer; for example, an enum member whose value is 2
        /// gives index 2.
        /// </summary>
        public int EnergyUnitIndex => (int)EnergyUnit;

        public HeatMeterCalcDriver.PressureUnit PressureUnit
        {
            get => pressureUnit;
            set
            {
                // As with EnergyUnit, the derived PressureUnitIndex is notified together with the
                // enum.
                pressureUnit = value;
                DoPropertyChanged(nameof(PressureUnit));
                DoPropertyChanged(nameof(PressureUnitIndex));
            }
        }

        public int PressureUnitIndex => (int)PressureUnit;

        public ICommand ResetArchiveCommand { get; set; }

        public ICommand ReadCommand
        {
            get { return readCommand; }
            set
            {
                readCommand = value;

                // Each availability change of the read command re-raises IsBusyByReading and
                // refreshes CancelReadingCommand.
                readCommand.CanExecuteChanged += (sender, e) =>
                {
                    DoPropertyChanged("IsBusyByReading");

                    RelayCommandHelper.DoCanExecuteChanged(CancelReadingCommand);
                };
            }
        }
        public ICommand WriteCommand
        {
            get { return writeCommand; }
            set
            {
                writeCommand = value;

                // Each availability change of the write command re-raises IsBusyByWriting and
                // refreshes CancelWritingCommand.
                writeCommand.CanExecuteChanged += (sender, e) =>
                {
                    DoPropertyChanged("IsBusyByWriting");

                    RelayCommandHelper.DoCanExecuteChanged(CancelWritingCommand);
                };
            }
        }

        public bool IsBusyByReading
        {
            get { return isBusyByReading; }
            set
            {
                isBusyByReading = value;

                DoPropertyChanged("IsBusyByReading");
            }
        }

        public bool IsBusyByWriting
        {
            get { return isBusyByWriting; }
            set
            {
                isBusyByWriting = value;

                DoPropertyChanged("IsBusyByWriting");
            }
        }

        public ICommand CancelReadingCommand { get; set; }
        public ICommand CancelWritingCommand { get; set; }

        public ITaskJobBase TaskJob
        {
            get { return taskJob; }
            set
            {
                // The previously held job is cancelled before it is replaced, and assigning null
                // cancels it and clears it.
                taskJob?.Cancel();
                taskJob = value;
            }
        }

        /// <summary>
        /// Both progress bars have a fixed maximum of 2.
        /// </summary>
        public ProgressViewModel WriteProgress { get; } = new ProgressViewModel { Maximum = 2 };
        public ProgressViewModel ReadProgress { get; } = new ProgressViewModel { Maximum = 2 };
    }
}
