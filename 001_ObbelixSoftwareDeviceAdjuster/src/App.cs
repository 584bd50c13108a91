using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using Obbelix.Devices.Wpf.View.Reader;
using Obbelix.Software.DeviceAdjuster.Model;

namespace Obbelix.Software.DeviceAdjuster
{
    /// <summary>
    /// Приложение настройщика устройств.
    /// </summary>
    internal sealed class App : Application
    {
        private MainWindow window;
        private bool closing;
        private bool unloaded;

        /// <summary>
        /// Возвращает модель приложения.
        /// </summary>
        public static ApplicationModel Model { get; private set; }

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Драйверы и адаптеры используют кодовую страницу 1251.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Obbelix.Wpf.Platform.Initialize();
            // The model is created before any queued work runs: the tree load and the first
            // selection it queues read App.Model.
            Model = new ApplicationModel();
            // A fresh Settings holds false where the models default to true, so only a loaded file
            // is applied.
            var settings = Settings.Load();
            if (settings != null)
                ApplySettings(settings);
            window = new MainWindow { DataContext = Model.Window };
            window.Closing += WindowClosing;
            window.Show();
        }

        /// <summary>
        /// Unloading waits for the connection queue, which calls back to this thread, so the first
        /// closing is cancelled, the unload is awaited and the window is closed again.
        /// </summary>
        private async void WindowClosing(object sender, CancelEventArgs e)
        {
            if (unloaded)
                return;
            e.Cancel = true;
            if (closing)
                return;
            closing = true;
            Model.Window.ObjectTree.Unload();
            await Model.Connection.Unload();
            CollectSettings().Save();
            unloaded = true;
            window.Close();
        }

        private static void ApplySettings(Settings settings)
        {
            var connection = Model.Connection;
            Model.Window.Overlay.Settings.Behavior.IsIdentifyDeviceOnAdd = settings.Behavior.AutoIdentifyDevice;
            connection.Kind = settings.Connection.Kind;
            connection.IsAutoConnect = settings.Connection.AutoConnect;
            connection.IsSlowLink = settings.Connection.SlowLink;
            // A port that is no longer present keeps the default selection.
            if (connection.ComPort.Items.Contains(settings.Connection.ComPort))
                connection.ComPort.SelectedItem = settings.Connection.ComPort;
            connection.TcpClient.HostName = settings.Connection.TcpHost;
            connection.TcpClient.Port = settings.Connection.TcpPort;
            CurrentsReaderCommon.DeselectedParams.UnionWith(settings.Pages.Currents.DeselectedParams);
            ArchiveReaderCommon.DeselectedParams.UnionWith(settings.Pages.Archives.DeselectedParams);
        }

        private static Settings CollectSettings()
        {
            var settings = new Settings();
            var connection = Model.Connection;
            settings.Behavior.AutoIdentifyDevice = Model.Window.Overlay.Settings.Behavior.IsIdentifyDeviceOnAdd;
            settings.Connection.Kind = connection.Kind;
            settings.Connection.AutoConnect = connection.IsAutoConnect;
            settings.Connection.SlowLink = connection.IsSlowLink;
            settings.Connection.ComPort = connection.ComPort.SelectedItem;
            settings.Connection.TcpHost = connection.TcpClient.HostName;
            settings.Connection.TcpPort = connection.TcpClient.Port;
            settings.Pages.Currents.DeselectedParams.AddRange(CurrentsReaderCommon.DeselectedParams);
            settings.Pages.Archives.DeselectedParams.AddRange(ArchiveReaderCommon.DeselectedParams);
            return settings;
        }
    }
}
