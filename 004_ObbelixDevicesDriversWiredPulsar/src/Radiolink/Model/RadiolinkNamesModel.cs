/*
 * Lists the serial ports of attached USB devices whose hardware id contains a fixed id string, and
 * reads each device's network serial number in the background. RefreshCommand enumerates the
 * devices on a worker thread and updates Items to match the found ports. It then starts a serial
 * read on every item, sorts the list by port number and keeps or resets the selection. Each Item
 * opens its own serial connection through a fresh Radiolink driver in local mode. It stores the
 * number in Serial, which also raises a change for SerialText.
 */
using Obbelix.Connections;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model.View;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Radiolink.Model
{
	public sealed class RadiolinkNamesModel : BaseViewModel
	{
		#region fields

		Item selectedItem;

		public ObservableCollection<Item> Items { get; } = new ObservableCollection<Item>();

		#endregion

		#region interface

		public RadiolinkNamesModel()
		{
			RefreshCommand = new AsyncCommand(async () =>
			{
				// Enumeration runs on the thread pool. Only devices with a positive COM number are
				// kept, because Item rejects ports of zero or less.
				int[] comPorts = await Task.Run(
					() => UsbHelper.Device.Enumerate()
						.Where(d => d.HardwareId.IndexOf("VID_0483&PID_5740") >= 0 && d.COM > 0)
						.Select(d => d.COM)
						.ToArray());

				AsyncCommandHelper.AsyncFinalize(RefreshCommand);

				// Only ports not yet listed are added, so existing items keep the serial they
				// already read. Where is evaluated lazily against the growing Items, so a port
				// found twice is added once.
				foreach(int l in comPorts.Where(c => Items.All(d => d.ComPort != c)))
					Items.Add(new Item(l));

				// ToArray takes a snapshot first, because removing from Items while enumerating it
				// would throw.
				foreach(Item l in Items.Where(d => comPorts.All(c => c != d.ComPort)).ToArray())
					Items.Remove(l);

				// ReadSerial is async void and returns at its first await, so all reads run at the
				// same time. Items that already hold a serial, or are still reading, return at
				// once.
				foreach(Item l in Items)
					l.ReadSerial();

				// Sorting compares port numbers as integers, so COM3 comes before COM10.
				SortHelper.Sort(Items, (a, b) => a.ComPort.CompareTo(b.ComPort));

				// IsHasItems is computed from Items, so its change must be raised by hand.
				DoPropertyChanged(nameof(IsHasItems));

				// A selection that is still in the list is kept. Otherwise the first item is
				// selected, or null when the list is empty.
				if(SelectedItem != null && Items.Contains(SelectedItem))
					return;

				SelectedItem = Items.FirstOrDefault();
			});
		}

		public bool IsHasItems
		{
			get { return Items.Count != 0; }
		}

		public Item SelectedItem
		{
			get { return selectedItem; }
			set { Set(ref selectedItem, value); }
		}

		public ICommand RefreshCommand { get; }

		#endregion

		#region nested types

		public sealed class Item : BaseViewModel
		{
			#region fields

			uint? serial;
			bool isSerialReading;

			#endregion

			#region interface

			/// <summary>
			/// Port numbers of zero or less throw ArgumentOutOfRangeException.
			/// </summary>
			internal Item(int comPort)
			{
				if(comPort <= 0)
					throw new ArgumentOutOfRangeException(nameof(comPort));

				ComPort = comPort;
			}

			public int ComPort { get; }

			public string ComPortName
			{
				get { return "COM" + ComPort; }
			}

			public uint? Serial
			{
				get { return serial; }
				private set
				{
					// SerialText is derived from Serial, so it is notified only when Set reports
					// an actual change.
					if(Set(ref serial, value))
						DoPropertyChanged(nameof(SerialText));
				}
			}

			public string SerialText
			{
				get
				{
					if(!Serial.HasValue)
						return string.Empty;
					// The serial is padded to eight digits, so 1234 gives "#00001234". An unread
					// serial gives an empty string.
					return "#" + Serial.Value.ToString("D8");
				}
			}

			internal async void ReadSerial()
			{
				// A serial is read at most once per item. A failed read leaves Serial null, so the
				// next refresh tries again.
				if(isSerialReading || Serial.HasValue)
					return;

				isSerialReading = true;

				try
				{
					uint? value = await Task.Run(
						() =>
						{
							var driver = new PulsarRadiolinkDriver
							{
								Connection = new SerialPortConnection { PortName = ComPortName }
							};

							// The packet service wraps the serial connection. The wrapped provider
							// is assigned back to driver.Connection, so the driver and this method
							// talk through the same layer.
							IConnectionPacketService packetService = ConnectionPacketServiceFactory.Create(driver.Connection);
							IConnectionProvider connection = (driver.Connection = driver.Connection.AppendService(packetService));

							driver.ConfigureLocal();

							bool isConnected = false;
							DateTime start = DateTime.Now;
							// The do-while makes at least one Connect attempt and keeps retrying
							// until one succeeds or three seconds have passed.
							do
							{
								if(connection.Connect())
								{
									isConnected = true;
									break;
								}
							} while((DateTime.Now - start).TotalSeconds < 3);

							if(!isConnected)
								return null;

							try
							{
								uint? result = null;

								// WrapLocalTransactions re-applies local configuration and retries
								// the NetSerial read on bad-content errors.
								driver.WrapLocalTransactions(() => result = driver.NetSerial);

								return result;
							}
							catch(DeviceException)
							{
								return null;
							}
							finally
							{
								// Runs on both success and DeviceException, so the port is
								// released before the task completes.
								connection.Disconnect();
							}
						});

					Serial = value;
				}
				finally
				{
					// Cleared in finally, so an exception from the read does not block later
					// reads.
					isSerialReading = false;
				}
			}

			public override string ToString()
			{
				// This gives text such as "COM5 (#00001234)", or "COM5 ()" while the serial is
				// unread.
				return ComPortName + " (" + SerialText + ")";
			}

			#endregion
		}

		#endregion
	}
}
