/*
 * View model for one parameter in the configuration view. It starts from the format's new value,
 * brought into range when the format has one. Every write to Value goes through the same pipeline:
 * normalize, reject if the format gives no text, skip if equal, then store and notify. After a
 * change it refreshes the mask and substitution submodels. Besides Standard, at most one editor
 * submodel is created, checked in this order: substitution, then variant, then mask. Appearance
 * reports which one exists.
 */
using Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels.Types;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Helpers.Model.View;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels
{
    public sealed class ParameterPanelModel : BasePanelModel
    {
        /// <summary>
        /// Null when the format has no range. Both the constructor and the Value setter skip
        /// normalization in that case.
        /// </summary>
        private readonly IValueFormatRange formatRange;

        private ValueData currentValue;
        private ParameterPanelState state;

        internal ParameterPanelModel(ParamKindInfo kind, SelectionNodeGroupModel parent = null)
            : base (kind.Parent, new SelectionModel(parent))
        {
            // Format reads Info, which the base constructor set from kind.Parent. kind.Parent must
            // therefore be a ParamDataInfo, or the Info cast fails.
            formatRange = Format as IValueFormatRange;

            ParamKind = kind;
            // currentValue must be set before the submodels are built, because
            // SubstitutionValueParameterModel reads Value in its constructor.
            currentValue = Format.NewData();
            if (formatRange != null)
                currentValue = formatRange.Range.Normalize(formatRange, currentValue);

            Standard = new StandardParameterModel(this);

            if (Info.VisualInfo.IsSubstitutionValue)
                SubstitutionValue = new SubstitutionValueParameterModel(this);

            // A substitution editor excludes the variant and mask editors.
            if (SubstitutionValue != null)
                return;

            var variants = Format as IValueFormatVariants;
            if (variants != null)
            {
                Variant = new VariantParameterModel(variants);
                // A variant editor excludes the mask editor.
                return;
            }

            var masks = Format as IValueFormatMasks;
            if (masks != null)
                Mask = new MaskParameter(this, masks);
        }

        public ParamKindInfo ParamKind { get; private set; }

        public CurrentValueKind ValueKind => (CurrentValueKind)ParamKind.ValueKind;

        public new ParamDataInfo Info { get { return (ParamDataInfo)base.Info; } }
        private ValueFormat Format { get { return Info.Format; } }

        public ValueData Value
        {
            get { return currentValue; }
            set
            {
                if (formatRange != null)
                    value = formatRange.Range.Normalize(formatRange, value);

                // A null text means the format rejects the value. For DateTimeValueFormat this is
                // a value outside its range, and the write is then dropped silently.
                if (Format.ToString(value) == null)
                    return;

                // Equal values raise no notifications. This also keeps mask and substitution
                // callbacks from running again after their own writes.
                if (Format.Equals(currentValue, value))
                    return;

                Set(ref currentValue, value);
                DoPropertyChanged("ValueText");
                Mask?.UpdateFlags();
                // Both submodels recompute their state from the new value.
                SubstitutionValue?.UpdateState();
            }
        }

        public string ValueText
        {
            get
            {
                // Mask formats provide a short summary text instead of the plain format text.
                var masks = Format as IValueFormatMasks;
                if (masks != null)
                    return masks.GetShortTextValue(Value);

                return Format.ToString(Value);
            }
            set
            {
                ValueData parsed;
                // null becomes an empty string because some formats, such as BoolValueFormat, trim
                // their input.
                if (Format.FromString(value ?? string.Empty, out parsed))
                {
                    Value = parsed;
                    return;
                }

                // On a parse failure the notification makes the binding re-read the current text,
                // so the invalid input is discarded.
                DoPropertyChanged("ValueText");
            }
        }

        public ParameterPanelState State
        {
            get { return state; }
            set { Set(ref state, value); }
        }

        /// <summary>
        /// Only one of Variant, Mask and SubstitutionValue can be non-null, so the first match here
        /// is the only one. With none of them, a text editor is used.
        /// </summary>
        public ParameterPanelType Appearance
        {
            get
            {
                if (Variant != null)
                    return ParameterPanelType.Variant;

                if (Mask != null)
                    return ParameterPanelType.Mask;

                if (SubstitutionValue != null)
                    return ParameterPanelType.SubstitutionValue;

                return ParameterPanelType.Text;
            }
        }

        public StandardParameterModel Standard { get; private set; }
        public VariantParameterModel Variant { get; private set; }
        public MaskParameter Mask { get; private set; }
        public SubstitutionValueParameterModel SubstitutionValue { get; private set; }
    }
}
