using System;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    ///     Описание формулы для расчёта тепловой энергии
    /// </summary>
    public class EnergyFormula
    {
        #region Ctor
        /// <summary>
        ///     Конструктор формулы расчёта тепловой энергии
        /// </summary>
        /// <param name="formula">Формула</param>
        /// <exception cref="ArgumentException">formula</exception>
        public EnergyFormula(string formula)
        {
            // The IsNullOrWhiteSpace check also covers null and empty input, so the first check
            // adds nothing to it.
            if (string.IsNullOrEmpty(formula) || string.IsNullOrWhiteSpace(formula))
                throw new ArgumentException("formula not be equal null, string empty or white space", nameof(formula));

            // The private setter keeps the formula text fixed after construction, apart from
            // serialization.
            Value = formula;
        }
        #endregion

        /// <summary>
        ///     Формула
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Value { get; private set; }

        /// <summary>
        ///     Окончательное описание
        /// </summary> 
        public override string ToString()
        {
            // This text is inserted into Energy1Text and Energy2Text in
            // HeatCalculationFormulaInfo.
            return Value;
        }

        /// <summary>
        ///     Сравнение объектов
        /// </summary>
        /// <param name="obj">Объект, с которым сравнивается текущий объект</param>
        /// <returns>
        ///     Значение <c>false</c>, если объект <see langword="null"/> или если объект имеет другой тип;
        ///     Значение <c>true</c>, если объекты равны;
        ///     Значение <c>false</c>, если объекты не равны;
        /// </returns>
        public override bool Equals(object obj)
        {
            // Null fails this type check, so the method returns false for null instead of
            // throwing.
            if (obj is EnergyFormula == false)
                return false;
            var model = obj as EnergyFormula;
            // Equality is ordinal string equality of the formula text.
            return model.Value == Value;
        }
        /// <summary>
        ///     Генерация уникального кода
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is taken from the formula text, as equality is.
            return Value.GetHashCode();
        }

        #region Формулы
        /// <summary>
        ///     M₁ · (h₁ - h₂) + ΔM · (h₂ - hх)    
        /// </summary>
        public static EnergyFormula HeatFormula1 { get; } = new EnergyFormula("M₁ · (h₁ - h₂) + ΔM · (h₂ - hх)");
        /// <summary>
        ///     M₁ · (h₁ - hх) + M₂ · (h₂ - hх)    
        /// </summary>
        public static EnergyFormula HeatFormula2 { get; } = new EnergyFormula("M₁ · (h₁ - hх) + M₂ · (h₂ - hх)");
        /// <summary>
        ///     M₂ · (h₁ - h₂) + ΔM · (h₁ - hх)    
        /// </summary>
        public static EnergyFormula HeatFormula3 { get; } = new EnergyFormula("M₂ · (h₁ - h₂) + ΔM · (h₁ - hх)");
        /// <summary>
        ///     M₁ · (h₁ - h₂)    
        /// </summary>
        public static EnergyFormula HeatFormula4 { get; } = new EnergyFormula("M₁ · (h₁ - h₂)");
        /// <summary>
        ///     M₁ · (h₁ - hх)    
        /// </summary>
        public static EnergyFormula HeatFormula5 { get; } = new EnergyFormula("M₁ · (h₁ - hх)");
        /// <summary>
        ///     M₂ · (h₁ - h₂)    
        /// </summary>
        public static EnergyFormula HeatFormula6 { get; } = new EnergyFormula("M₂ · (h₁ - h₂)");
        /// <summary>
        ///     M₂ · (h₂ - hх)    
        /// </summary>
        public static EnergyFormula HeatFormula7 { get; } = new EnergyFormula("M₂ · (h₂ - hх)");
        /// <summary>
        ///     ГВС. Не используется   
        /// </summary>
        public static EnergyFormula GVSFormula1 { get; } = new EnergyFormula("Не используется");
        /// <summary>
        ///     ГВС. ΔM · (h₁ - hх)    
        /// </summary>
        public static EnergyFormula GVSFormula2 { get; } = new EnergyFormula("ΔM · (h₁ - hх)");
        /// <summary>
        ///     ГВС. ΔM · (h₂ - hх)    
        /// </summary>
        public static EnergyFormula GVSFormula3 { get; } = new EnergyFormula("ΔM · (h₂ - hх)");
        /// <summary>
        ///     ГВС M₃ · (h₃ - hх)    
        /// </summary>
        public static EnergyFormula GVSFormula4 { get; } = new EnergyFormula("M₃ · (h₃ - hх)");
        #endregion
    }
}
