/*
 * Models one heat-input measurement scheme that can be selected in a tree and stored as XML. A
 * scheme carries either a set of pipeline configurations, of which exactly one is kept selected,
 * or formula settings for a user-defined scheme. The constructor selects the first configuration
 * and subscribes to every configuration's SelectedChanged event, so ticking a configuration in the
 * view moves SelectedPipelineConfiguration to it. Raising IsSelectedScheme pushes this scheme into
 * the parent HeatInputModel. CopyTo carries selection state and nested settings into another
 * instance by array position.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model
{
    /// <summary>
    /// Схема измерения теплового входа: номер схемы в драйвере, её конфигурации расчётного
    /// трубопровода (одна выбрана) или, для пользовательской схемы, её настройки формул.
    /// </summary>
    public class MeasurementSchemeModel : SelectableParentViewModel, ICopyTo<MeasurementSchemeModel>
    {
        private bool isSelectedScheme;
        private PipelineConfigurationModel selectedPipelineConfiguration;

        /// <summary>
        /// When pipelineConfigurations is supplied it must be non-empty, because element 0 becomes
        /// the initial selection.
        /// </summary>
        public MeasurementSchemeModel(
            int driverValue,
            string name,
            string imageKey,
            PipelineConfigurationModel[] pipelineConfigurations,
            SettingsMeasurementSchemeModel settingsMeasurementScheme,
            ISelectableParent parent = null)
            : base(parent)
        {
            DriverValue = driverValue;
            Name = name;
            ImageKey = imageKey;
            PipelineConfigurations = pipelineConfigurations;
            SettingsMeasurementScheme = settingsMeasurementScheme;

            if (PipelineConfigurations != null)
            {
                SelectedPipelineConfiguration = PipelineConfigurations[0];
                foreach (var configuration in PipelineConfigurations)
                    configuration.SelectedChanged += PipelineConfiguration_SelectedChanged;
            }

            // Makes this scheme the settings' parent, so that selection inside the settings can
            // reach the scheme.
            if (SettingsMeasurementScheme != null)
                SettingsMeasurementScheme.Parent = this;

            // The list always has exactly one entry, and that entry is null when the scheme has no
            // settings.
            Children = new List<ISelectable> { SettingsMeasurementScheme };
        }

        public override IEnumerable<ISelectable> Children { get; }

        /// <summary>
        /// Номер схемы в драйвере (10 - схема, настраиваемая пользователем).
        /// </summary>
        [XmlAttribute]
        public int DriverValue { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Ключ ресурса с рисунком схемы.
        /// </summary>
        public string ImageKey { get; }

        [XmlArray]
        [XmlAllowNull]
        public PipelineConfigurationModel[] PipelineConfigurations { get; set; }

        /// <summary>
        /// Выбранная конфигурация расчётного трубопровода; её флаг IsSelected ставится, у
        /// остальных снимается.
        /// </summary>
        public PipelineConfigurationModel SelectedPipelineConfiguration
        {
            get => selectedPipelineConfiguration;
            set
            {
                selectedPipelineConfiguration = value;
                // The reset loop runs only when the value is not already flagged. Re-entering the
                // setter with an already selected configuration therefore only raises the
                // notification. A non-null value requires PipelineConfigurations to be set.
                // Assigning null clears the selection but leaves every configuration's flag
                // unchanged.
                if (selectedPipelineConfiguration != null && selectedPipelineConfiguration.IsSelected == false)
                {
                    foreach (var configuration in PipelineConfigurations)
                        configuration.IsSelected = false;
                    selectedPipelineConfiguration.IsSelected = true;
                }
                DoPropertyChanged(nameof(SelectedPipelineConfiguration));
            }
        }

        /// <summary>
        /// Выбрана ли схема на своём входе. Флаг, поднятый при загрузке из XML или из списка схем,
        /// делает схему выбранной на её входе.
        /// </summary>
        [XmlAttribute]
        public bool IsSelectedScheme
        {
            get => isSelectedScheme;
            set
            {
                isSelectedScheme = value;
                DoPropertyChanged(nameof(IsSelectedScheme));
                // The setter forwards only a true value, and only when the input does not already
                // point at this scheme, which stops the input's setter from bouncing back here
                // endlessly. Setting false does not clear the input's selection.
                if (isSelectedScheme && Parent is HeatInputModel input && input.SelectedMeasurementScheme != this)
                    input.SelectedMeasurementScheme = this;
            }
        }

        [XmlElement]
        [XmlAllowNull]
        public SettingsMeasurementSchemeModel SettingsMeasurementScheme { get; set; }

        /// <summary>
        /// The sender is expected to be a PipelineConfigurationModel. Only a configuration turning
        /// selected moves the selection; deselection events are ignored.
        /// </summary>
        private void PipelineConfiguration_SelectedChanged(object sender, EventArgs e)
        {
            var configuration = sender as PipelineConfigurationModel;
            if (configuration.IsSelected == true)
                SelectedPipelineConfiguration = configuration;
        }

        public void CopyTo(MeasurementSchemeModel target)
        {
            target.IsSelectedScheme = IsSelectedScheme;

            // Configurations are matched by position, and the loop runs over the target's length,
            // so the source needs at least as many entries as the target.
            if (PipelineConfigurations != null && target.PipelineConfigurations != null)
            {
                for (int i = 0; i < target.PipelineConfigurations.Length; i++)
                    PipelineConfigurations[i].CopyTo(target.PipelineConfigurations[i]);

                // The selection is mapped by index. For example, if the source's selected item is
                // its second configuration (index 1), the target selects its own index 1. A null
                // or foreign selection gives -1, and the target's selection then stays as it was.
                int selected = Array.IndexOf(PipelineConfigurations, SelectedPipelineConfiguration);
                if (selected >= 0)
                    target.SelectedPipelineConfiguration = target.PipelineConfigurations[selected];
            }

            if (SettingsMeasurementScheme != null && target.SettingsMeasurementScheme != null)
                SettingsMeasurementScheme.CopyTo(target.SettingsMeasurementScheme);
        }
    }
}
