/*
 * Base for the panel view models: it requires parameter info and a selection model, and every
 * panel starts unselected.
 */
using System;
using Obbelix.Helpers.Model.View;
using Obbelix.Devices.Wpf.View.Internal;
using Obbelix.Devices.Wpf.Param;

namespace Obbelix.Devices.Wpf.View.Config.Models
{
    public abstract class BasePanelModel : BaseViewModel
    {
        protected BasePanelModel(ParamBaseInfo info, SelectionModel selection)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            Info = info;
            Selection = selection ?? throw new ArgumentNullException("selection");
            // Resets the shared selection model, so a panel never starts out selected.
            Selection.IsSelected = false;
        }

        public ParamBaseInfo Info { get; }
        public SelectionModel Selection { get; }
    }
}
