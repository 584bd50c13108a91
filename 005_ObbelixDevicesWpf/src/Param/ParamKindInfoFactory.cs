using Obbelix.Helpers;
using Obbelix.Devices.Wpf.Value;

namespace Obbelix.Devices.Wpf.Param
{
    /// <summary>Фабрика информации о элементе данных параметра опрашиваемого контроллера.</summary>
    public sealed class ParamKindInfoFactory : ObjectFactory<ParamKindInfo>
    {
        /// <summary>Вид данных обеспечиваемый параметром в своей работе. Указанный вид данных может быть расширен.</summary>
        public ValueKind ValueKind { get; set; }

        /// <summary>Параметр-данное.</summary>
        public ParamDataInfo Parent { get; set; }

        /// <summary>
        /// Parent must be set first; the constructor throws on a null parent or kind.
        /// </summary>
        protected override ParamKindInfo BuildInternal()
        {
            return new ParamKindInfo(Parent, ValueKind);
        }
    }
}
