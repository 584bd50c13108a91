/*
 * A modal dialog that lists failed parameter writes, grouped by parameter provider, and asks
 * whether to try again. TryAgainCommand closes it with true and CancelCommand closes it with
 * false. Show builds the dialog, shows it and returns that result. The content's DataContext is
 * the dialog itself, so its bindings reach Errors and both commands. WriteParameterModel pairs a
 * parameter panel with the DeviceException from its failed write.
 */
using Obbelix.Devices.Drivers;
using Obbelix.Devices.Wpf.View.Config.Models.ParameterPanelModels;
using Obbelix.Devices.Wpf.Param.Tasks;
using System.Collections.Generic;
using Obbelix.Helpers.Commands;
using Obbelix.Wpf.Themes.Controls.Dialogs.Base;
using System;

namespace Obbelix.Devices.Wpf.View.Config.Models.ErrorWriteDialog
{
    class ErrorDialog : Dialog<bool>
    {
        public ErrorDialog(Dictionary<IParamProvider, List<WriteParameterModel>> errors)
        {
            Errors = errors ?? throw new ArgumentNullException(nameof(errors));
            Title = "Ошибка записи";

            TryAgainCommand = new RelayCommand(
                () => Close(true));

            CancelCommand = new RelayCommand(
                () => Close(false));

            _window.Content = new ErrorDialogContent
            {
                DataContext = this
            };
        }

        public Dictionary<IParamProvider, List<WriteParameterModel>> Errors { get; }

        public RelayCommand TryAgainCommand { get; }
        public RelayCommand CancelCommand { get; }

        /// <summary>
        /// Hides the base Show with a static overload that takes the error map and returns the
        /// dialog result.
        /// </summary>
        public static new bool Show(Dictionary<IParamProvider, List<WriteParameterModel>> errors)
            => new ErrorDialog(errors).ShowDialog();

    }

    class WriteParameterModel
    {
        public WriteParameterModel(ParameterPanelModel parameterPanel)
        {
            Parameter = parameterPanel;
        }

        public ParameterPanelModel Parameter { get; }

        /// <summary>
        /// Settable, so the exception can be attached after the model is created.
        /// </summary>
        public DeviceException Exception { get; set; }
    }
}
