using System;
using System.Collections.Generic;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    /// Класс, описывающий формулу массы.
    /// </summary>
    public class MassFormula
    {
        /// <summary>
        /// Конструктор с параметрами.
        /// </summary>
        /// <param name="formula">
        /// Формула в виде строки.
        /// Не может быть равно null, string.Empty или white space.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// Если formula равно null, string.Empty или white space.
        /// </exception>
        public MassFormula(string formula)
        {
            // IsNullOrWhiteSpace already covers null and empty, so any text made only of spaces is
            // rejected as well.
            if (string.IsNullOrEmpty(formula) || string.IsNullOrWhiteSpace(formula))
            {
                throw new ArgumentException(
                    $"{nameof(formula)} not be equal null, string empty or white space",
                    nameof(formula));
            }

            Value = formula;
        }

        /// <summary>
        /// Неиспользуемая формула.
        /// </summary>
        public static MassFormula NotUse { get; }
            = new MassFormula("Не исп.");

        /// <summary>
        /// Формула разности массы M1 и M2.
        /// </summary>
        public static MassFormula DifferenceM1M2 { get; }
            = new MassFormula("M₁ - M₂");

        /// <summary>
        /// Формула массы M1.
        /// </summary>
        public static MassFormula M1 { get; }
            = new MassFormula("M₁");

        /// <summary>
        /// Формула массы M2.
        /// </summary>
        public static MassFormula M2 { get; }
            = new MassFormula("M₂");

        /// <summary>
        /// Формула массы M3.
        /// </summary>
        public static MassFormula M3 { get; }
            = new MassFormula("M₃");

        /// <summary>
        /// Формула суммы массы M2 и M3.
        /// </summary>
        public static MassFormula SummM2M3 { get; }
            = new MassFormula("M₂ + M₃");

        /// <summary>
        /// Формула произведения плотности ρ1 на объём V1.
        /// </summary>
        public static MassFormula Multiplyρ1V1 { get; }
            = new MassFormula("ρ₁ · V₁");

        /// <summary>
        /// Формула произведения плотности ρ2 на объём V2.
        /// </summary>
        public static MassFormula Multiplyρ2V2 { get; }
            = new MassFormula("ρ₂ · V₂");

        /// <summary>
        /// Формула произведения плотности ρ3 на объём V3.
        /// </summary>
        public static MassFormula Multiplyρ3V3 { get; }
            = new MassFormula("ρ₃ · V₃");

        /// <summary>
        /// Значение формулы.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// Приведение класса к строке.
        /// </summary>
        /// <returns>Строка.</returns>
        public override string ToString()
        {
            // The stored text is what appears inside the M1Text, M2Text, M3Text and DeltaMText
            // strings.
            return Value;
        }

        /// <summary>
        /// Two formulas are equal when their text matches, even if they are separate instances. For
        /// example, new MassFormula("M₁") equals MassFormula.M1.
        /// </summary>
        public override bool Equals(object obj)
        {
            var objPipelineConfigurationModel = obj as MassFormula;
            if (objPipelineConfigurationModel == null)
            {
                return false;
            }

            return Value == objPipelineConfigurationModel.Value;
        }

        /// <summary>
        /// The hash comes from the object reference while Equals compares text. Two equal formulas
        /// built separately can therefore give different hashes, so hash-based collections will not
        /// treat them as the same key.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Информация о формулах масс, для формирования соответствующих формул.
    /// </summary>
    public class MassFormulasInfo
    {
        /// <summary>
        /// Конструктор с параметрами.
        /// </summary>
        /// <param name="m1">Масса M1.</param>
        /// <param name="m2">Масса M2.</param>
        /// <param name="m3">Масса M3.</param>
        /// <param name="deltaM">Разность массы ΔM.</param>
        public MassFormulasInfo(
            MassFormula m1,
            MassFormula m2,
            MassFormula m3,
            MassFormula deltaM)
        {
            // No null check is made on any argument. Equals later calls M1.Equals and the others
            // directly, so a null member throws when that MassFormulasInfo is compared.
            M1 = m1;
            M2 = m2;
            M3 = m3;
            DeltaM = deltaM;
        }

        /// <summary>
        /// Открытая система теплоснабжения, измерение расхода в трёх
        /// трубопроводах, конфигурация системы 1.
        /// </summary>
        public static MassFormulasInfo OpenHeatSystem1 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.Multiplyρ2V2,
                MassFormula.NotUse,
                MassFormula.DifferenceM1M2);

        /// <summary>
        /// Открытая система теплоснабжения, измерение расхода в трёх
        /// трубопроводах, конфигурация системы 2.
        /// </summary>
        public static MassFormulasInfo OpenHeatSystem2 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.Multiplyρ2V2,
                MassFormula.Multiplyρ3V3,
                MassFormula.M3);

        /// <summary>
        /// Закрытая система отопления, подпитка вторичного контура из обратного
        /// трубопровода, конфигурация системы 2.
        /// </summary>
        public static MassFormulasInfo ClosedHeatSystem2 { get; } =
            OpenHeatSystem2;

        /// <summary>
        /// Открытая система теплоснабжения, измерение расхода в трубопроводах
        /// обратном и ГВС, конфигурация системы 2.
        /// </summary>
        public static MassFormulasInfo OpenHeatSystemReverse2 { get; } =
            new MassFormulasInfo(
                MassFormula.SummM2M3,
                MassFormula.Multiplyρ2V2,
                MassFormula.Multiplyρ3V3,
                MassFormula.M3);

        /// <summary>
        /// Закрытая или открытая системы отопления, ГВС с циркуляцией, конфигурация
        /// системы 0.
        /// </summary>
        public static MassFormulasInfo ClosedOrOpenHeatSystemCirculation0 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.Multiplyρ2V2,
                MassFormula.NotUse,
                MassFormula.DifferenceM1M2);

        /// <summary>
        /// Закрытая или открытая системы отопления, ГВС с циркуляцией, конфигурация
        /// системы 1.
        /// </summary>
        public static MassFormulasInfo ClosedOrOpenHeatSystemCirculation1 { get; } =
            ClosedOrOpenHeatSystemCirculation0;

        /// <summary>
        /// Закрытая или открытая системы отопления, ГВС с циркуляцией, конфигурация
        /// системы 2.
        /// </summary>
        public static MassFormulasInfo ClosedOrOpenHeatSystemCirculation2 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.Multiplyρ2V2,
                MassFormula.Multiplyρ3V3,
                MassFormula.DifferenceM1M2);

        /// <summary>
        /// Закрытая система отопления, измерение расхода в подающем трубопроводе,
        /// конфигурация системы 0.
        /// </summary>
        public static MassFormulasInfo ClosedHeatSystemFeeding0 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.M1,
                MassFormula.NotUse,
                MassFormula.NotUse);

        /// <summary>
        /// Закрытая система отопления, измерение расхода в подающем трубопроводе,
        /// конфигурация системы 1.
        /// </summary>
        public static MassFormulasInfo ClosedHeatSystemFeeding1 { get; } =
            ClosedHeatSystemFeeding0;

        /// <summary>
        /// Закрытая система отопления, измерение расхода в подающем трубопроводе,
        /// конфигурация системы 2.
        /// </summary>
        public static MassFormulasInfo ClosedHeatSystemFeeding2 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.M1,
                MassFormula.Multiplyρ3V3,
                MassFormula.NotUse);

        /// <summary>
        /// Закрытая система отопления, измерение расхода в обратном трубопроводе,
        /// конфигурация системы 0.
        /// </summary>
        public static MassFormulasInfo ClosedHeatSystemReverse0 { get; } =
            new MassFormulasInfo(
                MassFormula.M2,
                MassFormula.Multiplyρ2V2,
                MassFormula.NotUse,
                MassFormula.NotUse);

        /// <summary>
        /// Закрытая система отопления, измерение расхода в обратном трубопроводе,
        /// конфигурация системы 1.
        /// </summary>
        public static MassFormulasInfo ClosedHeatSystemReverse1 { get; } =
            ClosedHeatSystemReverse0;

        /// <summary>
        /// Закрытая система отопления, измерение расхода в обратном трубопроводе,
        /// конфигурация системы 2.
        /// </summary>
        public static MassFormulasInfo ClosedHeatSystemReverse2 { get; } =
            new MassFormulasInfo(
                MassFormula.M2,
                MassFormula.Multiplyρ2V2,
                MassFormula.Multiplyρ3V3,
                MassFormula.NotUse);

        /// <summary>
        /// Тупиковая система ГВС (подающий трубопровод), конфигурация системы 0.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemFeeding0 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.NotUse,
                MassFormula.NotUse,
                MassFormula.NotUse);

        /// <summary>
        /// Тупиковая система ГВС (подающий трубопровод), конфигурация системы 1.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemFeeding1 { get; } =
            DeadEndSystemFeeding0;

        /// <summary>
        /// Тупиковая система ГВС (подающий трубопровод), конфигурация системы 2.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemFeeding2 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.NotUse,
                MassFormula.Multiplyρ3V3,
                MassFormula.NotUse);

        /// <summary>
        /// Тупиковая система ГВС (обратный трубопровод), конфигурация системы 0.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemReverse0 { get; } =
            new MassFormulasInfo(
                MassFormula.NotUse,
                MassFormula.Multiplyρ2V2,
                MassFormula.NotUse,
                MassFormula.NotUse);

        /// <summary>
        /// Тупиковая система ГВС (обратный трубопровод), конфигурация системы 1.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemReverse1 { get; } =
            DeadEndSystemReverse0;

        /// <summary>
        /// Тупиковая система ГВС (обратный трубопровод), конфигурация системы 2.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemReverse2 { get; } =
            new MassFormulasInfo(
                MassFormula.NotUse,
                MassFormula.Multiplyρ2V2,
                MassFormula.Multiplyρ3V3,
                MassFormula.NotUse);

        /// <summary>
        /// Тупиковые ГВС по подающему или обратному трубопроводам, конфигурация
        /// системы 0.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemFeedingOrReverse0 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.Multiplyρ2V2,
                MassFormula.NotUse,
                MassFormula.NotUse);

        /// <summary>
        /// Тупиковые ГВС по подающему или обратному трубопроводам, конфигурация
        /// системы 1.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemFeedingOrReverse1 { get; } =
            DeadEndSystemFeedingOrReverse0;

        /// <summary>
        /// Тупиковые ГВС по подающему или обратному трубопроводам, конфигурация
        /// системы 2.
        /// </summary>
        public static MassFormulasInfo DeadEndSystemFeedingOrReverse2 { get; } =
            new MassFormulasInfo(
                MassFormula.Multiplyρ1V1,
                MassFormula.Multiplyρ2V2,
                MassFormula.Multiplyρ3V3,
                MassFormula.NotUse);

        /// <summary>
        /// Формула разности массы M1 и M2 - ΔM =  M₁ - M₂.
        /// </summary>
        public MassFormula DeltaM { get; private set; }

        /// <summary>
        /// Строка, котоаря содержит в себе формулу разности массы M1 и M2 - ΔM =  M₁ - M₂.
        /// </summary>
        public string DeltaMText => $"ΔM = {DeltaM}";

        /// <summary>
        /// Формула массы M1 - M₁ =  ρ₁ · V₁.
        /// </summary>
        public MassFormula M1 { get; private set; }

        /// <summary>
        /// Строка, котоаря содержит в себе формулу массы M1 - M₁ =  ρ₁ · V₁.
        /// </summary>
        public string M1Text => $"M₁ = {M1}";

        /// <summary>
        /// Формула массы M2 - M₂ =  ρ₂ · V₂.
        /// </summary>
        public MassFormula M2 { get; private set; }

        /// <summary>
        /// Строка, котоаря содержит в себе формулу массы M2 - M₂ =  ρ₂ · V₂.
        /// </summary>
        public string M2Text => $"M₂ = {M2}";

        /// <summary>
        /// Формула массы M3 - M₃ =  ρ₃ · V₃.
        /// </summary>
        public MassFormula M3 { get; private set; }

        /// <summary>
        /// Строка, котоаря содержит в себе формулу массы M3 - M₃ =  ρ₃ · V₃.
        /// </summary>
        public string M3Text => $"M₃ = {M3}";

        /// <summary>
        /// Энумерабл, который содержит в себе все формулы.
        /// </summary>
        public IEnumerable<string> StringEnumerable => new List<string>()
        {
            M1Text, M2Text, M3Text, DeltaMText
        };

        /// <summary>
        /// Equality checks all four formulas by their text, so two distinct instances with the same
        /// formulas count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var objMassFormulasInfo = obj as MassFormulasInfo;
            return
                objMassFormulasInfo != null &&
                M1.Equals(objMassFormulasInfo.M1) &&
                M2.Equals(objMassFormulasInfo.M2) &&
                M3.Equals(objMassFormulasInfo.M3) &&
                DeltaM.Equals(objMassFormulasInfo.DeltaM);
        }

        /// <summary>
        /// The hash comes from the object reference, so two separate instances that Equals treats
        /// as the same can still hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
