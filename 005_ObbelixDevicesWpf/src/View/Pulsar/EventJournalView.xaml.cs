/*
 * Code-behind for an event journal list that lets the user regroup the items of its
 * ListCollectionView. A check box adds or removes one shared category grouping, whose converter
 * shows enum categories by their friendly names. A combo box clears every grouping and can rebuild
 * year, or year-then-month, levels from each event's start date, or its end date when there is no
 * start. After the combo box rebuilds, it re-adds the category grouping if the box is checked, so
 * category becomes the innermost level. Both handlers cast ItemsSource to ListCollectionView and
 * use the result without a null check.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal;
using Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.EventJournal.Enums;
using Obbelix.Helpers;

namespace Obbelix.Devices.Wpf.View.Pulsar
{
    internal sealed partial class EventJournalView : UserControl
    {
        /// <summary>
        /// One instance is kept for the control's lifetime, so the same object that was added can
        /// later be found by Remove.
        /// </summary>
        private readonly PropertyGroupDescription categoryGroupping = new PropertyGroupDescription("Category", new CategoryValueConverter());

        public EventJournalView()
        {
            InitializeComponent();
        }

        private void GroupCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ListCollectionView groupingView = this.eventsListView.ItemsSource as ListCollectionView;
            // IsChecked is a nullable bool, so a null (indeterminate) state counts as unchecked
            // here.
            if (this.chbCategoryGroup.IsChecked == true)
                groupingView.GroupDescriptions.Add(this.categoryGroupping);
            else
                groupingView.GroupDescriptions.Remove(this.categoryGroupping);
        }

        public sealed class CategoryValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is CategoryKind)
                {
                    CategoryKind categoryEnum = (CategoryKind)value;
                    return EnumHelper.FriendlyName(categoryEnum);
                }
                // Values that are not CategoryKind are passed through unchanged and become the
                // group name as they are.
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        public sealed class YearValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The grouping uses an empty property path, so the converter receives the whole
                // event object rather than a single property.
                EventJournalViewModel.EventModel ev = value as EventJournalViewModel.EventModel;
                if (ev == null) return ev;
                if (ev.StartDateTime != null)
                {
                    // For example, a start date of 5 March 2021 gives "2021" followed by the fixed
                    // suffix, and the end date is not consulted.
                    return ev.StartDateTime.Value.Year.ToString(culture) + " год";
                }
                else if (ev.EndDateTime != null)
                {
                    return ev.EndDateTime.Value.Year.ToString(culture) + " год";
                }
                // An event with neither date returns itself, so the event object becomes its own
                // group name.
                return ev;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        public sealed class MonthValueConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                EventJournalViewModel.EventModel ev = value as EventJournalViewModel.EventModel;
                if (ev == null) return ev;
                if (ev.StartDateTime != null)
                {
                    // "MMMM" gives the full month name in the binding's culture. The name carries
                    // no year, so the same month in different years only separates when this level
                    // is nested under the year level.
                    return ev.StartDateTime.Value.ToString("MMMM", culture);
                }
                else if (ev.EndDateTime != null)
                {
                    return ev.EndDateTime.Value.ToString("MMMM", culture);
                }
                return ev;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        private void GroupTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.eventsListView == null)        // после инициализации. без этого условия возникает ошибка
            {
                return;
            }
            
            // Only the first newly selected item is read, and it is expected to be a ComboBoxItem.
            ComboBoxItem comboBoxItem = e.AddedItems[0] as ComboBoxItem;
            ListCollectionView groupingView = this.eventsListView.ItemsSource as ListCollectionView;
            // Clearing also removes the category grouping, which is why the method re-adds it at
            // the end.
            groupingView.GroupDescriptions.Clear();
            // The year level is added before the month level so that months nest inside years.
            // Captions that match neither comparison leave the list ungrouped apart from category.
            if (comboBoxItem.Content.ToString() == "Группировка по годам и месяцам")
            {
                
                PropertyGroupDescription yearsGroupping = new PropertyGroupDescription("", new YearValueConverter());
                PropertyGroupDescription monthGroupping = new PropertyGroupDescription("", new MonthValueConverter());
                groupingView.GroupDescriptions.Add(yearsGroupping);
                groupingView.GroupDescriptions.Add(monthGroupping);
            }
            if (comboBoxItem.Content.ToString() == "Группировка по годам")
            {
                PropertyGroupDescription yearsGroupping = new PropertyGroupDescription("", new YearValueConverter());
                groupingView.GroupDescriptions.Add(yearsGroupping);
            }

            if (this.chbCategoryGroup.IsChecked == true)
                groupingView.GroupDescriptions.Add(this.categoryGroupping);
        }
    }
}
