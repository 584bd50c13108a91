/*
 * Names the kinds of parameter panel; Text is 0 and thus the default.
 */
using Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels.Types;

namespace Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels.Types
{
    public enum ParameterPanelType
    {
        Text,
        Variant,
        Mask,
        SubstitutionValue
    }
}
