/*
 * Loads heat meter calculator archives from .tvh files, picked one at a time or as a whole
 * directory. Each file is read into an Archive. If an archive with the same Address is already
 * loaded, the new archive's hour, day and month records are merged into it. Otherwise the archive
 * is stored and wrapped in an ArchiveDeviceTool, which is handed to Tool with the current energy
 * and pressure units. The unit properties also notify their integer index twins for binding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

using Obbelix.Devices.Drivers.Wired.Pulsar.HeatMeterCalc;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.HeatMeterCalc.Tools;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;
using Obbelix.Wpf.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.CardArchivesPanel
{
    public sealed class CardArchivesPanelModel : LoadingViewModel
    {
        /// <summary>
        /// The extension is matched exactly against file names when scanning a directory. The three
        /// sizes and counts below are passed to every Archive constructor.
        /// </summary>
        private const string EXTENSION_FILE_ARCHIVE = ".tvh";
        private const string DIALOG_FILTER = "TVH файлы (*.tvh)|*.tvh";
        private const int SIZE_SIGNATURE = 4;
        private const int SIZE_VERSION = 1;
        private const int COUNT_ARCHIVE_CHANNELS = 47;

        public CardArchivesPanelModel(HeatMeterCalcCardArchivesTool tool)
        {
            Tool = tool;

            OpenArchiveCommand = new RelayCommand(() =>
            {
                var filePath = AppHelper.ShowOpenFileDialog(DIALOG_FILTER);
                // A null path means the dialog was cancelled, so nothing is loaded.
                if (filePath == null)
                {
                    return;
                }

                AddArchive(filePath);
            });

            OpenArchivesCommand = new RelayCommand(() =>
            {
                var dir = AppHelper.ShowDirectoryDialog();
                if (dir == null)
                {
                    return;
                }

                var directoryInfo = new DirectoryInfo(dir);
                // GetFiles lists only the top level of the chosen directory, so subfolders are not
                // scanned.
                var files = directoryInfo.GetFiles();

                foreach (var file in files)
                {
                    // The comparison is case-sensitive, so a file ending in ".TVH" is skipped.
                    if (file.Extension != EXTENSION_FILE_ARCHIVE)
                    {
                        continue;
                    }

                    AddArchive(file.FullName);
                }
            });
        }

        public HeatMeterCalcDriver.EnergyUnit EnergyUnit
        {
            get => energyUnit;
            // The index property is derived from the enum, so it is notified here too.
            set
            {
                energyUnit = value;

                DoPropertyChanged(nameof(EnergyUnit));
                DoPropertyChanged(nameof(EnergyUnitIndex));
            }
        }

        /// <summary>
        /// The enum's underlying value, for example for a selector bound by position.
        /// </summary>
        public int EnergyUnitIndex => (int)EnergyUnit;

        public HeatMeterCalcDriver.PressureUnit PressureUnit
        {
            get => pressureUnit;
            set
            {
                pressureUnit = value;

                DoPropertyChanged(nameof(PressureUnit));
                DoPropertyChanged(nameof(PressureUnitIndex));
            }
        }

        public int PressureUnitIndex => (int)PressureUnit;

        /// <summary>
        /// The file is read before deciding anything. A merged archive creates no new tool. The
        /// units are copied when the tool is built, so changing them later does not affect tools
        /// that already exist.
        /// </summary>
        private void AddArchive(string filePath)
        {
            var archive = new Archive(SIZE_SIGNATURE, SIZE_VERSION, COUNT_ARCHIVE_CHANNELS);
            archive.Read(filePath);

            if (archives.Any() && UnionArchives(archive))
            {
                return;
            }

            archives.Add(archive);
            Tool.Add(new ArchiveDeviceTool(archive, EnergyUnit, PressureUnit, Tool));
        }

        /// <summary>
        /// Returns false when no loaded archive shares the address, which sends the caller on to
        /// add the archive as new.
        /// </summary>
        private bool UnionArchives(Archive archive)
        {
            if (!archives.Any())
            {
                return false;
            }

            if (!TryGetRepeatArchive(archive, out var target))
            {
                return false;
            }

            target.HourRecords = UnionArchive(target.HourRecords, archive.HourRecords);
            target.DayRecords = UnionArchive(target.DayRecords, archive.DayRecords);
            target.MonthRecords = UnionArchive(target.MonthRecords, archive.MonthRecords);
            return true;
        }

        private bool TryGetRepeatArchive(Archive archive, out Archive target)
        {
            // Only the first archive with a matching Address is used as the merge target.
            target = archives.FirstOrDefault(arch => arch.Address == archive.Address);
            return target != null;
        }

        public ICommand OpenArchiveCommand { get; set; }
        public ICommand OpenArchivesCommand { get; set; }
        public HeatMeterCalcCardArchivesTool Tool { get; private set; }

        private List<Archive> archives = new List<Archive>();
        private HeatMeterCalcDriver.EnergyUnit energyUnit;
        private HeatMeterCalcDriver.PressureUnit pressureUnit;

        /// <summary>
        /// Union keeps the left records first and drops right records the comparer finds equal. For
        /// example, left {A, B} and right {B', C}, where B' equals B, give {A, B, C}. The result is
        /// then sorted by ArchiveRecord's own ordering.
        /// </summary>
        private List<ArchiveRecord> UnionArchive(IList<ArchiveRecord> left, IList<ArchiveRecord> right)
        {
            var comparer = new ArchiveRecordEqualityComparer();
            var union = left.Union(right, comparer).ToArray();
            Array.Sort(union);
            return union.ToList();
        }
    }
}
