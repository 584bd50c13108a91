/*
 * Lets the user drag across a ring of 48 time sectors of a season day and give every sector in the
 * dragged run one tariff. A left mouse-down on a sector anchors the selection, and hovering over
 * other sectors extends it. On the first move away from the anchor, the shorter way round the ring
 * fixes the direction. RefreshSelectedSectors then marks each sector from start to end and updates
 * the time label. Mouse-up snapshots the marked sectors and opens the tariff menu, a menu click
 * writes the tariff to that snapshot, and closing the menu clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obbelix.Devices.Drivers.Wired.Pulsar.ElectroMeter.Model.Legacy;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.Legacy
{
    internal sealed partial class SeasonDayView : UserControl
    {
        /// <summary>
        /// Highest sector index: the ring holds sectors 0 to 47, and stepping past either end wraps
        /// to the other.
        /// </summary>
        private const int LastSectorIndex = 47;

        /// <summary>
        /// A mutable struct kept in a field, so writes such as selection.Start change it in place
        /// rather than a copy.
        /// </summary>
        private Selection selection;

        public SeasonDayView()
        {
            InitializeComponent();
            tariffMenu.PlacementTarget = pieList;
        }

        private SeasonDayModel Model
        {
            get { return DataContext as SeasonDayModel; }
        }

        private SeasonTimeModel GetTime(object sender)
        {
            return (SeasonTimeModel)((ListBoxItem)sender).DataContext;
        }

        /// <summary>
        /// Shows the start time, a dash and the end time on separate lines. With only a start, the
        /// range is that one sector, from its Time to its TimeNext. An end without a start is
        /// rejected.
        /// </summary>
        private void SetSelectionLabel(SeasonTimeModel startTime = null, SeasonTimeModel endTime = null)
        {
            if (startTime == null)
            {
                if (endTime != null)
                    throw new ArgumentOutOfRangeException("endTime");
                selectedTimeLabel.Content = null;
                return;
            }

            string from = startTime.Time;
            string to = startTime.TimeNext;
            if (endTime != null && !ReferenceEquals(endTime, startTime))
                to = endTime.TimeNext;

            selectedTimeLabel.Content = string.Format("{0}{2}ー{2}{1}", from, to, Environment.NewLine);
        }

        private void ClearSelection()
        {
            selection.Start = null;
            SetSelectionLabel();
            RefreshSelectedSectors();
        }

        /// <summary>
        /// Clears every mark, then walks from Start one step of Direction at a time, wrapping at
        /// the ring ends, until it reaches End by reference. Direction may be zero only when Start
        /// and End are the same sector, or the walk never reaches End.
        /// </summary>
        private void RefreshSelectedSectors()
        {
            if (Model == null)
                return;

            foreach (SeasonTimeModel time in Model.Times)
                time.Selected = false;

            if (selection.Start == null)
                return;

            SeasonTimeModel current = selection.Start;
            while (true)
            {
                current.Selected = true;
                if (ReferenceEquals(current, selection.End))
                    break;

                // Example: with Start 46, Direction 1 and End 2, the walk marks 46, 47, 0, 1 and
                // 2.
                int next = current.Index + selection.Direction;
                if (next < 0)
                    next = LastSectorIndex;
                else if (next > LastSectorIndex)
                    next = 0;

                // The next sector is looked up by its position in Times.
                current = Model.Times[next];
            }

            if (selection.Direction == 0)
            {
                SetSelectionLabel(selection.Start);
                return;
            }
            // When walking backwards, End is the earliest sector, so the label runs from End to
            // Start.
            if (selection.Direction < 0)
            {
                SetSelectionLabel(selection.End, selection.Start);
                return;
            }
            SetSelectionLabel(selection.Start, selection.End);
        }

        private void SectorMouseEnter(object sender, MouseEventArgs e)
        {
            SeasonTimeModel time = GetTime(sender);
            if (selection.Start == null)
            {
                // Before a drag starts, hovering only previews the hovered sector's own time
                // range.
                SetSelectionLabel(time);
                return;
            }

            selection.End = time;
            if (ReferenceEquals(selection.Start, selection.End))
                selection.Direction = 0;
            else if (selection.Direction == 0)
            {
                // Forward distance round the ring. Start 2 and End 46 give (46 - 2 + 48) % 48 =
                // 44, which is more than 24, so Direction becomes -1 and the run is 2, 1, 0, 47,
                // 46. Once set, the direction stays until the pointer comes back to Start.
                int forward = (selection.End.Index - selection.Start.Index + LastSectorIndex + 1) % (LastSectorIndex + 1);
                selection.Direction = forward <= (LastSectorIndex + 1) / 2 ? 1 : -1;
            }

            RefreshSelectedSectors();
        }

        private void SectorMouseLeave(object sender, MouseEventArgs e)
        {
            if (selection.Start == null)
                SetSelectionLabel();
        }

        private void SectorMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            selection.End = selection.Start = GetTime(sender);
            selection.Direction = 0;
            // Last is reset here so that a menu close only clears a selection that a mouse-up has
            // completed.
            selection.Last = null;
            RefreshSelectedSectors();
        }

        private void SectorMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left || Model == null)
            {
                ClearSelection();
                return;
            }

            // Snapshot of the marked sectors, which the menu click then uses as the sectors to
            // change.
            selection.Last = Model.Times.Where(w => w.Selected).ToList();
            tariffMenu.IsOpen = true;
        }

        private void TariffMenuClick(object sender, RoutedEventArgs e)
        {
            // Menu item Tag holds the stored tariff (0..3) as text; the header shows it from 1.
            int tariff = int.Parse(((FrameworkElement)sender).Tag.ToString());
            foreach (SeasonTimeModel time in selection.Last)
                time.Tariff = tariff;
        }

        private void TariffMenuClosed(object sender, RoutedEventArgs e)
        {
            if (selection.Last != null)
                ClearSelection();
        }

        private void PanelDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ClearSelection();
        }

        private struct Selection
        {
            public int Direction;
            public SeasonTimeModel Start;
            public SeasonTimeModel End;
            public IList<SeasonTimeModel> Last;
        }
    }
}
