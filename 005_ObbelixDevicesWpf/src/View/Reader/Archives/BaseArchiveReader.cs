using System;
using System.Collections.Generic;
using Obbelix.Devices.Wpf.Param;
using Obbelix.Devices.Wpf.View.Reader.Common;
using Obbelix.Devices.Wpf.View.Reader.Archives.Components.Selector;


namespace Obbelix.Devices.Wpf.View.Reader.Archives {
    abstract class BaseArchiveReader : BaseReaderViewModel {
        /// <summary>
        /// The parameter set must not be null; the selector is built from the same list.
        /// </summary>
        public BaseArchiveReader(IList<ParamKindInfo> paramSet) {
            if (paramSet == null) { throw new ArgumentNullException("paramSet"); }

            ParamSet = paramSet;
            Selector = new SelectorViewModel(paramSet);
        }

        public IList<ParamKindInfo> ParamSet { get; }
        public SelectorViewModel Selector { get; }
    }
}
