/*
 * Builds a leaf node in the visual tool tree for one heat calculator's SD card archive, and a
 * console that shows its hour, day and month records as three read-only grid tabs. The node keeps
 * the archive along with the energy and pressure units. The console calls back into the node's
 * BuildTable, which turns each record set into a DataTable. Its columns are the date plus one
 * captioned column per parameter, with captions from ChannelName that use those units.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Helpers;
using Obbelix.Helpers.Model;
using Obbelix.Helpers.Model.Interactions;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc.Tools
{
    /// <summary>
    /// Архив одного тепловычислителя, прочитанный с SD карты: узел под инструментом архивов карты,
    /// показывающий часовые, суточные и месячные записи таблицами.
    /// </summary>
    public sealed class ArchiveDeviceTool : VisualTool, IVisualToolNode
    {
        /// <summary>
        /// Used by both the node header and the console header, so both show the same icon.
        /// </summary>
        private const string IconKey = "Device.Pulsar.HeatCalc.Console.Archive";

        private readonly Archive archive;

        private readonly HeatMeterCalcDriver.EnergyUnit energyUnit;

        private readonly HeatMeterCalcDriver.PressureUnit pressureUnit;

        private readonly IVisualToolNode parent;

        private readonly IInteractionFactory consoleFactory;

        public ArchiveDeviceTool(Archive archive, HeatMeterCalcDriver.EnergyUnit energyUnit, HeatMeterCalcDriver.PressureUnit pressureUnit, IVisualToolNode parent)
            : base(new IconicHeader($"Прибор {archive?.Address:D8}", IconKey))
        {
            // The header above uses archive?. because the base constructor runs before this check,
            // so a null archive ends in this ArgumentNullException rather than failing while the
            // header is formatted.
            this.archive = archive ?? throw new ArgumentNullException(nameof(archive));
            this.energyUnit = energyUnit;
            this.pressureUnit = pressureUnit;
            this.parent = parent;

            // The lambda reads the consoleFactory field only when a console is created, and by
            // then this assignment has completed.
            consoleFactory = InteractionFactory.Default(
                context => new ArchiveConsole(consoleFactory, this),
                InteractionInfo<ArchiveConsole, ArchiveDeviceTool>.Single);
        }

        protected override IEnumerable<IInteractionFactory> InteractionFactories
        {
            get
            {
                yield return consoleFactory;
            }
        }

        IVisualToolNode ITreeNode<IVisualToolNode>.Parent => parent;

        public IEnumerable<IVisualToolNode> Childs => Enumerable.Empty<IVisualToolNode>();

        /// <summary>
        /// Column captions follow the calculator's channel layout: per heat input temperatures,
        /// volumes, pressures and masses of three pipes, the two energies, errors and normal work
        /// time; then the error time counters of both inputs.
        /// </summary>
        private string ChannelName(int index)
        {
            string energy = energyUnit.FriendlyName();
            string pressure = pressureUnit.FriendlyName();
            if (index < 32)
            {
                // Each heat input owns 16 indexes: index 21 gives tv 2 and i 5, so the caption is
                // "ТВ2 V3, м³"; i 15 falls through to "Т нараб.".
                int tv = index / 16 + 1;
                int i = index % 16;
                string name = i switch
                {
                    < 3 => $"t{i + 1}, °C",
                    < 6 => $"V{i - 2}, м³",
                    < 9 => $"P{i - 5}, {pressure}",
                    < 12 => $"M{i - 8}, т",
                    12 => $"Q отопл., {energy}",
                    13 => $"Q ГВС, {energy}",
                    14 => "Ошибки",
                    _ => "Т нараб.",
                };
                return $"ТВ{tv} {name}";
            }
            // Indexes 32 to 43 are six counters per input: index 35 gives "ТВ1 счётчик 4" and
            // index 41 gives "ТВ2 счётчик 4"; any later index is captioned by its one-based
            // number, so 44 gives "Канал 45".
            if (index < 44)
            {
                return $"ТВ{(index - 32) / 6 + 1} счётчик {(index - 32) % 6 + 1}";
            }
            return $"Канал {index + 1}";
        }

        private DataView BuildTable(IEnumerable<ArchiveRecord> records)
        {
            var table = new DataTable();
            table.Columns.Add("Дата", typeof(DateTime));
            // The column count is the longest parameter array among the records; DefaultIfEmpty
            // keeps Max from throwing on an empty set, which then yields a table with only the
            // date column.
            int count = records.Select(r => r.Parameters.Length).DefaultIfEmpty(0).Max();
            for (int i = 0; i < count; i++)
            {
                table.Columns.Add(ChannelName(i), typeof(object));
            }
            // Rows are sorted by record time, whatever order the archive holds them in; a record
            // with fewer parameters than the widest leaves its remaining cells empty.
            foreach (var record in records.OrderBy(r => r.DateTime))
            {
                var row = table.NewRow();
                row[0] = record.DateTime;
                for (int i = 0; i < record.Parameters.Length; i++)
                {
                    // A null parameter is stored as DBNull.Value, the DataTable marker for a
                    // missing value.
                    row[i + 1] = record.Parameters[i] ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }
            return table.DefaultView;
        }

        private sealed class ArchiveConsole : InteractionConsole
        {
            private readonly TabControl view;

            public ArchiveConsole(IInteractionFactory sourceFactory, ArchiveDeviceTool tool)
                : base(sourceFactory, new IconicHeader($"Архивы прибора {tool.archive.Address:D8}", IconKey))
            {
                view = new TabControl();
                void add(string header, IEnumerable<ArchiveRecord> records)
                {
                    var grid = new DataGrid
                    {
                        IsReadOnly = true,
                        AutoGenerateColumns = true,
                    };
                    // A generated column binds a path made of its name, which "." and "/" in the
                    // channel names would split: bind it through the column's property descriptor.
                    grid.AutoGeneratingColumn += (sender, e) =>
                    {
                        if (e.Column is DataGridBoundColumn column)
                            column.Binding = new Binding { Path = new PropertyPath(e.PropertyDescriptor) };
                    };
                    // A null record set shows as an empty grid instead of throwing.
                    grid.ItemsSource = tool.BuildTable(records ?? Enumerable.Empty<ArchiveRecord>());
                    view.Items.Add(new TabItem
                    {
                        Header = header,
                        Content = grid,
                    });
                }
                add("Часовой", tool.archive.HourRecords);
                add("Суточный", tool.archive.DayRecords);
                add("Месячный", tool.archive.MonthRecords);
            }

            public override object Content => view;
        }
    }
}
