/*
 * Offers a command that sets the parameter to the current time, for writable DateTime parameters
 * only. The time goes through the format's FromValue. If the format rejects it, for example
 * because it is out of range, Value stays unchanged.
 */
using Obbelix.Helpers.Commands;
using System.Windows.Input;
using Obbelix.Devices.Wpf.Value;
using System;

namespace Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels.Types
{
    public sealed class StandardParameterModel
    {
        public StandardParameterModel(ParameterPanelModel parent)
        {
            var format = parent.Info.Format;

            // Computed once, so the command's CanExecute stays fixed for the life of the model.
            IsCanSetNowTime = parent.ValueKind.IsWriteable && format.Type == typeof(DateTime);
            SetNowTimeCommand = new RelayCommand(
                () =>
                {
                    ValueData value;
                    if (format.FromValue(DateTime.Now, out value))
                        parent.Value = value;
                }, () => IsCanSetNowTime);
        }

        public bool IsCanSetNowTime { get; }
        public ICommand SetNowTimeCommand { get; }
    }
}
