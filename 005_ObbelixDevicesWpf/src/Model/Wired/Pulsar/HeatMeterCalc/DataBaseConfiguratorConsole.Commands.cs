/*
 * Configures the heat calculator's databases. The constructor builds the view model around the
 * owning HeatMeterCalcModel and binds each view command to a handler: save and open an XML file,
 * reset to new-database settings, export an Excel report, cancel the running job, and read or
 * write the device asynchronously. The file and report handlers use the model's serial number for
 * default file names. They show a message on failure and do nothing when the dialog is cancelled.
 * SetFooterSheetNumber and SetSideParameter draw fixed parts of the report sheet.
 */
using System;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    public sealed partial class HeatMeterCalcModel
    {
        public sealed partial class DataBaseConfiguratorConsole
        {
            /// <summary>
            /// The owning calculator model, which supplies the serial number and pressure unit.
            /// </summary>
            private readonly HeatMeterCalcModel model;

            /// <summary>
            /// The configurator works on the databases shown in the view: they are read from and
            /// written to the device, saved to and opened from an XML file, and printed as an Excel
            /// report.
            /// </summary>
            public DataBaseConfiguratorConsole(IInteractionFactory sourceFactory, HeatMeterCalcModel model)
                : base(sourceFactory, new IconicHeader("Конфигуратор баз данных", "Device.Pulsar.HeatCalc.DataBase"))
            {
                // A null model throws here, before the view model or view exists.
                this.model = model ?? throw new ArgumentNullException(nameof(model));

                // The pressure unit is taken once and passed to the view model; ResetDataBase
                // reads model.PressureUnit again for each database it resets.
                viewModel = new DataBaseConfiguratorViewModel(model, model.PressureUnit);
                viewModel.SaveCommand = new RelayCommand(SaveDataBase);
                viewModel.OpenCommand = new RelayCommand(OpenDataBase);
                viewModel.GenerateReport = new RelayCommand(SaveReport);
                viewModel.ResetCommand = new RelayCommand(ResetDataBase);
                // Both cancel commands do the same thing: they clear viewModel.TaskJob.
                viewModel.CancelReadingCommand = new RelayCommand(() => viewModel.TaskJob = null);
                viewModel.CancelWritingCommand = new RelayCommand(() => viewModel.TaskJob = null);
                viewModel.ReadCommand = new AsyncCommand(ReadDevice);
                viewModel.WriteCommand = new AsyncCommand(WriteDevice);

                // The view is created last, so its DataContext is a view model whose commands are
                // already all set.
                view = new DataBaseConfiguratorView { DataContext = viewModel };
            }

            private void SaveDataBase()
            {
                // The default name is the serial number padded to eight digits, for example
                // "00001234.xml". A null path means the dialog was cancelled, and nothing is
                // written or reported.
                string path = AppHelper.ShowSaveFileDialog(DIALOG_FILTER_SAVE_BD, $"{model.SerialNumber:D8}.xml");
                if (path == null)
                {
                    return;
                }

                // SaveToXmlFile signals failure by returning false.
                if (!viewModel.SaveToXmlFile(path))
                {
                    AppHelper.ShowMessage("Не удалось сохранить файл базы данных!", true);
                }
            }

            private void OpenDataBase()
            {
                string path = AppHelper.ShowOpenFileDialog(DIALOG_FILTER_SAVE_BD);
                if (path == null)
                {
                    return;
                }

                // LoadFromXmlFile signals failure by returning null.
                if (viewModel.LoadFromXmlFile(path) == null)
                {
                    AppHelper.ShowMessage("Не удалось открыть файл базы данных!", true);
                }
            }

            /// <summary>
            /// Both databases get back the settings of a new database (the activation date of now).
            /// </summary>
            private void ResetDataBase()
            {
                foreach (var database in viewModel.Databases)
                {
                    // A fresh DatabaseModel with the same name and pressure unit is copied onto
                    // each existing database, so the objects the view is bound to stay the same
                    // instances.
                    new DatabaseModel(database.Name, model.PressureUnit).CopyTo(database);
                }
            }

            private void SaveReport()
            {
                string path = AppHelper.ShowSaveFileDialog(DIALOG_FILTER_SAVE_REPORT, $"Отчёт {model.SerialNumber:D8}.xlsx");
                if (path == null)
                {
                    return;
                }

                try
                {
                    // The using block disposes the package even if SaveAs throws. The catch covers
                    // failures both in building the report and in writing the file.
                    using (ExcelPackage package = GenerateReport(viewModel, model))
                    {
                        package.SaveAs(new FileInfo(path));
                    }
                    Log.Message("Отчёт о настройках сохранён в «{0}»", LoggerLevel.Success, path);
                }
                catch (Exception ex)
                {
                    Log.Message("Не удалось сохранить отчёт: {0}", LoggerLevel.Error, ex.Message);
                    AppHelper.ShowMessage("Не удалось сохранить файл отчёта!", true);
                }
            }

            /// <summary>
            /// The sheet-number box at the right end of the title block, rows 50–52.
            /// </summary>
            private static void SetFooterSheetNumber(ExcelWorksheet ws1, int numberSheet)
            {
                // The caption goes in AK50:AM50 and the number in the merged block AK51:AM52 below
                // it.
                ws1.Cells["AK50:AM50"].Fluent().Merge().BorderAround(ExcelBorderStyle.MediumDashDotDot).Center().Value("Лист");
                ws1.Cells["AK51:AM52"].Fluent().Merge().BorderAround(ExcelBorderStyle.MediumDashDotDot).Center().Value(numberSheet);
            }

            /// <summary>
            /// One box of the left approval strip: rowCount rows of one column from startRow, with
            /// the caption turned by angle degrees.
            /// </summary>
            private static void SetSideParameter(ExcelWorksheet ws1, string column, int startRow, int rowCount, string value, int angle)
            {
                // The range runs from startRow to startRow + rowCount - 1 in one column; for
                // example, column "A", startRow 10 and rowCount 5 give "A10:A14", and rowCount 1
                // gives a single cell.
                ws1.Cells[$"{column}{startRow}:{column}{startRow + rowCount - 1}"].Fluent()
                    .Merge()
                    .BorderAround(ExcelBorderStyle.MediumDashDotDot)
                    .Center()
                    .Rotate(angle)
                    .Value(value);
            }
        }
    }
}
