using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    ///     Конфигурация расчётного трубопровода
    /// </summary>
    public class PipelineConfigurationModel : global::Obbelix.Helpers.Model.View.BaseViewModel, ICopyTo<PipelineConfigurationModel>
    {
        /// <summary>
        ///     Констурктор конфигурации расчётного трубопровода
        /// </summary>
        /// <param name="driverValue">Значение драйвера конфигурации</param>
        /// <param name="name">Название конфигурации</param>
        /// <param name="description">Описание конфигурации</param>
        /// <param name="massFormulasInfo">Обозначение расхода (M₁, M₂, M₃, ΔM)</param>
        /// <param name="heatCalculationFormulas">Обозначение формул для расчёта тепловой энергии</param>
        public PipelineConfigurationModel(int driverValue, string name, string description,
            MassFormulasInfo massFormulasInfo, HeatCalculationFormulaInfo[] heatCalculationFormulas)
        {
            // Plain assignments with no change notification, so they are only suitable before the
            // instance is bound to a view.
            DriverValue = driverValue;
            Name = name;
            Description = description;
            MassFormulasInfo = massFormulasInfo;
            HeatCalculationFormulas = heatCalculationFormulas;
            // VolumeAccounting0 and VolumeAccounting1 pass null here, which leaves them with no
            // selected formula and no subscriptions.
            if (HeatCalculationFormulas != null)
            {
                // Index 0 throws on an empty array, so every non-null formula array must hold at
                // least one entry. Because the setter clears the others, the first formula becomes
                // the only selected one in this array.
                SelectedHeatCalculationFormula = HeatCalculationFormulas[0];
                // Each static formula property builds a new instance, so this configuration
                // subscribes to formulas of its own.
                foreach (var formula in HeatCalculationFormulas)
                    formula.SelectedChanged += HeatFormula_SelectedChanged;
            }
        }

        /// <summary>
        ///     Значение драйвера конфигурации
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int DriverValue { get; set; }

        /// <summary>
        ///     Название конфигурации
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        ///     Описание конфигурации
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Обозначение расхода (M₁, M₂, M₃, ΔM)
        /// </summary>
        public MassFormulasInfo MassFormulasInfo { get; }

        /// <summary>
        ///     Строка обозначения расхода для отображения
        /// </summary>
        public IEnumerable<string> MassFormulasText
        {
            get 
            {
                // A configuration without flow notations shows an empty list rather than a list of
                // nulls.
                if (MassFormulasInfo == null)
                    return Enumerable.Empty<string>();

                // The order M₁, M₂, M₃, ΔM is fixed, and the view gets all four entries even when
                // some of the texts are empty.
                return new List<string>
                {
                    MassFormulasInfo.M1Text,
                    MassFormulasInfo.M2Text,
                    MassFormulasInfo.M3Text,
                    MassFormulasInfo.DeltaMText
                };
            }
        }

        /// <summary>
        ///     Обозначение формул для расчёта тепловой энергии
        /// </summary>
        [global::Obbelix.Helpers.XmlAllowNull]
        [System.Xml.Serialization.XmlArray]
        public HeatCalculationFormulaInfo[] HeatCalculationFormulas { get; set; }

        /// <summary>
        ///     Текущая выбранная формула для расчёта тепловой энергии
        /// </summary>
        public HeatCalculationFormulaInfo SelectedHeatCalculationFormula
        {
            get => selectedHeatCalculationFormula;
            set
            {
                // A null value throws on the next line, and so does a formula that is not in
                // HeatCalculationFormulas, because the loop below walks that array.
                selectedHeatCalculationFormula = value;
                // Setting IsSelected raises SelectedChanged, which calls this setter again through
                // HeatFormula_SelectedChanged. This check on the already-selected formula is what
                // ends that re-entry.
                if (selectedHeatCalculationFormula.IsSelected == false)
                {
                    // Clearing every formula first keeps exactly one formula selected in the
                    // array.
                    foreach (var formula in HeatCalculationFormulas)
                        formula.IsSelected = false;
                    selectedHeatCalculationFormula.IsSelected = true;
                }
                // The notification is raised even when the value did not change, so a re-entrant
                // call produces a second notification.
                DoPropertyChanged(nameof(SelectedHeatCalculationFormula));
            }
        }

        /// <summary>
        ///     Выбрана или нет конфигурация
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // The event fires on every assignment, including one that does not change the
                // value.
                isSelected = value;
                SelectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        ///     Событие изменения выбранной конфигурации
        /// </summary>
        public event EventHandler SelectedChanged;
        /// <summary>
        ///     Событие изменения выбранной конфигурации
        /// </summary>
        private void HeatFormula_SelectedChanged(object sender, EventArgs e)
        {
            // This handler is subscribed only to HeatCalculationFormulaInfo instances, so the cast
            // is expected to succeed.
            var infoFormula = sender as HeatCalculationFormulaInfo;

            // Clearing a selection is ignored here. Only a formula that becomes selected is made
            // the current one.
            if (infoFormula.IsSelected == true)
                SelectedHeatCalculationFormula = infoFormula;
        }

        /// <summary>
        ///     Копирование текущей конфигурации в объект
        /// </summary>
        /// <param name="target">Объект куда производится копирование</param>
        public void CopyTo(PipelineConfigurationModel target)
        {
            // A target without formulas, such as VolumeAccounting0 or VolumeAccounting1, keeps its
            // state unchanged.
            if (target.HeatCalculationFormulas == null)
                return;

            // The match uses value equality, so a formula that is equal but held in a different
            // instance is still found in the target's own array. If nothing matches,
            // FirstOrDefault gives null and the target's setter throws.
            var newFormula = target.HeatCalculationFormulas.Where(formula => formula.Equals(SelectedHeatCalculationFormula)).FirstOrDefault();
            target.SelectedHeatCalculationFormula = newFormula;
        }

        /// <summary>
        ///     Сравнение объектов     
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is PipelineConfigurationModel model == false)
                return false;
            // Name and Description are compared through instance Equals, so a null Name or
            // Description on this object throws.
            if ((DriverValue != model.DriverValue || Name.Equals(model.Name) == false || Description.Equals(model.Description) == false) == true)
                return false;

            // Two configurations without flow notations are treated as equal once the driver
            // value, name and description match. Selected formulas and IsSelected are never part
            // of the comparison.
            if (MassFormulasInfo == null && model.MassFormulasInfo == null)
                return true;

            // The result is false when only one side has flow notations.
            return MassFormulasInfo?.Equals(model.MassFormulasInfo) == true;
        }

        /// <summary>
        ///     Генерация уникального кода     
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is based on reference identity while Equals compares by value. Equal
            // configurations can therefore end up in different hash buckets.
            return base.GetHashCode();
        }

        #region Конфигурации

        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 1    
        /// </summary>
        public static PipelineConfigurationModel OpenHeatSystem1 => new PipelineConfigurationModel(1, "Измер. V", "Выполняется только измерение объёма",
            MassFormulasInfo.OpenHeatSystem1, new[]
            {
                HeatCalculationFormulaInfo.OpenHeatSystemVolume0, HeatCalculationFormulaInfo.OpenHeatSystemVolume1,
                HeatCalculationFormulaInfo.OpenHeatSystemVolume2, HeatCalculationFormulaInfo.OpenHeatSystemVolume3
            });
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel OpenHeatSystem2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.OpenHeatSystem2, new[]
            {
                HeatCalculationFormulaInfo.OpenHeatSystemCalculation0, HeatCalculationFormulaInfo.OpenHeatSystemCalculation1,
                HeatCalculationFormulaInfo.OpenHeatSystemCalculation2, HeatCalculationFormulaInfo.OpenHeatSystemCalculation3
            });
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel ClosedHeatSystem2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.ClosedHeatSystem2, new[]
            {
                HeatCalculationFormulaInfo.ClosedHeatingSystemReverseCalculation0, HeatCalculationFormulaInfo.ClosedHeatingSystemReverseCalculation1,
                HeatCalculationFormulaInfo.ClosedHeatingSystemReverseCalculation2, HeatCalculationFormulaInfo.ClosedHeatingSystemReverseCalculation3
            });
        /// <summary>
        ///     Открытая система отопления. Обратная. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel OpenHeatSystemReverse2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.OpenHeatSystemReverse2, new[]
            {
                HeatCalculationFormulaInfo.OpenHeatSystemReverseCalculation0, HeatCalculationFormulaInfo.OpenHeatSystemReverseCalculation1,
                HeatCalculationFormulaInfo.OpenHeatSystemReverseCalculation2, HeatCalculationFormulaInfo.OpenHeatSystemReverseCalculation3
            });
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 0    
        /// </summary>
        public static PipelineConfigurationModel ClosedOrOpenHeatSystemCirculation0 => new PipelineConfigurationModel(0, "Не исп.", "Не используется в расчётах", 
            MassFormulasInfo.ClosedOrOpenHeatSystemCirculation0, new[]
            {
                HeatCalculationFormulaInfo.OpenHeatSystemVolume0, HeatCalculationFormulaInfo.OpenHeatSystemVolume1, 
                HeatCalculationFormulaInfo.OpenHeatSystemVolume2, HeatCalculationFormulaInfo.OpenHeatSystemVolume3
            });
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 1    
        /// </summary>
        public static PipelineConfigurationModel ClosedOrOpenHeatSystemCirculation1 => new PipelineConfigurationModel(1, "Измер. V", "Выполняется только измерение объёма",
            MassFormulasInfo.ClosedOrOpenHeatSystemCirculation1, new[]
            {
                HeatCalculationFormulaInfo.OpenHeatSystemVolume0, HeatCalculationFormulaInfo.OpenHeatSystemVolume1, 
                HeatCalculationFormulaInfo.OpenHeatSystemVolume2, HeatCalculationFormulaInfo.OpenHeatSystemVolume3
            });
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel ClosedOrOpenHeatSystemCirculation2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.ClosedOrOpenHeatSystemCirculation2, new[]
            {
                HeatCalculationFormulaInfo.OpenHeatSystemCalculation0, HeatCalculationFormulaInfo.OpenHeatSystemCalculation1, 
                HeatCalculationFormulaInfo.OpenHeatSystemCalculation2, HeatCalculationFormulaInfo.OpenHeatSystemCalculation3
            });
        /// <summary>
        ///     Закрытая система отопления. Прямая. Ввод 0    
        /// </summary>
        public static PipelineConfigurationModel ClosedHeatSystemFeeding0 => new PipelineConfigurationModel(0, "Не исп.", "Не используется в расчётах",
            MassFormulasInfo.ClosedHeatSystemFeeding0, new[] { HeatCalculationFormulaInfo.ClosedHeatingFeedingVolume });
        /// <summary>
        ///     Закрытая система отопления. Прямая. Ввод 1    
        /// </summary>
        public static PipelineConfigurationModel ClosedHeatSystemFeeding1 => new PipelineConfigurationModel(1, "Измер. V", "Выполняется только измерение объёма",
            MassFormulasInfo.ClosedHeatSystemFeeding1, new[] { HeatCalculationFormulaInfo.ClosedHeatingFeedingVolume });
        /// <summary>
        ///     Закрытая система отопления. Прямая. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel ClosedHeatSystemFeeding2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.ClosedHeatSystemFeeding2, new[] { HeatCalculationFormulaInfo.ClosedHeatingFeedingCalculation });
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 0    
        /// </summary>
        public static PipelineConfigurationModel ClosedHeatSystemReverse0 => new PipelineConfigurationModel(0, "Не исп.", "Не используется в расчётах",
            MassFormulasInfo.ClosedHeatSystemReverse0, new[] { HeatCalculationFormulaInfo.ClosedHeatingReverseVolume });
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 1    
        /// </summary>
        public static PipelineConfigurationModel ClosedHeatSystemReverse1 => new PipelineConfigurationModel(1, "Измер. V", "Выполняется только измерение объёма",
            MassFormulasInfo.ClosedHeatSystemReverse1, new[] { HeatCalculationFormulaInfo.ClosedHeatingReverseVolume });
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel ClosedHeatSystemReverse2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.ClosedHeatSystemReverse2, new[] { HeatCalculationFormulaInfo.ClosedHeatingReverseCalculation });
        /// <summary>
        ///     Тупиковая система ГВС. Прямая. Ввод 0    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemFeeding0 => new PipelineConfigurationModel(0, "Не исп.", "Не используется в расчётах",
            MassFormulasInfo.DeadEndSystemFeeding0, new[] { HeatCalculationFormulaInfo.DeadEndGVSFeedingVolume });
        /// <summary>
        ///     Тупиковая система ГВС. Прямая. Ввод 1    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemFeeding1 => new PipelineConfigurationModel(1, "Измер. V", "Выполняется только измерение объёма",
            MassFormulasInfo.DeadEndSystemFeeding1, new[] { HeatCalculationFormulaInfo.DeadEndGVSFeedingVolume });
        /// <summary>
        ///     Тупиковая система ГВС. Прямая. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemFeeding2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.DeadEndSystemFeeding2, new[] { HeatCalculationFormulaInfo.DeadEndGVSFeedingCalculation });
        /// <summary>
        ///     Тупиковая система ГВС. Обратная. Ввод 0    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemReverse0 => new PipelineConfigurationModel(0, "Не исп.", "Не используется в расчётах",
            MassFormulasInfo.DeadEndSystemReverse0, new[] { HeatCalculationFormulaInfo.DeadEndGVSReverseVolume });
        /// <summary>
        ///     Тупиковая система ГВС. Обратная. Ввод 1    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemReverse1 => new PipelineConfigurationModel(1, "Измер. V", "Выполняется только измерение объёма",
            MassFormulasInfo.DeadEndSystemReverse1, new[] { HeatCalculationFormulaInfo.DeadEndGVSReverseVolume });
        /// <summary>
        ///     Тупиковая система ГВС. Обратная. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemReverse2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.DeadEndSystemReverse2, new[] { HeatCalculationFormulaInfo.DeadEndGVSReverseCalculation });
        /// <summary>
        ///     Тупиковая система ГВС. Прямая или Обратная. Ввод 0    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemFeedingOrReverse0 => new PipelineConfigurationModel(0, "Не исп.", "Не используется в расчётах",
            MassFormulasInfo.DeadEndSystemFeedingOrReverse0, new[] { HeatCalculationFormulaInfo.DeadEndGVSBothVolume });
        /// <summary>
        ///     Тупиковая система ГВС. Прямая или Обратная. Ввод 1    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemFeedingOrReverse1 => new PipelineConfigurationModel(1, "Измер. V", "Выполняется только измерение объёма",
            MassFormulasInfo.DeadEndSystemFeedingOrReverse1, new[] { HeatCalculationFormulaInfo.DeadEndGVSBothVolume });
        /// <summary>
        ///     Тупиковая система ГВС. Прямая или Обратная. Ввод 2    
        /// </summary>
        public static PipelineConfigurationModel DeadEndSystemFeedingOrReverse2 => new PipelineConfigurationModel(2, "Расчёт E", "Выполняется учёт тепловой энергии",
            MassFormulasInfo.DeadEndSystemFeedingOrReverse2, new[] { HeatCalculationFormulaInfo.DeadEndGVSBothCalculation });
        /// <summary>
        ///     Двухпроводная система учёта объёма. Ввод 0    
        /// </summary>
        public static PipelineConfigurationModel VolumeAccounting0 => new PipelineConfigurationModel(0, "Не исп.", "Не используется в расчётах", null, null);
        /// <summary>
        ///     Двухпроводная система учёта объёма. Ввод 1    
        /// </summary>
        public static PipelineConfigurationModel VolumeAccounting1 => new PipelineConfigurationModel(1, "Измер. V", "Выполняется только измерение объёма", null, null);
        #endregion

        #region Private Fields
        /// <summary>
        ///     Текущая выбранная формула для расчёта тепловой энергии
        /// </summary>
        private HeatCalculationFormulaInfo selectedHeatCalculationFormula;
        /// <summary>
        ///     Выбрана или нет конфигурация
        /// </summary>
        private bool isSelected;
        #endregion
    }
}
