/*
 * Builds printable Excel report sheets for heat meter settings with the EPPlus worksheet API, as
 * part of a nested console class. Each Print method writes a bold header row at the given start
 * row, then a bordered Parameters/Description grid. Its data rows go through SetRowTable, which
 * merges, centres and frames each cell range and writes its text. The caller chooses the start
 * rows and worksheets; the methods return nothing, so the caller must know how many rows each one
 * fills. SetPrinterSettings and SetDecorationSheet set the A4 page and draw a drawing-style frame
 * with a footer title block and a side stamp strip.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.Model;
using Obbelix.Helpers;
using Obbelix.Helpers.Model.Interactions;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc
{
    public sealed partial class HeatMeterCalcModel : PulsarIotDeviceModel,
        IPulsarSerialResponsible
    {
        public sealed partial class DataBaseConfiguratorConsole : InteractionConsole
        {
            #region HeatInput

            /// <summary>
            /// Writes a 16-row table comparing three pipes of two heat inputs, filling rows
            /// startRow through startRow+15. Each heat input's Pipes list must hold at least three
            /// entries. Numeric settings fall back to an empty string when their Value is null.
            /// Connector cells call FriendlyName() on Value with no such fallback.
            /// </summary>
            private void PrintPipeSettings(ExcelWorksheet ws, string header, int startRow, HeatInputModel heatInput1, HeatInputModel heatInput2)
            {
                // A local cursor is advanced row by row, so the caller's startRow stays fixed and
                // each SetRowTable call lands on the next free line.
                int row = startRow;
                ws.Cells[$"E{row}:AL{row}"].Fluent().Header(header, 11f).HorizontalLeft();
                row++;

                // Заголовки
                ws.Cells[$"E{row}:L{row + 2}"].Fluent().Merge().Center().Value("Параметры").BorderAround(ExcelBorderStyle.Thin);
                // The "Parameters" block spans three rows (E:L) while the right side is split into
                // the Description title, the two input titles and the pipe labels, so the left
                // cell lines up with all three header rows.
                ws.Cells[$"M{row}:AL{row}"].Fluent().Merge().Center().Value("Описание").BorderAround(ExcelBorderStyle.Thin);
                // Heat input 1 takes columns M:Y (13 columns) and heat input 2 takes Z:AL (13
                // columns), so the two halves are equal in width.
                ws.Cells[$"M{row + 1}:Y{row + 1}"].Fluent().Merge().Center().Value("Тепловой ввод 1").BorderAround(ExcelBorderStyle.Thin);
                ws.Cells[$"Z{row + 1}:AL{row + 1}"].Fluent().Merge().Center().Value("Тепловой ввод 2").BorderAround(ExcelBorderStyle.Thin);
                // Advances two rows, not three, because the pipe-label row at startRow+3 still
                // sits beside the merged E:L block. Example: startRow 5 gives header row 5, E6:L8
                // merged, and pipe labels on row 8.
                row += 2;

                // Each 13-column half splits into 4, 4 and 5 columns (M:P, Q:T, U:Y and Z:AC,
                // AD:AG, AH:AL). Every data row below reuses exactly these ranges so the cells
                // stay aligned with these labels.
                SetRowTable(ws, $"M{row}:P{row}", "Труба 1", $"Q{row}:T{row}", "Труба 2", $"U{row}:Y{row}", "Труба 3",
                                $"Z{row}:AC{row}", "Труба 1", $"AD{row}:AG{row}", "Труба 2", $"AH{row}:AL{row}", "Труба 3");
                row++;

                // Датчики объёма
                SetRowTable(ws, $"E{row}:AL{row}", "Настройки датчиков объема для трубопроводов 1, 2 и 3 (V1, V2, V3)");
                row++;
                // Column order is fixed: the three pipes of heatInput1 come first, then the three
                // pipes of heatInput2. This matches the labels written above.
                SetRowTable(ws, $"E{row}:L{row}", "Gд",
                    $"M{row}:P{row}", heatInput1.Pipes[0].VolumeSensor.ContractualExpense.Value ?? "",
                    $"Q{row}:T{row}", heatInput1.Pipes[1].VolumeSensor.ContractualExpense.Value ?? "",
                    $"U{row}:Y{row}", heatInput1.Pipes[2].VolumeSensor.ContractualExpense.Value ?? "",
                    $"Z{row}:AC{row}", heatInput2.Pipes[0].VolumeSensor.ContractualExpense.Value ?? "",
                    $"AD{row}:AG{row}", heatInput2.Pipes[1].VolumeSensor.ContractualExpense.Value ?? "",
                    $"AH{row}:AL{row}", heatInput2.Pipes[2].VolumeSensor.ContractualExpense.Value ?? "");
                row++;
                SetRowTable(ws, $"E{row}:L{row}", "Gmax",
                    $"M{row}:P{row}", heatInput1.Pipes[0].VolumeSensor.MaximumExpense.Value ?? "",
                    $"Q{row}:T{row}", heatInput1.Pipes[1].VolumeSensor.MaximumExpense.Value ?? "",
                    $"U{row}:Y{row}", heatInput1.Pipes[2].VolumeSensor.MaximumExpense.Value ?? "",
                    $"Z{row}:AC{row}", heatInput2.Pipes[0].VolumeSensor.MaximumExpense.Value ?? "",
                    $"AD{row}:AG{row}", heatInput2.Pipes[1].VolumeSensor.MaximumExpense.Value ?? "",
                    $"AH{row}:AL{row}", heatInput2.Pipes[2].VolumeSensor.MaximumExpense.Value ?? "");
                row++;
                SetRowTable(ws, $"E{row}:L{row}", "Gmin",
                   $"M{row}:P{row}", heatInput1.Pipes[0].VolumeSensor.MinimumExpense.Value ?? "",
                   $"Q{row}:T{row}", heatInput1.Pipes[1].VolumeSensor.MinimumExpense.Value ?? "",
                   $"U{row}:Y{row}", heatInput1.Pipes[2].VolumeSensor.MinimumExpense.Value ?? "",
                   $"Z{row}:AC{row}", heatInput2.Pipes[0].VolumeSensor.MinimumExpense.Value ?? "",
                   $"AD{row}:AG{row}", heatInput2.Pipes[1].VolumeSensor.MinimumExpense.Value ?? "",
                   $"AH{row}:AL{row}", heatInput2.Pipes[2].VolumeSensor.MinimumExpense.Value ?? "");
                row++;

                // Разъём для датчика объёма
                SetRowTable(ws, $"E{row}:L{row}", "Разъём",
                    $"M{row}:P{row}", heatInput1.Pipes[0].VolumeSensor.VolumeSensorConnector.Value.FriendlyName(),
                    $"Q{row}:T{row}", heatInput1.Pipes[1].VolumeSensor.VolumeSensorConnector.Value.FriendlyName(),
                    $"U{row}:Y{row}", heatInput1.Pipes[2].VolumeSensor.VolumeSensorConnector.Value.FriendlyName(),
                    $"Z{row}:AC{row}", heatInput2.Pipes[0].VolumeSensor.VolumeSensorConnector.Value.FriendlyName(),
                    $"AD{row}:AG{row}", heatInput2.Pipes[1].VolumeSensor.VolumeSensorConnector.Value.FriendlyName(),
                    $"AH{row}:AL{row}", heatInput2.Pipes[2].VolumeSensor.VolumeSensorConnector.Value.FriendlyName());
                row++;
                // Second connector row for the volume sensor, read from
                // VolumeMonitoringPowerSensorConnector rather than VolumeSensorConnector.
                SetRowTable(ws, $"E{row}:L{row}", "РазъёмКП",
                    $"M{row}:P{row}", heatInput1.Pipes[0].VolumeSensor.VolumeMonitoringPowerSensorConnector.Value.FriendlyName(),
                    $"Q{row}:T{row}", heatInput1.Pipes[1].VolumeSensor.VolumeMonitoringPowerSensorConnector.Value.FriendlyName(),
                    $"U{row}:Y{row}", heatInput1.Pipes[2].VolumeSensor.VolumeMonitoringPowerSensorConnector.Value.FriendlyName(),
                    $"Z{row}:AC{row}", heatInput2.Pipes[0].VolumeSensor.VolumeMonitoringPowerSensorConnector.Value.FriendlyName(),
                    $"AD{row}:AG{row}", heatInput2.Pipes[1].VolumeSensor.VolumeMonitoringPowerSensorConnector.Value.FriendlyName(),
                    $"AH{row}:AL{row}", heatInput2.Pipes[2].VolumeSensor.VolumeMonitoringPowerSensorConnector.Value.FriendlyName());
                row++;

                // Датчики температуры
                SetRowTable(ws, $"E{row}:AL{row}", "Настройки датчиков температуры для трубопроводов 1, 2 и 3 (Т1, Т2, Т3)");
                row++;
                // The temperature section has one value row plus a connector row, unlike the three
                // value rows of the volume section. That is why the pressure header lands three
                // rows after this section's header.
                SetRowTable(ws, $"E{row}:L{row}", "Тд",
                    $"M{row}:P{row}", heatInput1.Pipes[0].TemperatureSensor.ContractualTemperature.Value ?? "",
                    $"Q{row}:T{row}", heatInput1.Pipes[1].TemperatureSensor.ContractualTemperature.Value ?? "",
                    $"U{row}:Y{row}", heatInput1.Pipes[2].TemperatureSensor.ContractualTemperature.Value ?? "",
                    $"Z{row}:AC{row}", heatInput2.Pipes[0].TemperatureSensor.ContractualTemperature.Value ?? "",
                    $"AD{row}:AG{row}", heatInput2.Pipes[1].TemperatureSensor.ContractualTemperature.Value ?? "",
                    $"AH{row}:AL{row}", heatInput2.Pipes[2].TemperatureSensor.ContractualTemperature.Value ?? "");
                row++;

                // Разъём для датчика температуры
                SetRowTable(ws, $"E{row}:L{row}", "Разъём",
                    $"M{row}:P{row}", heatInput1.Pipes[0].TemperatureSensor.TemperatureSensorConnector.Value.FriendlyName(),
                    $"Q{row}:T{row}", heatInput1.Pipes[1].TemperatureSensor.TemperatureSensorConnector.Value.FriendlyName(),
                    $"U{row}:Y{row}", heatInput1.Pipes[2].TemperatureSensor.TemperatureSensorConnector.Value.FriendlyName(),
                    $"Z{row}:AC{row}", heatInput2.Pipes[0].TemperatureSensor.TemperatureSensorConnector.Value.FriendlyName(),
                    $"AD{row}:AG{row}", heatInput2.Pipes[1].TemperatureSensor.TemperatureSensorConnector.Value.FriendlyName(),
                    $"AH{row}:AL{row}", heatInput2.Pipes[2].TemperatureSensor.TemperatureSensorConnector.Value.FriendlyName());
                row++;


                // Датчики давления
                SetRowTable(ws, $"E{row}:AL{row}", "Настройки датчиков давления для трубопроводов 1, 2 и 3 (P1, P2, P3)");
                row++;
                SetRowTable(ws, $"E{row}:L{row}", "Рд",
                    $"M{row}:P{row}", heatInput1.Pipes[0].PressureSensor.ContractualPressure.Value ?? "",
                    $"Q{row}:T{row}", heatInput1.Pipes[1].PressureSensor.ContractualPressure.Value ?? "",
                    $"U{row}:Y{row}", heatInput1.Pipes[2].PressureSensor.ContractualPressure.Value ?? "",
                    $"Z{row}:AC{row}", heatInput2.Pipes[0].PressureSensor.ContractualPressure.Value ?? "",
                    $"AD{row}:AG{row}", heatInput2.Pipes[1].PressureSensor.ContractualPressure.Value ?? "",
                    $"AH{row}:AL{row}", heatInput2.Pipes[2].PressureSensor.ContractualPressure.Value ?? "");
                row++;

                // Разъём для датчика давления
                SetRowTable(ws, $"E{row}:L{row}", "Разъём",
                    $"M{row}:P{row}", heatInput1.Pipes[0].PressureSensor.NumberPressureSensorConnector.Value.FriendlyName(),
                    $"Q{row}:T{row}", heatInput1.Pipes[1].PressureSensor.NumberPressureSensorConnector.Value.FriendlyName(),
                    $"U{row}:Y{row}", heatInput1.Pipes[2].PressureSensor.NumberPressureSensorConnector.Value.FriendlyName(),
                    $"Z{row}:AC{row}", heatInput2.Pipes[0].PressureSensor.NumberPressureSensorConnector.Value.FriendlyName(),
                    $"AD{row}:AG{row}", heatInput2.Pipes[1].PressureSensor.NumberPressureSensorConnector.Value.FriendlyName(),
                    $"AH{row}:AL{row}", heatInput2.Pipes[2].PressureSensor.NumberPressureSensorConnector.Value.FriendlyName());
            }




            #endregion

            #region Schem

            /// <summary>
            /// Writes the formulas of one heat input's measurement scheme as ten rows (startRow to
            /// startRow+9): the header, the column titles, then M1, M2, M3, AM and E1 to E4. The
            /// formulas are read only when the scheme's DriverValue equals 10. Otherwise every row
            /// shows the "Не исп." placeholder ("not used").
            /// </summary>
            private void PrintSettingsSchem(ExcelWorksheet ws2, string header, int startRow, HeatInputModel heatInput)
            {
                ws2.Cells[$"E{startRow}:AL{startRow}"].Fluent().Header(header, 11f).HorizontalLeft();
                // startRow itself is used as the moving row cursor here. Because it is a value
                // parameter, the caller's variable does not change.
                startRow++;

                ws2.Cells[$"E{startRow}:L{startRow}"].Fluent().Merge().Center().Value("Параметры").BorderAround(ExcelBorderStyle.Thin);
                ws2.Cells[$"M{startRow}:AL{startRow}"].Fluent().Merge().Center().Value("Описание").BorderAround(ExcelBorderStyle.Thin);
                startRow++;

                // SelectedMeasurementScheme is dereferenced without a null check, so the caller
                // must supply a heat input that has a selected scheme.
                bool hasCustomScheme = heatInput.SelectedMeasurementScheme.DriverValue == 10;
                // Remains null for any non-custom scheme. It is read only inside the second
                // hasCustomScheme branch, so it is never dereferenced while null.
                SettingsMeasurementSchemeModel selectedSettingMeasScheme = null;
                if (hasCustomScheme)
                {
                    selectedSettingMeasScheme = heatInput.SelectedMeasurementScheme.SettingsMeasurementScheme;
                }

                // All eight cells start as the placeholder, so only the custom-scheme branch has
                // to overwrite them and non-custom schemes need no separate code path.
                string m1 = "Не исп.";
                string m2 = "Не исп.";
                string m3 = "Не исп.";
                string am = "Не исп.";
                string e1 = "Не исп.";
                string e2 = "Не исп.";
                string e3 = "Не исп.";
                string e4 = "Не исп.";

                if (hasCustomScheme)
                {
                    m1 = ReplaceSign(selectedSettingMeasScheme.MassFormula.MassCoolant1.ToString());
                    m2 = ReplaceSign(selectedSettingMeasScheme.MassFormula.MassCoolant2.ToString());
                    m3 = ReplaceSign(selectedSettingMeasScheme.MassFormula.MassCoolant3.ToString());
                    am = ReplaceSign(selectedSettingMeasScheme.MassFormula.DifferenceMass.ToString());
                    // E1 and E2 are the two summands of ThermalEnergies[0], and E3 and E4 those of
                    // ThermalEnergies[1]. The energy formula therefore needs at least two entries.
                    e1 = ReplaceSign(selectedSettingMeasScheme.EnergyFormula.ThermalEnergies[0].Summand1.ToString());
                    e2 = ReplaceSign(selectedSettingMeasScheme.EnergyFormula.ThermalEnergies[0].Summand2.ToString());
                    e3 = ReplaceSign(selectedSettingMeasScheme.EnergyFormula.ThermalEnergies[1].Summand1.ToString());
                    e4 = ReplaceSign(selectedSettingMeasScheme.EnergyFormula.ThermalEnergies[1].Summand2.ToString());
                }

                // Each row puts the formula name in E:L and the text in the merged M:AL range,
                // following the two-column header above.
                SetRowTable(ws2, $"E{startRow}:L{startRow}", "M1", $"M{startRow}:AL{startRow}", m1);
                startRow++;
                SetRowTable(ws2, $"E{startRow}:L{startRow}", "M2", $"M{startRow}:AL{startRow}", m2);
                startRow++;
                SetRowTable(ws2, $"E{startRow}:L{startRow}", "M3", $"M{startRow}:AL{startRow}", m3);
                startRow++;
                SetRowTable(ws2, $"E{startRow}:L{startRow}", "AM", $"M{startRow}:AL{startRow}", am);
                startRow++;
                SetRowTable(ws2, $"E{startRow}:L{startRow}", "E1", $"M{startRow}:AL{startRow}", e1);
                startRow++;
                SetRowTable(ws2, $"E{startRow}:L{startRow}", "E2", $"M{startRow}:AL{startRow}", e2);
                startRow++;
                SetRowTable(ws2, $"E{startRow}:L{startRow}", "E3", $"M{startRow}:AL{startRow}", e3);
                startRow++;
                // The final row is startRow+9 after the increments above.
                SetRowTable(ws2, $"E{startRow}:L{startRow}", "E4", $"M{startRow}:AL{startRow}", e4);
            }

            #endregion


            #region ImpulseInputs

            /// <summary>
            /// Writes a seven-row table (startRow to startRow+6) for the first three channels of
            /// ImpulseInputChannels: mode, tи and ВИ per channel. The list must hold at least three
            /// channels, and null Time or Weight values print as empty cells.
            /// </summary>
            private void PrintImpulseInputs(ExcelWorksheet ws, string header, int startRow, ImpulseInputsModel impulseInputs)
            {
                int row = startRow;
                ws.Cells[$"E{row}:AL{row}"].Fluent().Header(header, 11f).HorizontalLeft();
                row++;

                // This table uses a narrower parameter column (E:I) than the other tables (E:L),
                // which leaves J:AL for three channel columns.
                ws.Cells[$"E{row}:I{row}"].Fluent().Merge().Center().Value("Параметры").BorderAround(ExcelBorderStyle.Thin);
                ws.Cells[$"J{row}:AL{row}"].Fluent().Merge().Center().Value("Описание").BorderAround(ExcelBorderStyle.Thin);
                row++;

                ws.Cells[$"E{row}:AL{row}"].Fluent().Merge().Center().Value("Настройки импульсных входов 1, 2 и 3").BorderAround(ExcelBorderStyle.Thin);
                row++;

                SetRowTable(ws, $"E{row}:I{row}", "", $"J{row}:R{row}", "Канал 1", $"S{row}:AB{row}", "Канал 2", $"AC{row}:AL{row}", "Канал 3");
                row++;
                // Appends ?? "" to the FriendlyName() result, so a null name prints as an empty
                // cell. Mode.Value itself is not guarded.
                SetRowTable(ws, $"E{row}:I{row}", "Режим",
                    $"J{row}:R{row}", impulseInputs.ImpulseInputChannels[0].Mode.Value.FriendlyName() ?? "",
                    $"S{row}:AB{row}", impulseInputs.ImpulseInputChannels[1].Mode.Value.FriendlyName() ?? "",
                    $"AC{row}:AL{row}", impulseInputs.ImpulseInputChannels[2].Mode.Value.FriendlyName() ?? "");
                row++;
                SetRowTable(ws, $"E{row}:I{row}", "tи",
                    $"J{row}:R{row}", impulseInputs.ImpulseInputChannels[0].Time.Value ?? "",
                   $"S{row}:AB{row}", impulseInputs.ImpulseInputChannels[1].Time.Value ?? "",
                   $"AC{row}:AL{row}", impulseInputs.ImpulseInputChannels[2].Time.Value ?? "");
                row++;

                SetRowTable(ws, $"E{row}:I{row}", "ВИ",
                    $"J{row}:R{row}", impulseInputs.ImpulseInputChannels[0].Weight.Value ?? "",
                   $"S{row}:AB{row}", impulseInputs.ImpulseInputChannels[1].Weight.Value ?? "",
                   $"AC{row}:AL{row}", impulseInputs.ImpulseInputChannels[2].Weight.Value ?? "");
                row++;
            }

            #endregion

            #region Sensors

            /// <summary>
            /// Writes a fifteen-row list (startRow to startRow+14) of global sensor settings: six
            /// volume pulse weights, the temperature sensor type, and six pressure upper limits.
            /// Labels take E:AG and values the narrow AH:AL range. Both VolumeWeightImpulses and
            /// PressureUpperLimits must hold at least six entries.
            /// </summary>
            private void PrintSensors(ExcelWorksheet ws3, string header, int startRow, SensorsModel sensors)
            {
                int row = startRow;
                ws3.Cells[$"E{row}:AL{row}"].Fluent().Header(header, 11f).HorizontalLeft();
                row++;

                ws3.Cells[$"E{row}:L{row}"].Fluent().Merge().Center().Value("Параметры").BorderAround(ExcelBorderStyle.Thin);
                ws3.Cells[$"M{row}:AL{row}"].Fluent().Merge().Center().Value("Описание").BorderAround(ExcelBorderStyle.Thin);
                row++;


                // Indices 0 to 5 map one-to-one to the "#1" to "#6" labels, so any reordering must
                // keep text and index in step.
                SetRowTable(ws3, $"E{row}:AG{row}", "Вес импульсного датчика объёма/расхода #1", $"AH{row}:AL{row}", sensors.VolumeSensor.VolumeWeightImpulses[0].Value ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Вес импульсного датчика объёма/расхода #2", $"AH{row}:AL{row}", sensors.VolumeSensor.VolumeWeightImpulses[1].Value ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Вес импульсного датчика объёма/расхода #3", $"AH{row}:AL{row}", sensors.VolumeSensor.VolumeWeightImpulses[2].Value ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Вес импульсного датчика объёма/расхода #4", $"AH{row}:AL{row}", sensors.VolumeSensor.VolumeWeightImpulses[3].Value ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Вес импульсного датчика объёма/расхода #5", $"AH{row}:AL{row}", sensors.VolumeSensor.VolumeWeightImpulses[4].Value ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Вес импульсного датчика объёма/расхода #6", $"AH{row}:AL{row}", sensors.VolumeSensor.VolumeWeightImpulses[5].Value ?? "");
                row++;

                // The temperature type is a single setting, so it takes one row between the two
                // six-row groups.
                SetRowTable(ws3, $"E{row}:AG{row}", "Т#тип", $"AH{row}:AL{row}", sensors.TemperatureSensor.TypeTemperatureSensor.Value.FriendlyName() ?? "");
                row++;

                // Pressure limits read PressureUpperLimit directly, not a .Value wrapper as the
                // volume weights do. A null still prints as an empty cell.
                SetRowTable(ws3, $"E{row}:AG{row}", "Верхний предел измерения датчика давления #1", $"AH{row}:AL{row}", sensors.PressureSensor.PressureUpperLimits[0].PressureUpperLimit ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Верхний предел измерения датчика давления #2", $"AH{row}:AL{row}", sensors.PressureSensor.PressureUpperLimits[1].PressureUpperLimit ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Верхний предел измерения датчика давления #3", $"AH{row}:AL{row}", sensors.PressureSensor.PressureUpperLimits[2].PressureUpperLimit ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Верхний предел измерения датчика давления #4", $"AH{row}:AL{row}", sensors.PressureSensor.PressureUpperLimits[3].PressureUpperLimit ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Верхний предел измерения датчика давления #5", $"AH{row}:AL{row}", sensors.PressureSensor.PressureUpperLimits[4].PressureUpperLimit ?? "");
                row++;
                SetRowTable(ws3, $"E{row}:AG{row}", "Верхний предел измерения датчика давления #6", $"AH{row}:AL{row}", sensors.PressureSensor.PressureUpperLimits[5].PressureUpperLimit ?? "");
                row++;
            }

            #endregion



            #region Utilities

            /// <summary>
            /// Swaps the heavy minus and heavy plus glyphs that appear in the formulas' ToString
            /// output for plain ASCII '-' and '+'. Example: "M1➖M2" becomes "M1-M2". value must not
            /// be null.
            /// </summary>
            private string ReplaceSign(string value)
            {
                return value.Replace("➖", "-").Replace("➕", "+");
            }

            /// <summary>
            /// Returns the pipeline configuration's numeric DriverValue as text, or "-" when no
            /// configuration is given, so a missing value still fills its cell.
            /// </summary>
            private string LocolizePipelineConfigurationModel(PipelineConfigurationModel value)
            {
                if (value == null)
                {
                    return "-";
                }

                return value.DriverValue.ToString();
            }

            /// <summary>
            /// Needs both the configuration and its SelectedHeatCalculationFormula. If either is
            /// null it returns "-"; otherwise it returns the formula's DriverValue as text.
            /// </summary>
            private string LocolizeHeatCalculationFormula(PipelineConfigurationModel value)
            {
                if (value == null || value.SelectedHeatCalculationFormula == null)
                {
                    return "-";
                }

                return value.SelectedHeatCalculationFormula.DriverValue.ToString();
            }

            /// <summary>
            /// Maps false to "Нет" ("No") and true to "Да" ("Yes").
            /// </summary>
            private string LocolizeYesNo(bool value)
            {
                if (value == false)
                {
                    return "Нет";
                }

                return "Да";
            }

            /// <summary>
            /// Takes alternating pairs of values: the odd positions are cell addresses and the even
            /// positions are the text for that address. Example: ("E5:L5", "Gд", "M5:P5", "1")
            /// gives i = 0 and 2, writing two merged, centred, thin-framed cells. A trailing
            /// unpaired address is skipped because the loop stops at Length - 1, and an empty array
            /// writes nothing.
            /// </summary>
            private void SetRowTable(ExcelWorksheet ws, params string[] values)
            {
                for (int i = 0; i < values.Length - 1; i += 2)
                {
                    ws.Cells[values[i]].Fluent().Merge().Center().Value(values[i + 1]).BorderAround(ExcelBorderStyle.Thin);
                }
            }
            #endregion

            /// <summary>
            /// Sets up the page for an A4 portrait printout at 99% scale, with equal header and
            /// footer margins given in decimal form as EPPlus expects.
            /// </summary>
            private static void SetPrinterSettings(ExcelWorksheet ws1)
            {
                ws1.PrinterSettings.PaperSize = ePaperSize.A4;
                ws1.PrinterSettings.Orientation = eOrientation.Portrait;
                ws1.PrinterSettings.HeaderMargin = 0.196850393700787m;
                ws1.PrinterSettings.FooterMargin = 0.196850393700787m;
                ws1.PrinterSettings.Scale = 99;
            }

            /// <summary>
            /// Formats one sheet as a framed page and writes the footer title block and the side
            /// stamp strip. The column widths and frame positions are fixed, so numberSheet is the
            /// only per-page value in the block. worksheetWidth and worksheetHeight bound the font
            /// range and the row heights.
            /// </summary>
            private static void SetDecorationSheet(ExcelWorksheet ws1, int worksheetWidth, int worksheetHeight, decimal marginSize, int numberSheet)
            {
                // Columns 1–14 (A:N) get width 2.5 and columns 15–39 (O:AM) get width 2. The frame
                // below ends at column 39, so the whole drawing fits the sized columns.
                ws1.Fluent().Columns(1, 14, 2.5).Columns(15, 39, 2).Rows(1, worksheetHeight, 15.5).SetMargins(marginSize);

                // Applies the font family to every cell from A1 to the given height and width, so
                // later text written into any table inherits it.
                ws1.Cells[1, 1, worksheetHeight, worksheetWidth].Style.Font.Name = "Times New Roman";
                ws1.Cells[worksheetHeight, worksheetWidth].Style.Font.Size = 11;

                // Cells[1, 4, 52, 39] is D1:AM52, the outer frame of the page. The next line
                // frames the bottom three rows of it (D50:AM52) as the title block.
                ws1.Cells[1, 4, 52, 39].Fluent().BorderAround(ExcelBorderStyle.MediumDashDotDot);
                ws1.Cells["D50:AM52"].Fluent().BorderAround(ExcelBorderStyle.MediumDashDotDot);

                // The six label columns run contiguously through D:E, F:H, I:K, L:N, O:Q and R:T.
                // The merged U50:AJ52 block then starts in the next column, U.
                SetFooterParameter(ws1, "D", "E", "Изм.");
                SetFooterParameter(ws1, "F", "H", "Лист");
                SetFooterParameter(ws1, "I", "K", "Кол. Уч.");
                SetFooterParameter(ws1, "L", "N", "№ докум.");
                SetFooterParameter(ws1, "O", "Q", "Подп.");
                SetFooterParameter(ws1, "R", "T", "Дата");
                SetFooterSheetNumber(ws1, numberSheet);

                // Merged across all three footer rows and left empty. It starts right after the
                // last footer label column, T.
                ws1.Cells["U50:AJ52"].Fluent().Merge().Center().BorderAround(ExcelBorderStyle.MediumDashDotDot);

                // Column A starts at row 24 with a third argument of 12, while columns B and C are
                // filled in pieces.
                SetSideParameter(ws1, "A", 24, 12, "Согласовано", 90);
                // In columns B and C each start row equals the previous start plus the previous
                // third argument (24+3=27, 33+3=36, 36+5=41, 41+7=48). Changing one piece's size
                // therefore means shifting every later start row.
                SetSideParameter(ws1, "B", 24, 3, "", 0);
                SetSideParameter(ws1, "B", 27, 3, "", 0);
                SetSideParameter(ws1, "B", 30, 3, "", 0);
                SetSideParameter(ws1, "B", 33, 3, "", 0);
                SetSideParameter(ws1, "C", 24, 3, "", 0);
                SetSideParameter(ws1, "C", 27, 3, "", 0);
                SetSideParameter(ws1, "C", 30, 3, "", 0);
                SetSideParameter(ws1, "C", 33, 3, "", 0);
                // Labelled pieces in column B are passed 90 and their blank partners in column C
                // are passed 0, following the pattern of the entries above.
                SetSideParameter(ws1, "B", 36, 5, "Взам. инв №", 90);
                SetSideParameter(ws1, "C", 36, 5, "", 0);
                SetSideParameter(ws1, "B", 41, 7, "Подп. и дата", 90);
                SetSideParameter(ws1, "C", 41, 7, "", 0);
                SetSideParameter(ws1, "B", 48, 5, "Инв. № Подп.", 90);
                SetSideParameter(ws1, "C", 48, 5, "", 0);
            }

            /// <summary>
            /// Builds one footer column group across three rows: the label on row 50, a blank
            /// merged cell on row 52, and a blank merged cell on row 51 with a thin bottom edge.
            /// start and end are column letters joined to fixed row numbers, so the group always
            /// sits in rows 50–52.
            /// </summary>
            private static void SetFooterParameter(ExcelWorksheet ws1, string start, string end, string value)
            {
                ws1.Cells[start + "50:" + end + "50"].Fluent().Merge().BorderAround(ExcelBorderStyle.MediumDashDotDot).Center().Value(value);
                ws1.Cells[start + "52:" + end + "52"].Fluent().Merge().BorderAround(ExcelBorderStyle.MediumDashDotDot);
                ws1.Cells[start + "51:" + end + "51"].Fluent().Merge().BorderAround(ExcelBorderStyle.MediumDashDotDot).SetBorder(ExcelSide.Bottom, ExcelBorderStyle.Thin);
            }
        }
    }
}
