/*
 * Parameter source that also exposes a display name and display settings for itself.
 */
using Obbelix.Devices.Wpf.Info.Params;

namespace Obbelix.Devices.Wpf.Tasks
{
    public interface IVisualParamProvider : IParamProvider
    {
        ParamVisualInfo ParamProviderVisualInfo
        {
            get;
        }
        
        string ParamProviderName
        {
            get;
        }
    }
}
