using System;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    ///     Формулы расчёта тепловой энергии
    /// </summary>
    public sealed class HeatCalculationFormulaInfo
    {
        /// <summary>
        ///     Выбрана или нет формула
        /// </summary>
        private bool isSelected;

        /// <summary>
        ///     Конструктор формулы тепловой энергии
        /// </summary>
        /// <param name="driverValue">Значение драйвера формулы для расчёта тепловой энергии</param>
        /// <param name="description">Для какой системы/трубопровода подходит</param>
        /// <param name="energy1">Первая формула расчёта тепловой энергии E₁</param>
        /// <param name="energy2">Вторая формула расчёта тепловой энергии E₂</param>
        public HeatCalculationFormulaInfo(int driverValue, string description, EnergyFormula energy1, EnergyFormula energy2)
        {
            // None of the arguments are checked. Equals later calls Energy1.Equals and
            // Energy2.Equals, so a null formula makes the comparison throw.
            DriverValue = driverValue;
            Description = description;
            Energy1 = energy1;
            Energy2 = energy2;
        }

        /// <summary>
        ///     Значение драйвера формулы для расчёта тепловой энергии    
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int DriverValue { get; set; }
        /// <summary>
        ///     Для какой системы/трубопровода подходит    
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        ///     Первая формула расчёта тепловой энергии E₁
        /// </summary>
        public EnergyFormula Energy1 { get; set; }
        /// <summary>
        ///     Вторая формула расчёта тепловой энергии E₂
        /// </summary>
        public EnergyFormula Energy2 { get; set; }
        /// <summary>
        ///     Строка первой формулы расчёта тепловой энергии E₁ для отображения
        /// </summary>
        public string Energy1Text => $"E₁ = {Energy1}";
        /// <summary>
        ///     Строка второй формулы расчёта тепловой энергии E₂ для отображения
        /// </summary>
        public string Energy2Text => $"E₂ = {Energy2}";

        /// <summary>
        ///     Сравнение объектов     
        /// </summary>
        public override bool Equals(object obj)
        {
            // Selection state and SelectedChanged subscribers are not part of equality. Formulas
            // with the same driver value and formulas compare equal, for example
            // OpenHeatSystemCalculation0 and ClosedHeatingSystemReverseCalculation0.
            if (obj is HeatCalculationFormulaInfo model == false)
                return false;

            // Description is null for every predefined formula, so in practice it never separates
            // two instances.
            return DriverValue == model.DriverValue && Description == model.Description 
                   && Energy1.Equals(model.Energy1) && Energy2.Equals(model.Energy2);
        }
        /// <summary>
        ///     Генерация уникального кода     
        /// </summary>
        public override int GetHashCode()
        {
            // The hash uses the same fields as equality, so equal formulas hash equally.
            unchecked
            {
                var hash = DriverValue;
                hash = hash * 397 ^ (Description?.GetHashCode() ?? 0);
                hash = hash * 397 ^ Energy1.GetHashCode();
                hash = hash * 397 ^ Energy2.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        ///     Выбрана или нет формула
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // The event is raised even when the value does not change.
                isSelected = value;
                SelectedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Событие изменения выбранной формулы
        /// </summary>
        public event EventHandler SelectedChanged;

        #region Формулы
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 1. Измерение объёма. Формула 1   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemVolume0 => 
            new HeatCalculationFormulaInfo(0, null, EnergyFormula.HeatFormula4, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 1. Измерение объёма. Формула 2   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemVolume1 => 
            new HeatCalculationFormulaInfo(1, null, EnergyFormula.HeatFormula1, EnergyFormula.GVSFormula3);
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 1. Измерение объёма. Формула 3   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemVolume2 => 
            new HeatCalculationFormulaInfo(2, null, EnergyFormula.HeatFormula6, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 1. Измерение объёма. Формула 6   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemVolume3 => 
            new HeatCalculationFormulaInfo(3, null, EnergyFormula.HeatFormula3, EnergyFormula.GVSFormula2);
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 2. Расчёт E. Формула 1   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemCalculation0 => 
            new HeatCalculationFormulaInfo(0, null, EnergyFormula.HeatFormula4, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 2. Расчёт E. Формула 2   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemCalculation1 => 
            new HeatCalculationFormulaInfo(1, null, EnergyFormula.HeatFormula1, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 2. Расчёт E. Формула 3   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemCalculation2 => 
            new HeatCalculationFormulaInfo(2, null, EnergyFormula.HeatFormula6, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Открытая система отопления. Прямая. Ввод 2. Расчёт E. Формула 6   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemCalculation3 => 
            new HeatCalculationFormulaInfo(3, null, EnergyFormula.HeatFormula3, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 1   
        /// </summary>
        public static HeatCalculationFormulaInfo ClosedHeatingSystemReverseCalculation0 => 
            new HeatCalculationFormulaInfo(0, null, EnergyFormula.HeatFormula4, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 2   
        /// </summary>
        public static HeatCalculationFormulaInfo ClosedHeatingSystemReverseCalculation1 => 
            new HeatCalculationFormulaInfo(1, null, EnergyFormula.HeatFormula1, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 3   
        /// </summary>
        public static HeatCalculationFormulaInfo ClosedHeatingSystemReverseCalculation2 => 
            new HeatCalculationFormulaInfo(2, null, EnergyFormula.HeatFormula6, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 6   
        /// </summary>
        public static HeatCalculationFormulaInfo ClosedHeatingSystemReverseCalculation3 => 
            new HeatCalculationFormulaInfo(3, null, EnergyFormula.HeatFormula3, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Открытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 1   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemReverseCalculation0 => 
            new HeatCalculationFormulaInfo(0, null, EnergyFormula.HeatFormula4, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Открытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 2   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemReverseCalculation1 => 
            new HeatCalculationFormulaInfo(1, null, EnergyFormula.HeatFormula1, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Открытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 3   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemReverseCalculation2 => 
            new HeatCalculationFormulaInfo(2, null, EnergyFormula.HeatFormula6, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Открытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 6   
        /// </summary>
        public static HeatCalculationFormulaInfo OpenHeatSystemReverseCalculation3 => 
            new HeatCalculationFormulaInfo(3, null, EnergyFormula.HeatFormula3, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 1. Измерение объёма. Формула 1   
        /// </summary>
        public static HeatCalculationFormulaInfo HeatingSystemWithCirculationVolume0 => 
            new HeatCalculationFormulaInfo(0, null, EnergyFormula.HeatFormula4, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 1. Измерение объёма. Формула 2   
        /// </summary>
        public static HeatCalculationFormulaInfo HeatingSystemWithCirculationVolume1 => 
            new HeatCalculationFormulaInfo(1, null, EnergyFormula.HeatFormula1, EnergyFormula.GVSFormula3);
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 1. Измерение объёма. Формула 3   
        /// </summary>
        public static HeatCalculationFormulaInfo HeatingSystemWithCirculationVolume2 => 
            new HeatCalculationFormulaInfo(2, null, EnergyFormula.HeatFormula6, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 1. Измерение объёма. Формула 6   
        /// </summary>
        public static HeatCalculationFormulaInfo HeatingSystemWithCirculationVolume3 => 
            new HeatCalculationFormulaInfo(3, null, EnergyFormula.HeatFormula3, EnergyFormula.GVSFormula2);
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 2. Расчёт E. Формула 1   
        /// </summary>
        public static HeatCalculationFormulaInfo HeatingSystemWithCirculationCalculation0 => 
            new HeatCalculationFormulaInfo(0, null, EnergyFormula.HeatFormula4, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 2. Расчёт E. Формула 2   
        /// </summary>
        public static HeatCalculationFormulaInfo HeatingSystemWithCirculationCalculation1 => 
            new HeatCalculationFormulaInfo(1, null, EnergyFormula.HeatFormula1, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 2. Расчёт E. Формула 3   
        /// </summary>
        public static HeatCalculationFormulaInfo HeatingSystemWithCirculationCalculation2 => 
            new HeatCalculationFormulaInfo(2, null, EnergyFormula.HeatFormula6, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Кольцевые циркуляции закрытых и открытых систем отоплении. Ввод 2. Расчёт E. Формула 6   
        /// </summary>
        public static HeatCalculationFormulaInfo HeatingSystemWithCirculationCalculation3 => 
            new HeatCalculationFormulaInfo(3, null, EnergyFormula.HeatFormula3, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Закрытая система отопления. Прямая. Ввод 1. Измерение объёма. Формула 1    
        /// </summary>
        public static HeatCalculationFormulaInfo ClosedHeatingFeedingVolume => 
            new HeatCalculationFormulaInfo(0, null, EnergyFormula.HeatFormula4, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Закрытая система отопления. Прямая. Ввод 2. Расчёт E. Формула 1   
        /// </summary>
        public static HeatCalculationFormulaInfo ClosedHeatingFeedingCalculation => 
            new HeatCalculationFormulaInfo(0, null, EnergyFormula.HeatFormula4, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 1. Измерение объёма. Формула 3   
        /// </summary>
        public static HeatCalculationFormulaInfo ClosedHeatingReverseVolume => 
            new HeatCalculationFormulaInfo(2, null, EnergyFormula.HeatFormula6, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Закрытая система отопления. Обратная. Ввод 2. Расчёт E. Формула 3   
        /// </summary>
        public static HeatCalculationFormulaInfo ClosedHeatingReverseCalculation => 
            new HeatCalculationFormulaInfo(2, null, EnergyFormula.HeatFormula6, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Тупиковая система ГВС. Прямая. Ввод 1. Измерение объёма. Формула 4    
        /// </summary>
        public static HeatCalculationFormulaInfo DeadEndGVSFeedingVolume => 
            new HeatCalculationFormulaInfo(4, null, EnergyFormula.HeatFormula5, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Тупиковая система ГВС. Прямая. Ввод 2. Расчёт E. Формула 4    
        /// </summary>
        public static HeatCalculationFormulaInfo DeadEndGVSFeedingCalculation => 
            new HeatCalculationFormulaInfo(4, null, EnergyFormula.HeatFormula5, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Тупиковая система ГВС. Обратная. Ввод 1. Измерение объёма. Формула 5    
        /// </summary>
        public static HeatCalculationFormulaInfo DeadEndGVSReverseVolume => 
            new HeatCalculationFormulaInfo(5, null, EnergyFormula.HeatFormula7, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Тупиковая система ГВС. Обратная. Ввод 2. Расчёт E. Формула 5    
        /// </summary>
        public static HeatCalculationFormulaInfo DeadEndGVSReverseCalculation => 
            new HeatCalculationFormulaInfo(5, null, EnergyFormula.HeatFormula7, EnergyFormula.GVSFormula4);
        /// <summary>
        ///     Тупиковая система ГВС. Прямая или Обратная. Ввод 1. Измерение объёма. Формула 6    
        /// </summary>
        public static HeatCalculationFormulaInfo DeadEndGVSBothVolume => 
            new HeatCalculationFormulaInfo(6, null, EnergyFormula.HeatFormula2, EnergyFormula.GVSFormula1);
        /// <summary>
        ///     Тупиковая система ГВС. Прямая или Обратная. Ввод 2. Расчёт E. Формула 6    
        /// </summary>
        public static HeatCalculationFormulaInfo DeadEndGVSBothCalculation => 
            new HeatCalculationFormulaInfo(6, null, EnergyFormula.HeatFormula2, EnergyFormula.GVSFormula4);
        #endregion
    }
}
