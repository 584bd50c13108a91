/*
 * Gathers the state of a heat meter calculator's verification page. This covers the verification
 * database, the pressure, volume and temperature sensor groups, unit selections, a counter, mode
 * flags, progress models, and the read, write and cancel commands. The constructor creates the
 * normalize services and formatters and hands them to the sensor groups, while the commands and
 * TaskJob are assigned from outside. Setting PressureUnit fans the unit out to every heat input of
 * the database and to the pressure sensor group, which in turn updates its twelve value entries.
 */
using System;
using System.Windows.Input;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Interfaces;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    public sealed class VerificationViewModel
        : BaseViewModel, IReadWriteViewModel

    {
        #region --ПОЛЯ--
        /// <summary>
        /// The progress models are created once and exposed through getter-only properties, so
        /// views bind to fixed instances.
        /// </summary>
        public ProgressViewModel ReadProgress { get; } = new ProgressViewModel { Maximum = 170 };
        public ProgressViewModel WriteProgress { get; } = new ProgressViewModel { Maximum = 170 };

        private INormalizeService<long, IntegerValueFormat> integerNormalizeService;
        bool isVerifyEnable;
        bool isNotServiceMode;
        bool isDisplayPipeDialogVisible;
        bool isSimulation;
        private HeatMeterCalcDriver.PressureUnit pressureUnit;
        private HeatMeterCalcDriver.EnergyUnit energyUnit;
        private long counter;

        #endregion

        #region --КОНСТРУКТОР--

        public VerificationViewModel()
        {
            integerNormalizeService = new IntegerNormalizeService();
            // The database is created first because the PressureUnit setter iterates its heat
            // inputs. At this point pressureUnit still holds its default value.
            VerificationDatabase = new DatabaseModel("БДп", PressureUnit);

            // One real normalize service is shared by all three sensor groups.
            RealNormalizeService normalizeService = new RealNormalizeService();

            PressureFormatter pressureFormmatter = new PressureFormatter();
            // The upper-limit formatter narrows the ranges per unit: MPa 0.6 to 2.5, bar 6 to 25,
            // kgf/cm² 6 to 25.49. The measured-value formatter keeps whatever ranges
            // PressureFormatter starts with.
            PressureFormatter pressureUpperFormatter = new PressureFormatter
            {
                MegaPascalRange = new ValueRange(ValueData.FromReal(0.6), ValueData.FromReal(2.5)),
                BarRange = new ValueRange(ValueData.FromReal(6), ValueData.FromReal(25)),
                KilogramForcePerSquareCentimetreRange = new ValueRange(ValueData.FromReal(6),
                    ValueData.FromReal(25.49)),
            };
            PressureSensor = new PressureSensorModel(normalizeService, pressureFormmatter, pressureUpperFormatter);


            VolumeFormatter volumeFormatter = new VolumeFormatter();
            PulseFormatter pulseFormmatter = new PulseFormatter();
            VolumeSensor = new VolumeSensorModel(normalizeService, volumeFormatter, pulseFormmatter);

            TemperatureFormatter temperatureFormatter = new TemperatureFormatter();
            TemperatureSensor = new TemperatureSensorModel(normalizeService, temperatureFormatter);
        }

        #endregion

        #region --СВОЙСТВА--
        public bool IsVerifyEnable
        {
            get
            {
                return isVerifyEnable;
            }
            set
            {
                // Notification is raised only on an actual change, whereas the other flags below
                // notify on every assignment.
                if (isVerifyEnable.Equals(value))
                {
                    return;
                }
                isVerifyEnable = value;
                DoPropertyChanged(nameof(IsVerifyEnable));
            }
        }

        public bool IsDisplayNotServiceMode
        {
            get
            {
                return isNotServiceMode;
            }
            set
            {
                isNotServiceMode = value;
                DoPropertyChanged(nameof(IsDisplayNotServiceMode));
            }
        }

        public bool IsDisplayPipeDialogVisible
        {
            get
            {
                return isDisplayPipeDialogVisible;
            }
            set
            {
                isDisplayPipeDialogVisible = value;
                DoPropertyChanged(nameof(IsDisplayPipeDialogVisible));
            }
        }

        public bool IsSimulation
        {
            get
            {
                return isSimulation;
            }
            set
            {
                isSimulation = value;
                DoPropertyChanged(nameof(IsSimulation));
            }
        }

        public DatabaseModel VerificationDatabase { get; set; }

        public HeatMeterCalcDriver.PressureUnit PressureUnit
        {
            get
            {
                return pressureUnit;
            }
            set
            {
                pressureUnit = value;
                // Requires VerificationDatabase and PressureSensor to be non-null. The constructor
                // assigns both, but either can later be replaced through its public setter.
                foreach (HeatInputModel item in VerificationDatabase.HeatInputs)
                {
                    item.PressureUnit = pressureUnit;
                }
                PressureSensor.PressureUnit = pressureUnit;
                DoPropertyChanged(nameof(PressureUnit));
                // PressureUnitIndex is computed from PressureUnit, so it is announced alongside
                // it.
                DoPropertyChanged(nameof(PressureUnitIndex));
            }
        }

        public int PressureUnitIndex
        {
            get
            {
                return (int)PressureUnit;
            }
        }

        public HeatMeterCalcDriver.EnergyUnit EnergyUnit
        {
            get
            {
                return energyUnit;
            }
            set
            {
                energyUnit = value;
                DoPropertyChanged(nameof(EnergyUnit));
                DoPropertyChanged(nameof(EnergyUnitIndex));
            }
        }

        public int EnergyUnitIndex
        {
            get
            {
                return (int)EnergyUnit;
            }
        }

        public PressureSensorModel PressureSensor { get; set; }

        public VolumeSensorModel VolumeSensor { get; set; }

        public TemperatureSensorModel TemperatureSensor { get; set; }


        /// <summary>
        /// Counter is exposed as text; reading returns the stored long in default formatting, so 42
        /// reads as "42".
        /// </summary>
        public string Counter
        {
            get
            {
                return counter.ToString();
            }
            set
            {
                // The accepted range is 0 to ushort.MaxValue (65535), with no decimals and the "D"
                // pattern. The result is written straight into the counter field.
                UnsignedValueFormat format = new UnsignedValueFormat(0, new ValueRange(
                    ValueData.FromUnsigned(0), ValueData.FromUnsigned(ushort.MaxValue)), "D");

                integerNormalizeService.TryNormalize(value, format, out counter);
                DoPropertyChanged(nameof(Counter));
            }
        }


        #endregion

        #region --КОММАНДЫ--

        public ICommand ToggleVerifyModeCommand { get; set; }


        private ICommand readCommand;
        public ICommand ReadCommand
        {
            get
            {
                return readCommand;
            }
            set
            {
                readCommand = value;

                // Each time CanExecuteChanged fires, IsBusyByReading is re-announced and the
                // cancel command is told to re-query CanExecute, keeping cancel availability in
                // step with reading. The setter dereferences the new value, so it expects a
                // non-null command.
                readCommand.CanExecuteChanged += (sender, e) =>
                {
                    DoPropertyChanged(nameof(IsBusyByReading));
                    RelayCommandHelper.DoCanExecuteChanged(CancelReadingCommand);
                };
            }
        }

        private ICommand writeCommand;
        public ICommand WriteCommand
        {
            get
            {
                return writeCommand;
            }
            set
            {
                writeCommand = value;

                // Same pairing as ReadCommand, tying IsBusyByWriting and CancelWritingCommand to
                // the write command's availability.
                writeCommand.CanExecuteChanged += (sender, e) =>
                {
                    DoPropertyChanged(nameof(IsBusyByWriting));
                    RelayCommandHelper.DoCanExecuteChanged(CancelWritingCommand);
                };
            }
        }

        public bool IsBusyByReading
        {
            get
            {
                return isBusyByReading;
            }
            set
            {
                isBusyByReading = value;
                DoPropertyChanged(nameof(IsBusyByReading));
            }
        }

        public bool IsBusyByWriting
        {
            get
            {
                return isBusyByWriting;
            }
            set
            {
                isBusyByWriting = value;
                DoPropertyChanged(nameof(IsBusyByWriting));
            }
        }

        public ICommand CancelReadingCommand { get; set; }
        public ICommand CancelWritingCommand { get; set; }

        private bool isBusyByReading;
        private bool isBusyByWriting;
        private ITaskJobBase taskJob;
        public ITaskJobBase TaskJob
        {
            get
            {
                return taskJob;
            }
            set
            {
                // Any job already held is cancelled before the new one is stored. Assigning null
                // therefore cancels the running job, and reassigning the same job cancels it too.
                taskJob?.Cancel();
                taskJob = value;
            }
        }
        #endregion
    }
}
