/*
 * A named parameter group that exposes adding child parameters through its base type.
 */
namespace Obbelix.Devices.Wpf.Param
{
    public sealed class ParamGroupInfo : ParamBaseInfo
    {
        public ParamGroupInfo(string id, string name) : base(id, name)
        {
        }

        /// <summary>
        /// Calling through base is required, since an unqualified AddChilds call would recurse into
        /// this method.
        /// </summary>
        public void AddChilds(params ParamBaseInfo[] child) => base.AddChilds(child);
    }
}
