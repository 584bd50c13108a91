/*
 * Builds a five-sheet Excel workbook that reports the settings of a Pulsar heat calculator, taking
 * values from the device model and from the database configurator view model. GenerateReport
 * drives everything. Each sheet is added, given printer settings and then decoration, and only
 * then filled. Cell ranges span columns E to AL and are styled through Fluent() chains. Table rows
 * go through SetRowTable, which gets a flat array alternating a range address and its text.
 * PrintHeatInputs lays out one side-by-side table comparing two heat inputs, starting at a
 * caller-chosen row, and the report places these blocks by fixed row offsets.
 */
using OfficeOpenXml;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Param.Tasks;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.Interactions;
using Obbelix.Protocols;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    public sealed partial class HeatMeterCalcModel : PulsarIotDeviceModel, IPulsarSerialResponsible, IVisualParamProvider
    {
        public sealed partial class DataBaseConfiguratorConsole : InteractionConsole
        {
            /// <summary>
            /// Reads Databases[0] and [1], and HeatInputs[0] and [1] of each database. It also
            /// reads the first six entries of TypeSensorsVolume. Shorter collections make the
            /// indexing fail before the package is returned.
            /// </summary>
            private ExcelPackage GenerateReport(
                View.Pulsar.HeatMeterCalc.DataBaseConfiguratorViewModel dataBase,
                HeatMeterCalcModel deviceModel)
            {
                // The package is returned without being disposed, so the caller owns this
                // IDisposable ExcelPackage and must save and dispose it.
                var package = new ExcelPackage();
                // Worksheets are named "1" to "5" in creation order, and each name matches the
                // last argument passed to SetDecorationSheet for that sheet.
                var wsSettings = package.Workbook.Worksheets.Add("1");
                SetPrinterSettings(wsSettings);

                // Every sheet in the report uses the same 39, 52 and 0.5m arguments; only the
                // final sheet number changes.
                SetDecorationSheet(wsSettings, 39, 52, 0.5m, 1);

                #region ШАПКА

                // The title spans two rows, 2 and 3, and the subtitle below it is merged across
                // the same E to AL width.
                wsSettings.Cells["E2:AL3"]
                    .Fluent()
                    .Header("Настроечные параметры", 14);

                wsSettings.Cells["E4:AL4"]
                    .Fluent()
                    .Merge()
                    .Size(12)
                    .Value("ОТЧЕТ О НАСТРОЙКАХ ТЕПЛОВЫЧЕСЛИТЕЛЯ ПУЛЬСАР");

                // Rows 5 to 8 form a two-column block: labels are merged over E:O and their values
                // over P:AL on the same row.
                wsSettings.Cells["E5:O5"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value("Название");

                wsSettings.Cells["E6:O6"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value("Версия ПО");

                wsSettings.Cells["E7:O7"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value("Название в ПК Пульсар");

                wsSettings.Cells["E8:O8"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value("Дата формирования");

                wsSettings.Cells["P5:AL5"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value(deviceModel.FriendlyName);

                wsSettings.Cells["P6:AL6"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value(deviceModel.Version);

                wsSettings.Cells["P7:AL7"]
                   .Fluent()
                   .Merge()
                   .HorizontalLeft()
                   .Value(deviceModel.FriendlyComplexName);

                // Uses local time at the moment of generation. In this custom format ':' is the
                // culture's time separator, while '.' is written literally.
                wsSettings.Cells["P8:AL8"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value(DateTime.Now.ToString("dd.MM.yy HH:mm:ss"));

                // These merged blocks are left-top aligned, so each label sits in the corner and
                // the rest of the block (rows 10–12 and 13–14) stays empty.
                wsSettings.Cells["E10:AL12"]
                    .Fluent()
                    .Merge()
                    .SetAlignment(
                        OfficeOpenXml.Style.ExcelHorizontalAlignment.Left,
                        OfficeOpenXml.Style.ExcelVerticalAlignment.Top)
                    .Value("Объект:");

                wsSettings.Cells["E13:AL14"]
                    .Fluent()
                    .Merge()
                    .SetAlignment(
                        OfficeOpenXml.Style.ExcelHorizontalAlignment.Left,
                        OfficeOpenXml.Style.ExcelVerticalAlignment.Top)
                    .Value("Адрес:");

                #endregion

                #region СИСТЕМНЫЕ НАСТРОЙКИ

                // The system settings table starts with its header on row 17 and column headings
                // on row 18. Data rows follow from 19 to 34, one setting per row, with names in
                // E:M and values in N:AL.
                wsSettings.Cells["E17:AL17"]
                    .Fluent()
                    .Header("Системные настройки", 11)
                    .HorizontalLeft();

                wsSettings.Cells["E18:M18"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value("Параметры")
                    .BorderAround(OfficeOpenXml.Style.ExcelBorderStyle.Thin);

                wsSettings.Cells["N18:AL18"]
                    .Fluent()
                    .Merge()
                    .Center()
                    .Value("Описание")
                    .BorderAround(OfficeOpenXml.Style.ExcelBorderStyle.Thin);

                // Each array holds a range and text, then another range and text, so a row is
                // written as label and value.
                SetRowTable(wsSettings, new string[] { "E19:M19", "Сетевой адрес", "N19:AL19", deviceModel.Address.ToString() });
                SetRowTable(wsSettings, new string[] { "E20:M20", "КС Общая", "N20:AL20", deviceModel.ChecksumCommon.ToString() });
                SetRowTable(wsSettings, new string[] { "E21:M21", "КС БД1", "N21:AL21", deviceModel.ChecksumDB1.ToString() });
                SetRowTable(wsSettings, new string[] { "E22:M22", "КС БД2", "N22:AL22", deviceModel.ChecksumDB2.ToString() });
                SetRowTable(wsSettings, new string[] { "E23:M23", "Напряжение батареи", "N23:AL23", deviceModel.BattaryVoltage.ToString() });
                // Six sensor rows, 24 to 29, map indices 0 to 5 of TypeSensorsVolume to enum
                // display names.
                SetRowTable(wsSettings, new string[] { "E24:M24", "Тип датчика давления 1", "N24:AL24", EnumHelper<HeatMeterCalcDriver.TypeVolumeSensor>.FriendlyName(deviceModel.TypeSensorsVolume[0]) });
                SetRowTable(wsSettings, new string[] { "E25:M25", "Тип датчика давления 2", "N25:AL25", EnumHelper<HeatMeterCalcDriver.TypeVolumeSensor>.FriendlyName(deviceModel.TypeSensorsVolume[1]) });
                SetRowTable(wsSettings, new string[] { "E26:M26", "Тип датчика давления 3", "N26:AL26", EnumHelper<HeatMeterCalcDriver.TypeVolumeSensor>.FriendlyName(deviceModel.TypeSensorsVolume[2]) });
                SetRowTable(wsSettings, new string[] { "E27:M27", "Тип датчика давления 4", "N27:AL27", EnumHelper<HeatMeterCalcDriver.TypeVolumeSensor>.FriendlyName(deviceModel.TypeSensorsVolume[3]) });
                SetRowTable(wsSettings, new string[] { "E28:M28", "Тип датчика давления 5", "N28:AL28", EnumHelper<HeatMeterCalcDriver.TypeVolumeSensor>.FriendlyName(deviceModel.TypeSensorsVolume[4]) });
                SetRowTable(wsSettings, new string[] { "E29:M29", "Тип датчика давления 6", "N29:AL29", EnumHelper<HeatMeterCalcDriver.TypeVolumeSensor>.FriendlyName(deviceModel.TypeSensorsVolume[5]) });
                // If the unit has no display name, the cell gets an empty string instead of null.
                SetRowTable(wsSettings, new string[] { "E30:M30", "Ед. изм. E", "N30:AL30", deviceModel.EnergyUnit.FriendlyName() ?? "" });
                SetRowTable(wsSettings, new string[] { "E31:M31", "Ед. изм. P", "N31:AL31", deviceModel.PressureUnit.FriendlyName() ?? "" });

                // The later flag wins. Auto alone gives "Авто", and the first-database flag
                // replaces it with "БД1". The second-database flag replaces either with "БД2", so
                // if both flags are set the result is "БД2". If nothing is set, the cell stays
                // empty.
                string s = dataBase.UseSelector.IsAutoMode ? "Авто" : string.Empty;

                if (dataBase.UseSelector.IsActivateFirstDataBase)
                {
                    s = "БД1";
                }

                if (dataBase.UseSelector.IsActivateSecondDataBase)
                {
                    s = "БД2";
                }

                SetRowTable(wsSettings, new string[] { "E32:M32", "Исп. БД", "N32:AL32", s });
                // The "d.MM HH:mm" format omits the year, so a date such as 5 March at 14:07
                // prints as "5.03 14:07".
                SetRowTable(wsSettings, new string[] { "E33:M33", "Дата активации БД1", "N33:AL33", dataBase.Databases[0].DateActivate.ToString("d.MM HH:mm") });
                SetRowTable(wsSettings, new string[] { "E34:M34", "Дата активации БД2", "N34:AL34", dataBase.Databases[1].DateActivate.ToString("d.MM HH:mm") });

                #endregion

                #region БД 1

                // Sheet 2 holds the BD1 common table at rows 2–18, followed by the TV1 and TV2
                // measurement-scheme blocks at rows 20 and 31.
                var wsDataBase1 = package.Workbook.Worksheets.Add("2");
                SetPrinterSettings(wsDataBase1);

                SetDecorationSheet(wsDataBase1, 39, 52, 0.5m, 2);

                var heatInputBase1 = dataBase.Databases[0];
                var ti1bd1 = heatInputBase1.HeatInputs[0];
                var ti2bd1 = heatInputBase1.HeatInputs[1];

                PrintHeatInputs(wsDataBase1, "Общие БД1", 2, ti1bd1, ti2bd1);
                PrintSettingsSchem(wsDataBase1, "БД1/ТВ1 Настройки СИ»", 20, ti1bd1);
                PrintSettingsSchem(wsDataBase1, "БД1/ТВ2 Настройки СИ»", 31, ti2bd1);

                // Sheet 3 is shared by both databases: it holds the BD1 pipe sensors from row 2,
                // then the BD2 common table and the BD2/TV1 scheme.
                var wsDataBase1Piplines = package.Workbook.Worksheets.Add("3");
                SetPrinterSettings(wsDataBase1Piplines);

                SetDecorationSheet(wsDataBase1Piplines, 39, 52, 0.5m, 3);

                PrintPipeSettings(wsDataBase1Piplines, "БД1/Датчики труб", 2, ti1bd1, ti2bd1);

                #endregion

                #region БД2

                var heatInputBase2 = dataBase.Databases[1];
                var ti1bd2 = heatInputBase2.HeatInputs[0];
                var ti2bd2 = heatInputBase2.HeatInputs[1];

                // Row 19 follows from the fixed height of PrintHeatInputs, which spans startRow to
                // startRow + 16. Here that covers rows 19 to 35, leaving row 36 blank before the
                // block at 37.
                PrintHeatInputs(wsDataBase1Piplines, "Общие БД2", 19, ti1bd2, ti2bd2);

                // Sheet 4 is added before anything is written to it. Sheet order in the workbook
                // follows the Add calls, not the order in which content is written.
                var wsDataBase2 = package.Workbook.Worksheets.Add("4");
                SetPrinterSettings(wsDataBase2);

                SetDecorationSheet(wsDataBase2, 39, 52, 0.5m, 4);

                // The BD2/TV1 block goes on sheet 3 at row 37, and the BD2/TV2 block opens sheet 4
                // at row 2. That splits one database across two sheets.
                PrintSettingsSchem(wsDataBase1Piplines, "БД2/ТВ1 Настройки СИ»", 37, ti1bd2);
                PrintSettingsSchem(wsDataBase2, "БД2/ТВ2 Настройки СИ»", 2, ti2bd2);

                PrintPipeSettings(wsDataBase2, "БД2/Датчики труб", 13, ti1bd2, ti2bd2);

                #endregion

                #region ИМП ВХОДЫ
                // Sheet 5 holds the impulse inputs from row 2 and the sensors from row 11.
                var wsImpulse = package.Workbook.Worksheets.Add("5");
                SetPrinterSettings(wsImpulse);
                SetDecorationSheet(wsImpulse, 39, 52, 0.5m, 5);

                PrintImpulseInputs(wsImpulse, "Импульсные входы»", 2, dataBase.ImpulseInputs);

                PrintSensors(wsImpulse, "Датчика»", 11, dataBase.Sensors);

                #endregion

                return package;
            }

            /// <summary>
            /// Writes a header row and two rows of column headings, then fourteen data rows that
            /// give each parameter for heatInput1 (M:Y) and heatInput2 (Z:AL). With startRow 2 the
            /// header is row 2, the headings are rows 3–4 and the data rows are 5–18. Callers rely
            /// on this fixed height to place the next block.
            /// </summary>
            private void PrintHeatInputs(
                ExcelWorksheet ws,
                string header,
                int startRow,
                View.Pulsar.HeatMeterCalc.Model.HeatInputModel heatInput1,
                View.Pulsar.HeatMeterCalc.Model.HeatInputModel heatInput2)
            {
                int row = startRow;

                ws.Cells[$"E{row}:AL{row}"]
                    .Fluent()
                    .Header(header, 11)
                    .HorizontalLeft();

                row++;

                // "Параметры" is merged over two rows so it lines up with both the "Описание" row
                // and the per-input sub-heading row below it.
                ws.Cells[$"E{row}:L{row + 1}"]
                    .Fluent()
                    .Merge()
                    .HorizontalLeft()
                    .Value("Параметры")
                    .BorderAround(OfficeOpenXml.Style.ExcelBorderStyle.Thin);

                ws.Cells[$"M{row}:AL{row}"]
                    .Fluent()
                    .Merge()
                    .Center()
                    .Value("Описание")
                    .BorderAround(OfficeOpenXml.Style.ExcelBorderStyle.Thin);

                // These sub-headings split M:AL into M:Y and Z:AL, and every data row below uses
                // the same split.
                ws.Cells[$"M{row + 1}:Y{row + 1}"]
                    .Fluent()
                    .Merge()
                    .Center()
                    .Value("Тепловой ввод 1")
                    .BorderAround(OfficeOpenXml.Style.ExcelBorderStyle.Thin);

                ws.Cells[$"Z{row + 1}:AL{row + 1}"]
                   .Fluent()
                   .Merge()
                   .Center()
                   .Value("Тепловой ввод 2")
                   .BorderAround(OfficeOpenXml.Style.ExcelBorderStyle.Thin);

                // Skips both heading rows, so the first data row is startRow + 3.
                row += 2;

                SetRowTable(ws,
                    new[] { $"E{row}:L{row}", "Исп. ТВ", $"M{row}:Y{row}", LocolizeYesNo(heatInput1.IsUse), $"Z{row}:AL{row}", LocolizeYesNo(heatInput2.IsUse) });
                row++;

                // Both inputs must have a SelectedMeasurementScheme, and for КТЗ and ФРТ also its
                // SelectedPipelineConfiguration; the whole row is built before SetRowTable runs.
                SetRowTable(ws,
                     new[] { $"E{row}:L{row}", "СИ", $"M{row}:Y{row}", heatInput1.SelectedMeasurementScheme.DriverValue.ToString(), $"Z{row}:AL{row}", heatInput2.SelectedMeasurementScheme.DriverValue.ToString() });
                row++;

                // КТЗ and ФРТ both come from the same pipeline configuration, through two
                // different localizing helpers.
                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "КТЗ", $"M{row}:Y{row}", LocolizePipelineConfigurationModel(heatInput1.SelectedMeasurementScheme.SelectedPipelineConfiguration), $"Z{row}:AL{row}", LocolizePipelineConfigurationModel(heatInput2.SelectedMeasurementScheme.SelectedPipelineConfiguration) });
                row++;

                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "ФРТ", $"M{row}:Y{row}", LocolizeHeatCalculationFormula(heatInput1.SelectedMeasurementScheme.SelectedPipelineConfiguration), $"Z{row}:AL{row}", LocolizeHeatCalculationFormula(heatInput2.SelectedMeasurementScheme.SelectedPipelineConfiguration) });
                row++;
                // The remaining rows take their values from the additional parameters of each
                // input. The first four write the stored Value as is, and the control options are
                // shown by their enum display names.
                var ap1 = heatInput1.AdditionalParameter;
                var ap2 = heatInput2.AdditionalParameter;

                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "Тхв", $"M{row}:Y{row}", ap1.ContractualColdWaterTemperature.Value, $"Z{row}:AL{row}", ap2.ContractualColdWaterTemperature.Value });
                row++;

                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "Рхв", $"M{row}:Y{row}", ap1.ContractualColdWaterPressure.Value, $"Z{row}:AL{row}", ap2.ContractualColdWaterPressure.Value });
                row++;
                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "ΔTmin", $"M{row}:Y{row}", ap1.MinimumTemperatureDifference.Value, $"Z{row}:AL{row}", ap2.MinimumTemperatureDifference.Value });
                row++;

                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "ΔMmax", $"M{row}:Y{row}", ap1.MaximumMassDifference.Value, $"Z{row}:AL{row}", ap2.MaximumMassDifference.Value });
                row++;
                // Each OK row maps an enum Value to its display name through EnumHelper, using the
                // enum type specific to that row.
                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "OK:G", $"M{row}:Y{row}", EnumHelper<HeatMeterCalcDriver.VolumeControlOption>.FriendlyName(ap1.VolumeControlOption.Value), $"Z{row}:AL{row}", EnumHelper<HeatMeterCalcDriver.VolumeControlOption>.FriendlyName(ap2.VolumeControlOption.Value) });
                row++;

                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "OK:T", $"M{row}:Y{row}", EnumHelper<HeatMeterCalcDriver.TemperatureControlOption>.FriendlyName(ap1.TemperatureControlOption.Value), $"Z{row}:AL{row}", EnumHelper<HeatMeterCalcDriver.TemperatureControlOption>.FriendlyName(ap2.TemperatureControlOption.Value) });
                row++;
                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "OK:ΔT", $"M{row}:Y{row}", EnumHelper<HeatMeterCalcDriver.TemperatureDifferenceControlOption>.FriendlyName(ap1.TemperatureDifferenceControlOption.Value), $"Z{row}:AL{row}", EnumHelper<HeatMeterCalcDriver.TemperatureDifferenceControlOption>.FriendlyName(ap2.TemperatureDifferenceControlOption.Value) });
                row++;

                SetRowTable(ws,
                    new[] { $"E{row}:L{row}", "OK:ΔM", $"M{row}:Y{row}", EnumHelper<HeatMeterCalcDriver.MassDifferenceControlOption>.FriendlyName(ap1.MassDifferenceControlOption.Value), $"Z{row}:AL{row}", EnumHelper<HeatMeterCalcDriver.MassDifferenceControlOption>.FriendlyName(ap2.MassDifferenceControlOption.Value) });
                row++;

                SetRowTable(ws,
                   new[] { $"E{row}:L{row}", "OK:E", $"M{row}:Y{row}", EnumHelper<HeatMeterCalcDriver.ThermalEnergyMonitoringOption>.FriendlyName(ap1.ThermalEnergyMonitoringOption.Value), $"Z{row}:AL{row}", EnumHelper<HeatMeterCalcDriver.ThermalEnergyMonitoringOption>.FriendlyName(ap2.ThermalEnergyMonitoringOption.Value) });
                row++;

                // The fourteenth and last data row lands at startRow + 16. No increment follows
                // it, so row ends on the block's last used row.
                SetRowTable(ws,
                    new[] { $"E{row}:L{row}", "AT", $"M{row}:Y{row}", EnumHelper<HeatMeterCalcDriver.ValueArchivedTemperature>.FriendlyName(ap1.ValueArchivedTemperature.Value), $"Z{row}:AL{row}", EnumHelper<HeatMeterCalcDriver.ValueArchivedTemperature>.FriendlyName(ap2.ValueArchivedTemperature.Value) });
            }

        }


    }
}
