/*
 * Concrete data factory that passes the factory's id text, name and descriptors straight to the
 * ParamDataInfo constructor.
 */
namespace Obbelix.Devices.Wpf.Info.Params
{
    public sealed class ParamDataInfoFactory : CustomParamDataInfoFactory
    {
        protected override ParamDataInfo BuildDataInfo()
        {
            return new ParamDataInfo(IdText, Name, Group, Format, Unit, VisualInfo);
        }
    }
}
