/*
 * Tests the GSM modem configuration view models. Attaching a device context raises the write
 * command's CanExecuteChanged, and the configuration and PPP-auth sub-models notify their toggles.
 * Clearing the PPP password keeps authentication on while a username remains. The remembered modem
 * password survives a save and load. Connected builds a view model with a no-op write command and
 * a device attached, and the configuration models are built on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Wpf.Data;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components;
using Obbelix.Devices.Wpf.View.Pulsar.GsmModelConfig.Components.Configuration;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Xunit;

namespace Obbelix.Tests.Devices
{
    public class GsmModemConfigTests
    {
        static GsmModemConfigViewModel Connected(out int writeChanged)
        {
            var viewModel = new GsmModemConfigViewModel { WriteCommand = new AsyncCommand(() => { }) };
            int changed = 0;
            // Counting starts before SetDeviceContext and writeChanged is read right after it, so
            // the count holds only the raises caused by attaching the device.
            viewModel.WriteCommand.CanExecuteChanged += (s, e) => changed++;
            viewModel.SetDeviceContext(new ConnectedDeviceInfo(new VersionInfo(51, 1, 13), 1, "modem"));
            writeChanged = changed;
            return viewModel;
        }

        [Fact]
        public void ConnectingADeviceRaisesWriteCanExecuteChanged()
        {
            Connected(out int writeChanged);
            Assert.Equal(1, writeChanged);
        }

        [Fact]
        public void ServerConfigurationSwitchedToClientAndPppTickedNotifyTheView()
        {
            var configuration = new ConfigurationViewModel(new PulsarIotDeviceDriver.GsmModemSettings { ServerIp = "" }, Connected(out _));
            var changed = new List<string>();
            configuration.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // The sub-model raises its own PropertyChanged, so both sources feed the one list.
            configuration.PppAuth.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            configuration.IsClientModeEnabled = true;
            configuration.PppAuth.IsPppAuthUsed = true;

            Assert.Contains("IsClientModeEnabled", changed);
            Assert.Contains("IsPppAuthUsed", changed);
        }

        [Fact]
        public void ClearingThePppPasswordKeepsAuthWhileAUsernameIsFilled()
        {
            var pppAuth = new ConfigurationViewModel(new PulsarIotDeviceDriver.GsmModemSettings { ServerIp = "" }, Connected(out _)).PppAuth;
            pppAuth.PppUsername = "user";
            pppAuth.PppPassword = "secret";

            pppAuth.PppPassword = "";

            Assert.True(pppAuth.IsPppAuthUsed);
        }

        [Fact]
        public void RememberedPasswordLoadsAsSavedAndIsNeverSavedInClear()
        {
            // The program's data folder in a folder of its own: the test host's folder may be read-only.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Set before any Save or Load, so Properties reads and writes its file under the
            // temporary folder.
            CloudStorage.DefaultPrivateInfo = new CloudStorage.Info(folder);
            try
            {
                // Saved with remember ticked, then loaded into a fresh Properties, which must give
                // back the same number.
                new Properties { Remember2GPassword = true, Password2G = 12345678 }.Save();
                var loaded = new Properties();
                loaded.Load();
                Assert.Equal(12345678u, loaded.Password2G);
                // "remember" unticked after the dialog: the stored text is written as it was loaded
                loaded.Remember2GPassword = false;
                loaded.Save();
                // The second save must not leave the digits in plain text in the .behaivorsInfo
                // file.
                Assert.DoesNotContain("12345678", File.ReadAllText(Path.Combine(folder, ".behaivorsInfo")));
            }
            finally
            {
                // Runs even when an assertion fails, and deletes the folder with everything in it.
                Directory.Delete(folder, true);
            }
        }
    }
}
