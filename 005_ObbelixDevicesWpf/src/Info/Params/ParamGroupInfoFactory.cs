/*
 * Builds a group node, then after the base finishing step attaches the nodes from CreateChilds; a
 * null or duplicate child makes AddChilds throw.
 */
using System.Linq;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Info.Params
{
    public sealed class ParamGroupInfoFactory : ParamBaseInfoFactory
    {
        protected override ParamBaseInfo BuildInternal()
        {
            return new ParamGroupInfo(IdText, Name);
        }

        protected override void BuildFinally(ParamBaseInfo obj)
        {
            base.BuildFinally(obj);
            ((ParamGroupInfo)obj).AddChilds(CreateChilds().ToArray());
        }
    }
}
