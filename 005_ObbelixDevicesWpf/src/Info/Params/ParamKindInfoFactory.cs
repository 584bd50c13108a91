/*
 * Builds a ParamKindInfo from the ValueKind and Parent set on this factory; BuildInternal throws
 * if either is still null, which is why CustomParamDataInfoFactory assigns Parent before calling
 * Build.
 */
using Obbelix.Devices.Wpf.Value;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.Info.Params
{
    public sealed class ParamKindInfoFactory : ObjectFactory<ParamKindInfo>
    {
        public ValueKind ValueKind
        {
            get;
            set;
        }
        
        public ParamDataInfo Parent
        {
            get;
            set;
        }
        
        protected override ParamKindInfo BuildInternal()
        {
            return new ParamKindInfo(Parent, ValueKind);
        }
    }
}
