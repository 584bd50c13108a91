/*
 * Exposes the commands of a WPF control's refresh and remove buttons as properties, so a host can
 * assign them without reaching the named buttons.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter
{
    public sealed partial class EventJournalView : UserControl
    {
        public EventJournalView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No backing field: the value lives on the button, so a read returns whatever command the
        /// button currently holds.
        /// </summary>
        public ICommand RefreshCommand { get => refreshButton.Command; set => refreshButton.Command = value; }

        public ICommand RemoveCommand { get => removeButton.Command; set => removeButton.Command = value; }
    }
}
