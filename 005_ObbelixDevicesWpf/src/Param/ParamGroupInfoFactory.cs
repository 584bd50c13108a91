/*
 * Builds a parameter group from the factory's id text and name, then, after the base finishing
 * step, attaches the children that CreateChilds produces.
 */
using Obbelix.Helpers.Model;
using System.Linq;

namespace Obbelix.Devices.Wpf.Param
{
    /// <summary>Фабрика информации о группе параметров опрашиваемого контроллера.</summary>
    public sealed class ParamGroupInfoFactory : ParamBaseInfoFactory<ParamGroupInfo>
    {
        protected override ParamBaseInfo BuildInternal()
        {
            return new ParamGroupInfo(IdText, Name);
        }

        protected override void BuildFinally(ParamBaseInfo obj)
        {
            base.BuildFinally(obj);
            // построить дочерние
            ((ParamGroupInfo)obj).AddChilds(CreateChilds().ToArray());
        }
    }
}
