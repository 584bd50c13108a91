/*
 * Holds the settings of one heat-meter input: eleven fixed measurement schemes, three numbered
 * pipes and one additional parameter block, all parented to the input and listed together in
 * Children for selection. The constructor builds these parts in a fixed order, marks the first
 * scheme as selected and passes the pressure unit to each part that measures pressure. Later
 * changes to PressureUnit are pushed down to those parts by its setter. CopyTo moves state into
 * another instance element by element, so both instances must have the same array layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    /// Модель входа теплосчетчика.
    /// </summary>
    public class HeatInputModel : SelectableParentViewModel, ICopyTo<HeatInputModel>
    {
        /// <summary>
        /// Backing field for IsUse, whose setter raises a change notification.
        /// </summary>
        private bool isUse;
        /// <summary>
        /// Backing field for PressureUnit; the setter also updates the pipes and the additional
        /// parameter.
        /// </summary>
        private HeatMeterCalcDriver.PressureUnit pressureUnit;
        private MeasurementSchemeModel selectedMeasurementScheme;

        /// <summary>
        /// The normalize service and pressure formatter are not stored here; they are only passed
        /// on to each pipe and to the additional parameter.
        /// </summary>
        public HeatInputModel(
            HeatMeterCalcDriver.PressureUnit pressureUnit,
            RealNormalizeService normalizeService,
            PressureFormatter pressureFormatter,
            ISelectableParent parent = null)
            : base(parent)
        {
            // Scheme numbers run from 0 to 10 and match each scheme's array index. Schemes 0–9 get
            // an image key and a set of pipeline configurations. Scheme 10 gets neither, only a
            // SettingsMeasurementSchemeModel.
            MeasurementSchemes = new MeasurementSchemeModel[]
            {
                new MeasurementSchemeModel(
                    0,
                    "Открытая система теплоснабжения, измерение расхода в трёх трубопроводах",
                    "0DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.OpenHeatSystem1, PipelineConfigurationModel.OpenHeatSystem2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    1,
                    "Закрытая система отопления, подпитка вторичного контура из обратного трубопровода",
                    "1DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.ClosedHeatSystem2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    2,
                    "Открытая система теплоснабжения, измерение расхода в трубопроводах обратном и ГВС",
                    "2DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.OpenHeatSystemReverse2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    3,
                    "Закрытая или открытая системы отопления, ГВС с циркуляцией\n",
                    "3DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.ClosedOrOpenHeatSystemCirculation0,
                        PipelineConfigurationModel.ClosedOrOpenHeatSystemCirculation1,
                        PipelineConfigurationModel.ClosedOrOpenHeatSystemCirculation2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    4,
                    "Закрытая система отопления, измерение расхода в подающем трубопроводе",
                    "4DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.ClosedHeatSystemFeeding0,
                        PipelineConfigurationModel.ClosedHeatSystemFeeding1,
                        PipelineConfigurationModel.ClosedHeatSystemFeeding2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    5,
                    "Закрытая система отопления, измерение расхода в обратном трубопроводе\n",
                    "5DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.ClosedHeatSystemReverse0,
                        PipelineConfigurationModel.ClosedHeatSystemReverse1,
                        PipelineConfigurationModel.ClosedHeatSystemReverse2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    6,
                    "Тупиковая система ГВС (подающий трубопровод)\n",
                    "6DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.DeadEndSystemFeeding0,
                        PipelineConfigurationModel.DeadEndSystemFeeding1,
                        PipelineConfigurationModel.DeadEndSystemFeeding2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    7,
                    "Тупиковая система ГВС (обратный трубопровод)\n",
                    "7DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.DeadEndSystemReverse0,
                        PipelineConfigurationModel.DeadEndSystemReverse1,
                        PipelineConfigurationModel.DeadEndSystemReverse2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    8,
                    "Тупиковые ГВС по подающему или обратному трубопроводам\n",
                    "8DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.DeadEndSystemFeedingOrReverse0,
                        PipelineConfigurationModel.DeadEndSystemFeedingOrReverse1,
                        PipelineConfigurationModel.DeadEndSystemFeedingOrReverse2
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    9,
                    "Учёт объёма\n",
                    "9DrawingImage",
                    new PipelineConfigurationModel[]
                    {
                        PipelineConfigurationModel.VolumeAccounting0,
                        PipelineConfigurationModel.VolumeAccounting1
                    },
                    null,
                    null),
                new MeasurementSchemeModel(
                    10,
                    "Схема, настраиваемая пользователем\n",
                    null,
                    null,
                    new SettingsMeasurementSchemeModel(null),
                    null),
            };
            // Parents are set after the array is built, because the array initializer cannot pass
            // this into the constructor calls.
            foreach (var measurementScheme in MeasurementSchemes)
            {
                measurementScheme.Parent = this;
            }

            // The first scheme (index 0) is both assigned as the selection and flagged with
            // IsSelectedScheme, so the property and the flag agree from the start. CopyTo later
            // rebuilds the selection from this flag.
            SelectedMeasurementScheme = MeasurementSchemes[0];
            SelectedMeasurementScheme.IsSelectedScheme = true;

            // At this point Pipes and AdditionalParameter are still null, so the setter only
            // stores the unit. The parts built below receive the unit through their constructors
            // instead.
            PressureUnit = pressureUnit;
            // Exactly three pipes, numbered 1 to 3 through object initializers. Their array order
            // must match the order CopyTo uses.
            Pipes = new PipeModel[3]
            {
                new PipeModel(
                    PressureUnit,
                    normalizeService,
                    pressureFormatter,
                    this)
                {
                    Number = 1
                },
                new PipeModel(
                    PressureUnit,
                    normalizeService,
                    pressureFormatter,
                    this)
                {
                    Number = 2
                },
                new PipeModel(
                    PressureUnit,
                    normalizeService,
                    pressureFormatter,
                    this)
                {
                    Number = 3
                },
            };
            // Built after PressureUnit has been assigned, so it receives the same unit as the
            // pipes.
            AdditionalParameter = new AdditionalParameterModel(
                PressureUnit,
                normalizeService,
                pressureFormatter,
                this);
            // Children order is the 11 schemes, then the 3 pipes, then the additional parameter:
            // 15 entries in total. The list is built once, so replacing MeasurementSchemes, Pipes
            // or AdditionalParameter later leaves Children pointing at the original objects.
            var list = new List<ISelectable>(MeasurementSchemes);
            list.AddRange(Pipes);
            list.Add(AdditionalParameter);
            Children = list;
        }

        /// <summary>
        /// Getter-only; it is set only in the constructor.
        /// </summary>
        public override IEnumerable<ISelectable> Children { get; }

        /// <summary>
        /// Unlike IsUse, changes to Name raise no change notification.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool IsUse
        {
            get => isUse;
            set
            {
                isUse = value;
                DoPropertyChanged("IsUse");
            }
        }

        /// <summary>
        /// Массив измерения конфигураций.
        /// </summary>
        [XmlArray]
        public MeasurementSchemeModel[] MeasurementSchemes { get; set; }

        /// <summary>
        /// Массив входных труб.
        /// </summary>
        [XmlArray]
        public PipeModel[] Pipes { get; set; }


        /// <summary>
        /// Setting the unit pushes it to each pipe's PressureSensor and to AdditionalParameter.
        /// Null checks skip any part that does not exist yet, as during construction.
        /// </summary>
        public HeatMeterCalcDriver.PressureUnit PressureUnit
        {
            get => pressureUnit;
            set
            {
                pressureUnit = value;
                if (Pipes != null)
                {
                    foreach (var pipe in Pipes)
                    {
                        // Assumes every pipe has a non-null PressureSensor.
                        pipe.PressureSensor.PressureUnit = pressureUnit;
                    }
                }

                if (AdditionalParameter != null)
                {
                    AdditionalParameter.PressureUnit = pressureUnit;
                }
            }
        }

        /// <summary>
        /// Параметры для схемы настроек на входе.
        /// </summary>
        [XmlElement]
        public AdditionalParameterModel AdditionalParameter { get; set; }

        /// <summary>
        /// Выбранная пользователем схема.
        /// </summary>
        public MeasurementSchemeModel SelectedMeasurementScheme
        {
            get => selectedMeasurementScheme;
            set
            {
                // Only the reference and the notification change here. No scheme's
                // IsSelectedScheme flag is touched.
                selectedMeasurementScheme = value;
                DoPropertyChanged("SelectedMeasurementScheme");
            }
        }

        /// <summary>
        /// Копирование в объект, типа HeatInputModel.
        /// </summary>
        /// <param name="target">Цель.</param>
        public void CopyTo(HeatInputModel target)
        {
            // Name and PressureUnit are not transferred here.
            target.IsUse = IsUse;
            // The loop runs to the target's length but also indexes this instance's array, so this
            // array must be at least as long as the target's, or an IndexOutOfRangeException is
            // thrown. With two instances from the constructor, both have 11 schemes.
            for (int i = 0; i < target.MeasurementSchemes.Length; i++)
            {
                MeasurementSchemes[i].CopyTo(target.MeasurementSchemes[i]);
            }

            // The selection is rebuilt from the flags rather than copied as a reference, because
            // this instance's selected object does not belong to the target. The first target
            // scheme whose IsSelectedScheme is true wins. If none is flagged,
            // SelectedMeasurementScheme becomes null.
            target.SelectedMeasurementScheme = target.MeasurementSchemes
                .Where(measurementScheme => measurementScheme.IsSelectedScheme)
                .FirstOrDefault();
            // Same length rule as the scheme loop; constructor-built instances have 3 pipes on
            // both sides.
            for (int i = 0; i < target.Pipes.Length; i++)
            {
                Pipes[i].CopyTo(target.Pipes[i]);
            }

            // Throws if either instance's AdditionalParameter is null.
            AdditionalParameter.CopyTo(target.AdditionalParameter);
        }
    }
}
