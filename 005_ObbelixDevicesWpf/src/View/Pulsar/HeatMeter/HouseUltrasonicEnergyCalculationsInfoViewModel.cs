/*
 * Holds the display data for a heat meter's energy calculation settings: consumption meters with
 * their flow limits, summer and winter season modes, the mass and energy control texts, a maximum
 * mass unbalance and a formula resource key. Two public dictionaries map control mode numbers to
 * Russian descriptions, covering mass control modes 0 to 4 and energy control modes 0 to 3. The
 * two nested models take all their values through their constructors and expose them only through
 * get-only properties.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers.Model.View;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeter
{
    public sealed class HouseUltrasonicEnergyCalculationsInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<ConsumptionMeterModel> ConsumptionMeters { get; set; }

        /// <summary>
        /// The two season modes are separate instances, and each carries its own IsActive flag.
        /// </summary>
        public SeasonModeModel SummerMode { get; set; }
        public SeasonModeModel WinterMode { get; set; }

        public string LocalizatedMassControl { get; set; }

        public string LocalizatedEnergyControl { get; set; }

        /// <summary>
        /// The mass control texts compare the hourly supply and return mass difference against this
        /// maximum unbalance.
        /// </summary>
        public double MaxUnbalanceForMassControl { get; set; }

        public string FormulaResourceKey { get; set; }

        /// <summary>
        /// This is a public field rather than a property, so replacing it raises no change
        /// notification. Keys 0 to 4 are mass control mode numbers, and reading any other key
        /// through the indexer throws KeyNotFoundException.
        /// </summary>
        public Dictionary<uint, string> localizatedMassControlDictionary = new Dictionary<uint, string>()
        {
            {0, "Нет контроля и коррекции масс. Архивируются фактические значения масс и энергии."},
            {1, "Контролируется повышение часовой массы обратной трубы над массой подающей трубы. Если оно больше величины максимального небаланса, то устанавливается ошибка баланса масс. Коррекции масс не производится."},
            {2, "Контролируется абсолютное значение небаланса часовых масс подающей и обратной трубы. Если оно больше величины максимального небаланса, то устанавливается ошибка баланса масс. Коррекции масс не производится."},
            {3, "Контролируется превышение часовой массы обратной трубы над массой подающей трубы. Если оно больше величины максимального небаланса, то устанавливается ошибка баланса масс. Коррекция масс производится, когда часовая масса обратной трубы превышает часовую массу подающей трубы, но не более чем на величину максимального небаланса. Часовым массам присваивается среднее арифметическое значение реальных часовых масс. Для систем с отбором воды."},
            {4, "Контролируется абсолютное значение небаланса часовых масс подающей и обратной трубы. Если оно больше величины максимального небаланса, то устанавливается ошибка баланса масс. Коррекция масс производится, когда значение небаланса часовых масс не превышает величину максимального небаланса. Часовым массам присваивается среднее арифметическое значение реальных масс." }
        };

        /// <summary>
        /// Keys 0 to 3 are energy control mode numbers, and each value is the Russian description
        /// shown for that mode.
        /// </summary>
        public Dictionary<uint, string> localizatedEnergyControlDictionary = new Dictionary<uint, string>()
        {
            {0, "Нет контроля и коррекции энергии."},
            {1, "Если часовое значение энергии потерянной/отобранной воды отрицательное, устанавливается ошибка баланса энергии.\r\n"},
            {2, "Если часовое значение энергии потерянной/отобранной воды отрицательное, устанавливается ошибка баланса энергии, и часовое приращение энергии потерянной/отобранной воды обнуляется."},
            {3, "Учет энергии горячего водоснабжения, осуществляется по обратному трубопроводу, при перекрытой подаче. Для типов приборов 6 и 7. Энергии израсходованной/потерянной воды присваивается ее абсолютное значение. Маска наработки с ошибками 0xFF820000."}
        };

        /// <summary>
        /// The name and the minimum and maximum consumption are fixed at construction, and no
        /// setter exists to change them afterwards.
        /// </summary>
        public sealed class ConsumptionMeterModel : BaseViewModel
        {
            public ConsumptionMeterModel(string name, double minimumConsumption, double maximumConsumption)
            {
                Name = name;
                MinimumConsumption = minimumConsumption;
                MaximumConsumption = maximumConsumption;
            }

            public string Name { get; }
            public double MinimumConsumption { get; }
            public double MaximumConsumption { get; }
        }

        public sealed class SeasonModeModel : BaseViewModel
        {
            /// <summary>
            /// When isActive is omitted the mode is created inactive. The temperature and
            /// activation date have no defaults and must always be supplied.
            /// </summary>
            public SeasonModeModel(double coldWaterTemperature, DateTime activationDate, bool isActive = false)
            {
                ColdWaterTemperature = coldWaterTemperature;
                ActivationDate = activationDate;
                IsActive = isActive;
            }

            public double ColdWaterTemperature { get; }
            public DateTime ActivationDate { get; }
            public bool IsActive { get; }

        }
    }
}
