/*
 * Describes a leaf parameter of a controller, carrying its group, data format, unit and display
 * settings, none of which may be null, and derives a path-like full name from its ancestors.
 * CustomParamDataInfoFactory builds such a parameter through the BuildDataInfo hook and then runs
 * each attached ParamKindInfoFactory against it, so the kind descriptions point back at the
 * freshly built parameter. ParamDataInfoFactory is the concrete hook that passes the factory's
 * settings to the constructor.
 */
using System;
using System.Collections.Generic;
using Obbelix.Helpers.Model;
using Obbelix.Devices.Wpf.Value;
using System.Linq;

namespace Obbelix.Devices.Wpf.Param
{
    /// <summary>Информация о конкретном измеряемом или задаваемом в контроллере параметре.</summary>
    public class ParamDataInfo : ParamBaseInfo
    {
        internal ParamDataInfo(string id, string name, ValueGroup group, ValueFormat format, ValueUnit unit, ParamVisualInfo visualInfo)
            : base(id, name)
        {
            if (group == null) throw new ArgumentNullException("group");
            if (format == null) throw new ArgumentNullException("format");
            if (unit == null) throw new ArgumentNullException("unit");
            if (visualInfo == null) throw new ArgumentNullException("visualInfo");
            Unit = unit;
            Group = group;
            Format = format;
            VisualInfo = visualInfo;
        }

        /// <summary>Группа параметров.</summary>
        public ValueGroup Group { get; private set; }

        /// <summary>Формат данных параметра.</summary>
        public ValueFormat Format { get; private set; }

        /// <summary>Единица измерения параметра.</summary>
        public ValueUnit Unit { get; private set; }

        /// <summary>Описание визуализации параметра.</summary>
        public ParamVisualInfo VisualInfo { get; private set; }

        /// <summary>Полное название.</summary>
        public string FullName
        {
            get
            {
                // The names from TreeNodeHelper.GetParents are joined with backslashes, and a
                // colon separates them from the own name. If GetParents yields the single name
                // Котёл and Name is T, the result is Котёл:T; an empty sequence gives just T.
                string result = String.Join("\\", TreeNodeHelper.GetParents<ParamBaseInfo>(this).Select(p => p.Name));
                if (result.Length > 0) result += ":";
                return result + Name;
            }
        }

        /// <summary>
        /// The unit prints through ValueUnit.ToString, which returns its name, so a parameter T
        /// with ValueUnit.Empty shows as T [].
        /// </summary>
        public sealed override string ToString()
        {
            return String.Format("{0} [{1}]", Name, Unit);
        }
    }

    /// <summary>Фабрика конкретного измеряемого или задаваемого в контроллере параметра.</summary>
    public abstract class CustomParamDataInfoFactory : ParamBaseInfoFactory<ParamDataInfo>
    {
        protected abstract ParamDataInfo BuildDataInfo();

        protected CustomParamDataInfoFactory()
            : base()
        {
            ParamKinds = new List<ParamKindInfoFactory>();
        }

        /// <summary>
        /// Parent must be set on each kind factory before Build, because ParamKindInfo rejects a
        /// null parent; afterwards the kind factories keep pointing at the last parameter built.
        /// </summary>
        protected sealed override ParamBaseInfo BuildInternal()
        {
            ParamDataInfo result = BuildDataInfo();
            // построить виды параметра
            foreach (ParamKindInfoFactory kindFactory in ParamKinds)
            {
                kindFactory.Parent = result;
                kindFactory.Build();
            }
            return result;
        }

        /// <summary>Группа параметров.</summary>
        public ValueGroup Group { get; set; }

        /// <summary>Формат данных параметра.</summary>
        public ValueFormat Format { get; set; }

        /// <summary>Единица измерения параметра.</summary>
        public ValueUnit Unit { get; set; }

        /// <summary>Описание визуализации параметра.</summary>
        public ParamVisualInfo VisualInfo { get; set; }

        /// <summary>Поддерживаемые виды параметра.</summary>
        public IList<ParamKindInfoFactory> ParamKinds { get; private set; }
    }

    /// <summary>Фабрика конкретного измеряемого или задаваемого в контроллере параметра.</summary>
    public sealed class ParamDataInfoFactory : CustomParamDataInfoFactory
    {
        protected override ParamDataInfo BuildDataInfo()
        {
            // If Group, Format, Unit or VisualInfo is left unset, or Name is empty, construction
            // throws.
            return new ParamDataInfo(IdText, Name, Group, Format, Unit, VisualInfo);
        }
    }
}
