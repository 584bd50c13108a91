using System;
using System.Windows.Controls;

namespace Obbelix.Devices.Wpf.View.Pulsar.HeatMeterCalc.CardArchivesPanel
{
    /// <summary>
    /// Panel of the SD card archives tool: the units the archives are shown in and the commands
    /// that open one archive file or a folder of them (CardArchivesPanelModel).
    /// </summary>
    public partial class CardArchivesPanelView : UserControl, IDisposable
    {
        public CardArchivesPanelView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tool's console disposes its content; the panel holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
