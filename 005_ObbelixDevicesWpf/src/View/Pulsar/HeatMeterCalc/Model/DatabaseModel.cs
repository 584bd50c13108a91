/*
 * Holds one named set of heat-meter settings: two heat inputs and an activation date, which are
 * all children of this model for selection. The constructor builds both inputs over one shared
 * normalize service and pressure formatter. It then seeds the date from the current time, selects
 * the first input and fixes the child list. CopyTo pushes the date fields and then each input's
 * settings into another model of the same shape.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Obbelix.Helpers.Wpf;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    public class DatabaseModel : SelectableParentViewModel, ICopyTo<DatabaseModel>
    {
        public DatabaseModel(string name, Drivers.Wired.Pulsar.HeatMeterCalc.HeatMeterCalcDriver.PressureUnit pressureUnit, ISelectableParent parent = null) : base(parent)
        {
            Name = name;
            // Both heat inputs share one instance of each of these rather than getting their own.
            var normalizeTable = new RealNormalizeService();
            var pressureFormatter = new PressureFormatter();
            HeatInputs = new HeatInputModel[2]
            {
                new HeatInputModel(pressureUnit, normalizeTable, pressureFormatter, this) {Name = "Тепловвод 1" },
                new HeatInputModel(pressureUnit, normalizeTable, pressureFormatter, this) {Name = "Тепловвод 2" }
            };
            ActivationDate = new ActivateDate(this);
            // A new model starts dated at the current month, day and hour.
            ActivationDate.Parse(DateTime.Now);

            SelectedHeatInput = HeatInputs[0];

            // Children lists the inputs first and then the activation date; the list is set once
            // here because the property is get-only.
            var list = new List<ISelectable>(HeatInputs);
            list.Add(ActivationDate);
            Children = list;
        }

        private bool isActive;
        private HeatInputModel selectedHeatInput;

        public override IEnumerable<ISelectable> Children { get; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                isActive = value;
                DoPropertyChanged();
            }
        }

        /// <summary>
        /// This value is rebuilt from ActivationDate on every read, so it follows edits there and
        /// takes the current year.
        /// </summary>
        public DateTime DateActivate => ActivationDate.ToDateTime();
        [XmlElement]
        public ActivateDate ActivationDate { get; private set; }

        [XmlArray]
        public HeatInputModel[] HeatInputs { get; set; }
        public HeatInputModel SelectedHeatInput
        {
            get { return selectedHeatInput; }
            set
            {
                selectedHeatInput = value;
                DoPropertyChanged();
            }
        }

        [XmlAttribute]
        public string ToCopyName { get; set; }

        /// <summary>
        /// The target keeps its own ActivationDate and takes this one's month, day and hour. The
        /// loop runs over the target's inputs, so this model needs at least as many.
        /// </summary>
        public void CopyTo(DatabaseModel target)
        {
            // The month is copied before the day, so the target's month setter clamps its old day
            // first and the source day then lands on top.
            target.ActivationDate.ActivationMonth = ActivationDate.ActivationMonth;
            target.ActivationDate.ActivationDay = ActivationDate.ActivationDay;
            target.ActivationDate.ActivationHour = ActivationDate.ActivationHour;
            for (int i = 0; i < target.HeatInputs.Length; i++)
            {
                HeatInputs[i].CopyTo(target.HeatInputs[i]);
            }
        }
    }
}
