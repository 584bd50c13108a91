/*
 * Holds per-parameter display settings: a positive table column width and optional
 * substitution-editing settings whose value label falls back to a default.
 */
using System;

namespace Obbelix.Devices.Wpf.Param
{
    /// <summary>Описание визуализации параметра.</summary>
    public sealed class ParamVisualInfo
    {
        public ParamVisualInfo(
            double tableColumnWidth = 1,
            SubstitutionValueVisualInfo substitutionValue = null)
        {
            // Zero or negative widths throw; omitting the argument gives a width of 1.
            if (tableColumnWidth <= 0) throw new ArgumentOutOfRangeException("tableColumnWidth");
            TableColumnWidth = tableColumnWidth;
            SubstitutionValue = substitutionValue;
        }

        /// <summary>Ширина столбца таблицы.</summary>
        public double TableColumnWidth { get; private set; }

        /// <summary>Параметр поддерживает подстановку значения.</summary>
        public bool IsSubstitutionValue
        {
            // Without substitution settings, substitution is off; it is also off when the settings
            // have IsEnabled false.
            get { return SubstitutionValue == null ? false : SubstitutionValue.IsEnabled; }
        }

        /// <summary>Описание редактирования подстановки значения.</summary>
        public SubstitutionValueVisualInfo SubstitutionValue { get; private set; }
    }

    public sealed class SubstitutionValueVisualInfo
    {
        public SubstitutionValueVisualInfo(bool isEnabled, string flagName = null, string valueName = null)
        {
            IsEnabled = isEnabled;
            FlagName = flagName;
            // A null, empty or whitespace value name becomes Значение; the flag name is kept as
            // given, even when null.
            ValueName = String.IsNullOrWhiteSpace(valueName) ? "Значение" : valueName;
        }

        /// <summary>Редактирование подстановки значения допустимо.</summary>
        public bool IsEnabled { get; private set; }

        /// <summary>Название флага подстановки.</summary>
        public string FlagName { get; private set; }

        /// <summary>Название значения подстановки.</summary>
        public string ValueName { get; private set; }
    }
}
