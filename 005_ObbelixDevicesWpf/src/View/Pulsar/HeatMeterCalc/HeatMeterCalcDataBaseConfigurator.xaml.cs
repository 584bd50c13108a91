/*
 * Configures the two calculator databases of a heat meter on screen, together with the sensors and
 * impulse inputs. A selector model keeps three XML-serialized flags for automatic mode and for
 * which database is active. The configurator builds two databases, the selector and shared
 * normalize services, and exposes them as selectable children. Its commands either push the
 * selector flags to the databases or copy the selected database into the other one. Read and write
 * commands are assigned from outside; their setters tie CanExecuteChanged to the busy flags and
 * cancel commands, and TaskJob cancels the previous job before it holds a new one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Interfaces;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc
{
    /// <summary>
    /// Each setter raises a change notification even when the value is unchanged.
    /// </summary>
    public class UseDataBaseSelector : SelectableViewModel
    {
        private bool isAutoMode;
        private bool isActivateFirstDataBase;
        private bool isActivateSecondDataBase;

        public UseDataBaseSelector(ISelectableParent parent = null) : base(parent)
        {
            // With bool defaults, a new selector starts with only the first database active and
            // automatic mode off.
            IsActivateFirstDataBase = true;
        }

        public ICommand SetModeCommand { get; set; }

        /// <summary>
        /// The flags are XML attributes, so they round-trip through XmlSerializer as part of the
        /// configurator's XmlElement.
        /// </summary>
        [XmlAttribute]
        public bool IsAutoMode
        {
            get { return isAutoMode; }
            set
            {
                isAutoMode = value;

                DoPropertyChanged("IsAutoMode");
            }
        }

        [XmlAttribute]
        public bool IsActivateFirstDataBase
        {
            get { return isActivateFirstDataBase; }
            set
            {
                isActivateFirstDataBase = value;

                DoPropertyChanged("IsActivateFirstDataBase");
            }
        }

        [XmlAttribute]
        public bool IsActivateSecondDataBase
        {
            get { return isActivateSecondDataBase; }
            set
            {
                isActivateSecondDataBase = value;

                DoPropertyChanged("IsActivateSecondDataBase");
            }
        }
    }

    public sealed class DataBaseConfiguratorViewModel : SelectableParentViewModel<HeatMeterCalcModel>, IReadWriteViewModel
    {
        ICommand readCommand;
        ICommand writeCommand;

        bool isBusyByReading;
        bool isBusyByWriting;

        DatabaseModel selectedDatabase;
        ITaskJobBase taskJob;

        public DataBaseConfiguratorViewModel(HeatMeterCalcModel deviceModel, HeatMeterCalcDriver.PressureUnit pressureUnit) 
            : base(deviceModel, null)
        {
            // One real-number normalize service instance is shared by the sensors and the impulse
            // inputs.
            var realService = new RealNormalizeService();
            var unsignedService = new UnsignedNormalizeService();
            var pressureFormatter = new PressureFormatter();

            Sensors = new SensorsModel(pressureUnit, realService, pressureFormatter);
            Sensors.IsSelected = false;

            ImpulseInputs = new ImpulseInputsModel(realService, unsignedService, null);

            // There are always exactly two databases. Each copy caption names the opposite
            // database, because CopyCommand always copies into the one that is not selected.
            Databases = new[]
            {
                new DatabaseModel("База данных 1", pressureUnit, this),
                new DatabaseModel("База данных 2", pressureUnit, this)
            };

            Databases[0].ToCopyName = "Копировать в БД2";
            Databases[1].ToCopyName = "Копировать в БД1";

            SelectedDatabase = Databases[0];

            UseSelector = new UseDataBaseSelector(this);

            // Only the first database takes its IsActive from the selector here. The second keeps
            // whatever the DatabaseModel constructor gave it until SetModeCommand runs.
            Databases[0].IsActive = UseSelector.IsActivateFirstDataBase;

            SetModeCommand = new RelayCommand(() =>
            {
                // In automatic mode the command leaves both databases' IsActive flags untouched.
                if (UseSelector.IsAutoMode)
                    return;

                Databases[0].IsActive = UseSelector.IsActivateFirstDataBase;
                Databases[1].IsActive = UseSelector.IsActivateSecondDataBase;
            }); 

            CopyCommand = new RelayCommand(() =>
            {
                // Except removes the selected database and First takes the remaining one. For
                // example, with Databases[1] selected, secondDB is Databases[0], so the copy goes
                // from database 2 to database 1.
                var secondDB = Databases.Except(new List<DatabaseModel> { SelectedDatabase }).First();

                SelectedDatabase.CopyTo(secondDB);
            });

           // The children are the two databases in array order, followed by the selector.
           var children = new List<ISelectable>(Databases as IEnumerable<DatabaseModel>) { UseSelector };

            Children = children;
            IsSelected = false;
        }

        /// <summary>
        /// Both progress bars run to a fixed maximum of 344.
        /// </summary>
        public ProgressViewModel WriteProgress { get; } = new ProgressViewModel { Maximum = 344 };
        public ProgressViewModel ReadProgress { get; } = new ProgressViewModel { Maximum = 344 };

        [XmlElement]
        public UseDataBaseSelector UseSelector { get; }

        public SensorsModel Sensors { get; }
        public ImpulseInputsModel ImpulseInputs { get; }

        public ICommand CopyCommand { get; set; }

        /// <summary>
        /// Each CanExecuteChanged from the assigned command re-raises IsBusyByReading and refreshes
        /// CancelReadingCommand, so the busy state and the cancel button follow the command.
        /// </summary>
        public ICommand ReadCommand
        {
            get { return readCommand; }
            set
            {
                readCommand = value;

                readCommand.CanExecuteChanged += (sender, e) =>
                {
                    DoPropertyChanged("IsBusyByReading");

                    RelayCommandHelper.DoCanExecuteChanged(CancelReadingCommand);
                };
            }
        }

        public ICommand SetModeCommand { get; set; }
        
        public ICommand SaveCommand { get; set; }
        public ICommand OpenCommand { get; set; }
        public ICommand GenerateReport { get; set; }
        public ICommand ResetCommand { get; set; }

        /// <summary>
        /// This mirrors ReadCommand: changes in the write command's availability refresh
        /// IsBusyByWriting and CancelWritingCommand.
        /// </summary>
        public ICommand WriteCommand
        {
            get { return writeCommand; }
            set
            {
                writeCommand = value;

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

        [XmlArray]
        public DatabaseModel[] Databases { get; set; }
        public DatabaseModel SelectedDatabase
        {
            get { return selectedDatabase; }
            set
            {
                selectedDatabase = value;

                DoPropertyChanged("SelectedDatabase");
            }
        }

        public ICommand CancelReadingCommand { get; set; }
        public ICommand CancelWritingCommand { get; set; }

        /// <summary>
        /// Assigning a job first cancels the one currently held, so only the newest job is left
        /// uncancelled. Assigning null cancels the current job and clears it.
        /// </summary>
        public ITaskJobBase TaskJob
        {
            get { return taskJob; }
            set 
            { 
                taskJob?.Cancel();
                taskJob = value; 
            }
        }

        /// <summary>
        /// This get-only override is set once in the constructor.
        /// </summary>
        public override IEnumerable<ISelectable> Children { get; }
    }
}
