/*
 * Declares an abstract GuidTreeNodeFactory base over ParamBaseInfo that carries a settable Name.
 */
namespace Obbelix.Devices.Wpf.Param
{
    using Obbelix.Helpers.Model;
    public abstract class ParamBaseInfoFactory : GuidTreeNodeFactory<ParamBaseInfo>
    {
        string name;
        /// <summary>
        /// Unvalidated; null or empty stays as given.
        /// </summary>
        public string Name { get => name; set => name = value; }
        protected ParamBaseInfoFactory() : base() { }
    }
}
