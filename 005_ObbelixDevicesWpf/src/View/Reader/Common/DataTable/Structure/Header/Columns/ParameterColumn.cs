/*
 * Header column for one parameter; its starting width is the parameter's table column width passed
 * through ScaleHelper.
 */
using System;
using Obbelix.Devices.Wpf.Param;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns {
    internal class ParameterColumn : BaseColumn {
        public ParameterColumn(ParamDataInfo paramDataInfo, GroupColumn parentGroup = null) : base(GetParameterWidth(paramDataInfo), parentGroup) {
            ParamDataInfo = paramDataInfo;
        }

        public ParamDataInfo ParamDataInfo { get; }

        private static double GetParameterWidth(ParamDataInfo paramDataInfo) {
            // Runs while the base constructor's argument is evaluated, so a missing info, visual
            // info or column width throws before any base setup.
            if (paramDataInfo?.VisualInfo?.TableColumnWidth == null) { throw new ArgumentNullException("paramDataInfo"); }

            return ScaleHelper.GetParameterWidth(paramDataInfo.VisualInfo.TableColumnWidth);
        }
    }
}
