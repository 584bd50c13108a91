/*
 * Sizes the grid rows that hold two journal expanders: on construction and on each expand or
 * collapse, open sections share the leftover height while closed ones shrink to fit, with a fixed
 * separator row between them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.Common.ParametrJournal
{
    internal sealed partial class ParametrJournalView : UserControl
    {
        public ParametrJournalView()
        {
            InitializeComponent();
            UpdateJournalRowsHeight();
        }

        private void JournalExpander_ExpandedChanged(object sender, RoutedEventArgs e)
        {
            UpdateJournalRowsHeight();
        }

        private void UpdateJournalRowsHeight()
        {
            // Returns early while any named row is still unassigned, so an early call changes
            // nothing.
            if (parameterJournalRow == null || radioConfigurationJournalRow == null || journalRowsSeparator == null)
            {
                return;
            }

            var isParameterJournalExpanded = parameterJournalExpander?.IsExpanded == true;
            var isRadioConfigurationJournalExpanded = radioConfigurationJournalExpander?.IsExpanded == true;

            journalRowsSeparator.Height = new GridLength(8);
            // With both expanders open, each row gets 1* and they split the spare height equally;
            // a collapsed one takes Auto, just its own content height.
            parameterJournalRow.Height = isParameterJournalExpanded
                ? new GridLength(1, GridUnitType.Star)
                : GridLength.Auto;
            radioConfigurationJournalRow.Height = isRadioConfigurationJournalExpanded
                ? new GridLength(1, GridUnitType.Star)
                : GridLength.Auto;
        }
    }
}
