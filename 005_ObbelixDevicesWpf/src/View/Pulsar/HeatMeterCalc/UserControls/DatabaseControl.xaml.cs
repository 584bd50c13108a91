/*
 * Code-behind for a user control that steps a formula list through its schemes and passes wheel
 * scrolling up to the parent. The Next and Previous handlers share SwitchingScheme, which moves
 * the selection with a wrapping index function and scrolls the new item into view.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obbelix;
using Obbelix.Devices.Wpf;
using Obbelix.Wpf;
using OfficeOpenXml;
using static System.Net.Mime.MediaTypeNames;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.UserControls
{
    /// <summary>
    /// Логика взаимодействия для DatabaseControl.xaml
    /// </summary>
    public partial class DatabaseControl : UserControl
    {
        public DatabaseControl()
        {
            InitializeComponent();
        }
        #region FormulasPresenter
        private void ToNextScheme_Click(object sender, RoutedEventArgs e)
        {
            // Wraps forward: with 5 items, index 4 gives 5 % 5 = 0, the first item.
            SwitchingScheme((index, list) => (index = index + 1) % list.Count);
        }

        private void ToPreviousScheme_Click(object sender, RoutedEventArgs e)
        {
            // Adding Count keeps the value non-negative before the modulo: with 5 items, index 0
            // gives (-1 + 5) % 5 = 4, the last item.
            SwitchingScheme((index, list) => ((index = index - 1) + list.Count) % list.Count);
        }

        private void SwitchingScheme(Func<int,IList,int> indexer)
        {
            var items = (IList)formulasPresenter.ItemsSource;
            // With nothing selected, no step is taken.
            if (formulasPresenter.SelectedItem == null) return;
            int index = items.IndexOf(formulasPresenter.SelectedItem);
            formulasPresenter.SelectedItem = items[indexer(index,items)];
            formulasPresenter.ScrollIntoView(formulasPresenter.SelectedItem);
        }

        private void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Control control = sender as Control;
            if (control.IsMouseCaptureWithin)
                return;
            if (e.Handled)
                return;
            // Marking the original event handled keeps inner scrolling from consuming it, and the
            // copy raised as MouseWheelEvent on the parent lets the enclosing container scroll
            // instead.
            e.Handled = true;
            var changedEventArgs = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            changedEventArgs.RoutedEvent = UIElement.MouseWheelEvent;
            changedEventArgs.Source = sender;
            (control.Parent as UIElement).RaiseEvent(changedEventArgs);
        }

        private void formulasPresenter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (formulasPresenter.SelectedItem == null) return;
            formulasPresenter.ScrollIntoView(formulasPresenter.SelectedItem);
        }
        #endregion
    }
}
