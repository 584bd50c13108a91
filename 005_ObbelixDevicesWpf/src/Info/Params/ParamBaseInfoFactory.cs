/*
 * Common base for factories of parameter tree nodes, adding a Name that the concrete factories
 * pass to the node they build.
 */
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Info.Params
{
    public abstract class ParamBaseInfoFactory : GuidTreeNodeFactory<ParamBaseInfo>
    {
        protected ParamBaseInfoFactory()
        {
            
        }
        
        public string Name
        {
            get;
            set;
        }
    }
}
