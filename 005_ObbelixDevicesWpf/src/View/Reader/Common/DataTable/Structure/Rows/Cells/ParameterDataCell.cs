/*
 * Cell holding one parameter's value for a row, with display text formatted by that parameter's
 * format and a state that Clear resets.
 */
using Obbelix.Devices.Wpf.Value;
using Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Header.Columns;

namespace Obbelix.Devices.Wpf.View.Reader.Common.DataTable.Structure.Rows.Cells
{
    internal class ParameterDataCell : BaseCell<ParameterColumn>
    {
        public ParameterDataCell(ParameterColumn column) : base(column)
        {
        }

        public Param.ParamDataInfo Parameter => Column.ParamDataInfo;

        /// <summary>
        /// Shows the placeholder "н/д" when there is no value.
        /// </summary>
        public string Text => !Data.HasValue ? "н/д" : Parameter.Format.ToString(Data.Value);

        private Value.ValueData? data;

        public ValueData? Data
        {
            get => data;
            set
            {
                // Text depends on Data, so its notification is raised too, but only when Set
                // reports an actual change.
                if (Set(ref data, value)) 
                    DoPropertyChanged(nameof(Text));
            }
        }

        private CellState state;

        public CellState State
        {
            get => state;
            set => Set(ref state, value);
        }

        public void Clear()
        {
            Data = null;
            State = CellState.None;
        }
    }
}
