using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeter.Legacy_HTM_015.Ultrasonic;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeter
{
    /// <summary>
    /// Editable energy-accounting settings of the house ultrasonic heat meter: the energy formula
    /// with its mass and energy control methods and the errors counted in the working-with-errors
    /// mask, and the summer and winter cold water modes. The console sets the save run
    /// (SaveChangesCommand.DoAsync) and fills the values from the device storage.
    /// </summary>
    public sealed class HouseUltrasonicEnergyCalculationsEditViewModel : BaseViewModel
    {
        /// <summary>
        /// The texts of the control methods are the ones the info view shows for the same codes.
        /// </summary>
        private static readonly HouseUltrasonicEnergyCalculationsInfoViewModel texts = new HouseUltrasonicEnergyCalculationsInfoViewModel();

        private EnergyFormulaInfo activeFormula;
        private int selectedFormulaIndex;
        private string formulaDescription;
        private List<string> actualErrors;
        private SeasonModeInfo summerSeason;
        private SeasonModeInfo winterSeason;
        private string writeStatus = "Сохранить";
        private bool isWriteFormulaError;
        private bool isWriteMassControlError;
        private bool isWriteEnergyControlError;
        private bool isWriteErrorMaskError;
        private bool isWriteSeasonConfigError;

        public HouseUltrasonicEnergyCalculationsEditViewModel()
        {
            // Formula codes in the order the console maps them: 0, 2 and 4, then 5 to 10.
            CalculationFormulas = new[] { 0, 2, 4, 5, 6, 7, 8, 9, 10 }
                .Select(code => new EnergyFormulaInfo(code))
                .ToList();
        }

        public DeferredAsyncCommand SaveChangesCommand { get; } = new DeferredAsyncCommand();

        /// <summary>
        /// Ten steps, one for each value written.
        /// </summary>
        public ProgressViewModel WriteProgress { get; } = new ProgressViewModel { Maximum = 10 };

        /// <summary>
        /// Caption of the save button; during a save it shows the step being written.
        /// </summary>
        public string WriteStatus
        {
            get => writeStatus;
            set
            {
                writeStatus = value;
                DoPropertyChanged(nameof(WriteStatus));
            }
        }

        public List<EnergyFormulaInfo> CalculationFormulas { get; }

        public EnergyFormulaInfo ActiveFormula
        {
            get => activeFormula;
            set
            {
                activeFormula = value;
                DoPropertyChanged(nameof(ActiveFormula));
            }
        }

        /// <summary>
        /// Index of the formula variant the console picked for a read-only formula.
        /// </summary>
        public int SelectedFormulaIndex
        {
            get => selectedFormulaIndex;
            set
            {
                selectedFormulaIndex = value;
                DoPropertyChanged(nameof(SelectedFormulaIndex));
            }
        }

        public string FormulaDescription
        {
            get => formulaDescription;
            set
            {
                formulaDescription = value;
                DoPropertyChanged(nameof(FormulaDescription));
            }
        }

        /// <summary>
        /// Texts of the errors in the mask now stored for the device.
        /// </summary>
        public List<string> ActualErrors
        {
            get => actualErrors;
            set
            {
                actualErrors = value;
                DoPropertyChanged(nameof(ActualErrors));
            }
        }

        public SeasonModeInfo SummerSeason
        {
            get => summerSeason;
            set
            {
                summerSeason = value;
                DoPropertyChanged(nameof(SummerSeason));
            }
        }

        public SeasonModeInfo WinterSeason
        {
            get => winterSeason;
            set
            {
                winterSeason = value;
                DoPropertyChanged(nameof(WinterSeason));
            }
        }

        public bool IsWriteFormulaError
        {
            get => isWriteFormulaError;
            set
            {
                isWriteFormulaError = value;
                DoPropertyChanged(nameof(IsWriteFormulaError));
            }
        }

        public bool IsWriteMassControlError
        {
            get => isWriteMassControlError;
            set
            {
                isWriteMassControlError = value;
                DoPropertyChanged(nameof(IsWriteMassControlError));
            }
        }

        public bool IsWriteEnergyControlError
        {
            get => isWriteEnergyControlError;
            set
            {
                isWriteEnergyControlError = value;
                DoPropertyChanged(nameof(IsWriteEnergyControlError));
            }
        }

        public bool IsWriteErrorMaskError
        {
            get => isWriteErrorMaskError;
            set
            {
                isWriteErrorMaskError = value;
                DoPropertyChanged(nameof(IsWriteErrorMaskError));
            }
        }

        public bool IsWriteSeasonConfigError
        {
            get => isWriteSeasonConfigError;
            set
            {
                isWriteSeasonConfigError = value;
                DoPropertyChanged(nameof(IsWriteSeasonConfigError));
            }
        }

        /// <summary>
        /// An AsyncCommand whose run (DoAsync) is set after construction; the run ends it with
        /// AsyncFinalize.
        /// </summary>
        public sealed class DeferredAsyncCommand : AsyncCommand
        {
            private readonly Runner runner;

            public DeferredAsyncCommand() : this(new Runner())
            {
            }

            private DeferredAsyncCommand(Runner runner) : base(() => runner.DoAsync())
            {
                this.runner = runner;
            }

            public Func<Task> DoAsync
            {
                get => runner.DoAsync;
                set => runner.DoAsync = value;
            }

            private sealed class Runner
            {
                public Func<Task> DoAsync;
            }
        }

        /// <summary>
        /// One energy formula (driver code) with the control methods and errors it can use.
        /// </summary>
        public sealed class EnergyFormulaInfo : BaseViewModel
        {
            private bool isSelected;
            private bool isReadOnly;
            private ControlMethodInfo activeMassControlMethod;
            private ControlMethodInfo activeEnergyControlMethod;

            public EnergyFormulaInfo(int driverValue)
            {
                DriverValue = driverValue;
                Name = $"Формула {driverValue}";
                MassControlMethods = texts.localizatedMassControlDictionary
                    .Select(e => new ControlMethodInfo((int)e.Key, e.Value))
                    .ToList();
                EnergyControlMethods = texts.localizatedEnergyControlDictionary
                    .Select(e => new ControlMethodInfo((int)e.Key, e.Value))
                    .ToList();
                ActiveMassControlMethod = MassControlMethods[0];
                ActiveEnergyControlMethod = EnergyControlMethods[0];
                SupportedErrors = SystemErrorDictionary
                    .Select(e => new ErrorInfo(e.Key, e.Value))
                    .ToList();
            }

            /// <summary>
            /// The meter's error bits and their texts; the working-with-errors mask is made of
            /// these bits.
            /// </summary>
            public static Dictionary<byte, string> SystemErrorDictionary => HouseUltrasonicHeatMeterModel.ErrorMap;

            public int DriverValue { get; }

            public string Name { get; }

            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    isSelected = value;
                    DoPropertyChanged(nameof(IsSelected));
                }
            }

            /// <summary>
            /// Set for the formulas fixed by the meter's make (codes 0, 2, 4): shown, not changed.
            /// </summary>
            public bool IsReadOnly
            {
                get => isReadOnly;
                set
                {
                    isReadOnly = value;
                    DoPropertyChanged(nameof(IsReadOnly));
                }
            }

            public List<ControlMethodInfo> MassControlMethods { get; }

            public List<ControlMethodInfo> EnergyControlMethods { get; }

            public ControlMethodInfo ActiveMassControlMethod
            {
                get => activeMassControlMethod;
                set
                {
                    activeMassControlMethod = value;
                    DoPropertyChanged(nameof(ActiveMassControlMethod));
                }
            }

            public ControlMethodInfo ActiveEnergyControlMethod
            {
                get => activeEnergyControlMethod;
                set
                {
                    activeEnergyControlMethod = value;
                    DoPropertyChanged(nameof(ActiveEnergyControlMethod));
                }
            }

            public List<ErrorInfo> SupportedErrors { get; }

            public override string ToString() => Name;

            /// <summary>
            /// Texts shown for the formulas whose picture depends on the installation.
            /// </summary>
            public static class Descriptions
            {
                public static class Base
                {
                    public const string InstallOnReturnPipe = "Теплосчётчик установлен на обратном трубопроводе";
                    public const string InstallOnInputPipe = "Теплосчётчик установлен на подающем трубопроводе";
                }

                public static class Formula5
                {
                    public const string VirutalSensor = "Термометр обратного трубопровода виртуальный";
                }
            }
        }

        /// <summary>
        /// A mass or energy control method: its driver code and text.
        /// </summary>
        public sealed class ControlMethodInfo
        {
            public ControlMethodInfo(int driverValue, string description)
            {
                DriverValue = driverValue;
                Description = description;
            }

            public int DriverValue { get; }

            public string Description { get; }

            public override string ToString() => $"{DriverValue}: {Description}";
        }

        /// <summary>
        /// An error bit that can be counted in the working-with-errors mask.
        /// </summary>
        public sealed class ErrorInfo : BaseViewModel
        {
            private bool isSelected;

            public ErrorInfo(int driverBitIndex, string name)
            {
                DriverBitIndex = driverBitIndex;
                Name = name;
            }

            public int DriverBitIndex { get; }

            public string Name { get; }

            public bool IsSelected
            {
                get => isSelected;
                set
                {
                    isSelected = value;
                    DoPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// A season mode: the substituted cold water temperature and the day it starts.
        /// </summary>
        public sealed class SeasonModeInfo : BaseViewModel
        {
            private double substitutionTemperature;
            private string activationMonth;
            private int activationDay;

            /// <summary>
            /// The month names the heat calculator's activation dates use, in calendar order.
            /// </summary>
            public static string[] Months { get; } = ActivateDate.Months.ToArray();

            public SeasonModeInfo(double substitutionTemperature, string activationMonth, int activationDay, bool isActive)
            {
                this.substitutionTemperature = substitutionTemperature;
                this.activationMonth = activationMonth;
                this.activationDay = activationDay;
                IsActive = isActive;
            }

            public double SubstitutionTemperature
            {
                get => substitutionTemperature;
                set
                {
                    substitutionTemperature = value;
                    DoPropertyChanged(nameof(SubstitutionTemperature));
                }
            }

            public string ActivationMonth
            {
                get => activationMonth;
                set
                {
                    activationMonth = value;
                    DoPropertyChanged(nameof(ActivationMonth));
                    DoPropertyChanged(nameof(Days));
                    // A day the new month lacks (31 for April) becomes its last day.
                    ActivationDay = Math.Min(ActivationDay, Days.Count());
                }
            }

            public int ActivationDay
            {
                get => activationDay;
                set
                {
                    activationDay = value;
                    DoPropertyChanged(nameof(ActivationDay));
                }
            }

            /// <summary>
            /// The days of the chosen month in a year that is not a leap year (February has 28), so
            /// the date exists whatever the current year.
            /// </summary>
            public IEnumerable<int> Days => Enumerable.Range(1, DateTime.DaysInMonth(2023, Array.IndexOf(Months, ActivationMonth) + 1));

            public bool IsActive { get; }
        }
    }
}
