/*
 * Group node of the tree whose only addition is a public AddChilds, which lets group factories
 * attach child nodes.
 */
namespace Obbelix.Devices.Wpf.Info.Params
{
    public sealed class ParamGroupInfo : ParamBaseInfo
    {
        public ParamGroupInfo(string id, string name)
            : base(id, name)
        {
            
        }

        public void AddChilds(params ParamBaseInfo[] child)
        {
            base.AddChilds(child);
        }
    }
}
