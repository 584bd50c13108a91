using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Param
{
    /// <summary>Фабрика информации о параметрах опрашиваемого контроллера.</summary>
    public abstract class ParamBaseInfoFactory<T> : GuidTreeNodeFactory<ParamBaseInfo>
        where T : ParamBaseInfo
    {
        /// <summary>Название параметра.</summary>
        public string Name { get; set; }

        /// <summary>Последний созданный экземпляр.</summary>
        public new T Instance
        {
            // The double cast compiles for any T; it fails at run time if the base built an object
            // of another type.
            get { return (T)(object)base.Instance; }
        }
    }
}
