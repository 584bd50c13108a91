/*
 * A tariff panel control with read and write buttons, whose commands come from the Read and Write
 * properties. Each setter stores its command on the button and recomputes visibility, so each
 * button shows only when it has a command. The group around both buttons shows only when both
 * commands are set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obbelix.Devices.Wpf.View.Pulsar.ElectroMeter.TariffPanel.DLMS {
    /// <summary>
    /// Логика взаимодействия для TariffPanelView.xaml
    /// </summary>
    public sealed partial class TariffPanelView : UserControl, IDisposable {
        public TariffPanelView() {
            InitializeComponent();

            // Runs once at construction so that the buttons and their group start in the state
            // that matches whatever commands they hold right after InitializeComponent.
            this.UpdateReadWriteGroupVisibility();
        }

        private void UpdateReadWriteGroupVisibility() {
            this.readWriteGroup.Visibility = (this.Read != null && this.Write != null) ? Visibility.Visible : Visibility.Collapsed;
            this.readButton.Visibility = this.Read != null ? Visibility.Visible : Visibility.Collapsed;
            this.writeButton.Visibility = this.Write != null ? Visibility.Visible : Visibility.Collapsed;
        }

        void IDisposable.Dispose() { }

        public System.Windows.Input.ICommand Read {
            get { return this.readButton.Command; }
            set {
                this.readButton.Command = value;
                this.UpdateReadWriteGroupVisibility();
            }
        }

        public System.Windows.Input.ICommand Write {
            get { return this.writeButton.Command; }
            set {
                this.writeButton.Command = value;
                this.UpdateReadWriteGroupVisibility();
            }
        }
    }
}
