/*
 * Carries out the dashboard commands of the pulse counter: refreshing and resetting device error
 * flags and per-channel noise error counters. Each method does its device work inside a lambda
 * passed to CreateConnectionTask. Reads store results in nullable locals, and after the await the
 * method finalizes its command and writes those results into dashboard items by fixed index.
 * Writes are wrapped in DriverProcessingPrivileged and update the dashboard text themselves. The
 * item indexes depend on the dashboards built in the constructor: errorsInfoDashboard has two
 * items, and pulseInputsInfoDashboard has three items, or six when ChannelsCount is C6. For that
 * reason every access to channels 4 to 6 is guarded by the same C6 check.
 */
using System;
using System.Threading.Tasks;
using Obbelix.Devices.Drivers.Wired.Pulsar;
using Obbelix.Devices.Drivers.Wired.Pulsar.PulseCounter;
using static Obbelix.Devices.Wpf.View.Pulsar.SummaryInfoModel;
using Obbelix.Helpers.Commands;
using Obbelix.Helpers.Model;

namespace Obbelix.Devices.Wpf.Model.Wired.Pulsar.PulseCounter
{
	public partial class PulseCounterModel
	{
		private async void RefreshErrorsInfoDashboard()
		{
			// Rebuilding the two items empties the old text, so a failed read leaves blanks
			// instead of stale values; ErrorsDashboardDisplayData writes to indexes 0 and 1 and
			// needs both items to exist.
			errorsInfoDashboard.Items.Clear();
			errorsInfoDashboard.Add("Текущие ошибки", null);
			errorsInfoDashboard.Add("Накопленные ошибки", null);
			uint? currentErrors = null;
			uint? accumulatedErrors = null;
			await CreateConnectionTask(() =>
			{
				var driver = CreateDriver();
				Log.Message("Чтение текущих ошибок устройства «{0}»...", LoggerLevel.Debug, this);
				// Current errors come from a channel read, while accumulated errors below come
				// from a driver property.
				var channels = driver.NetReadChannels(new PulsarDeviceDriver.ChannelInfo[] { PulseCounterDriver.ErrorsChannelInfo });
				// The channel value is cast to uint, so the driver must return a boxed uint for
				// the errors channel.
				currentErrors = (uint)channels[PulseCounterDriver.ErrorsChannelInfo];
				Log.Message("Успешно прочитаны текущие ошибки устройства «{0}»", LoggerLevel.Info);
				Log.Message("Чтение накопленных ошибок устройства «{0}»...", LoggerLevel.Debug, this);
				accumulatedErrors = driver.NetAccumulatedErrors;
				Log.Message("Успешно прочитаны накопленные ошибки устройства «{0}»", LoggerLevel.Info);
			});

			// The command is finalized before the display is updated, and even when the variables
			// are still null.
			errorsInfoDashboard.RefreshCommand.AsyncFinalize();

			// A null value skips its item, so the item keeps the null content set above.
			ErrorsDashboardDisplayData(currentErrors, accumulatedErrors);
		}

		private void ErrorsDashboardDisplayData(uint? currentErrors, uint? accumulatedErrors)
		{
			// Builds one line per set bit in the mask, using errorsNames or "неизвестная ошибка"
			// for bits without a name, such as bit 5. For example, with bits 0 and 3 set the text
			// is "сброс" and "низкий заряд батареи" on two lines.
			string ErrorsToString(uint mask)
			{
				var stringBuilder = new System.Text.StringBuilder();
				var bits = Obbelix.Helpers.Bitmask.Parse32(mask);
				for (byte i = 0; i < bits.Length; i++)
				{
					if (bits[i])
					{
						if (errorsNames.TryGetValue(i, out var error))
							stringBuilder.AppendLine(error);
						else
							stringBuilder.AppendLine("неизвестная ошибка");
					}
				}
				// AppendLine ends every line with Environment.NewLine; removing two characters
				// drops the final "\r\n" on Windows so the text has no trailing blank line.
				if (stringBuilder.Length > 0)
					stringBuilder.Remove(stringBuilder.Length - 2, 2);
				string str = stringBuilder.ToString();
				// A mask with no set bits produces an empty builder and is shown as "ошибок нет".
				if (string.IsNullOrEmpty(str))
					str = "ошибок нет";
				return str;
			}
			if (errorsInfoDashboard == null)
				throw new ArgumentNullException(nameof(errorsInfoDashboard));
			if (currentErrors != null)
				errorsInfoDashboard.Items[0].Content = ErrorsToString(currentErrors.Value);
			if (accumulatedErrors != null)
				errorsInfoDashboard.Items[1].Content = ErrorsToString(accumulatedErrors.Value);
		}

		private System.Windows.Input.ICommand ResetErrorsCommand { get; }

		private async void ResetErrors()
		{
			await CreateConnectionTask(() =>
			{
				var driver = CreateDriver();
				Log.Message("Сброс накопленных ошибок устройства «{0}»...", LoggerLevel.Debug, this);
				DriverProcessingPrivileged(() =>
				{
					driver.NetAccumulatedErrors = 0;
				});
				Log.Message("Успешно сброшены накопленные ошибки устройства «{0}»", LoggerLevel.Info);
				// After the reset, the accumulated-errors item shows the text of the
				// current-errors item instead of being read again from the device.
				errorsInfoDashboard.Items[1].Content = errorsInfoDashboard.Items[0].Content;
			});

			ResetErrorsCommand.AsyncFinalize();
		}

		private async void RefreshPulseInputsInfoDashboard()
		{
			uint? errorsChannel1 = null;
			uint? errorsChannel2 = null;
			uint? errorsChannel3 = null;
			uint? errorsChannel4 = null;
			uint? errorsChannel5 = null;
			uint? errorsChannel6 = null;
			await CreateConnectionTask(() =>
			{
				var driver = CreateDriver();
				Log.Message("Чтение количества ошибок шума по каналам устройства «{0}»...", LoggerLevel.Debug, this);
				errorsChannel1 = driver.NetChannel1ErrorsCount;
				errorsChannel2 = driver.NetChannel2ErrorsCount;
				errorsChannel3 = driver.NetChannel3ErrorsCount;
				// Channels 4 to 6 are only read on six-channel devices; on three-channel devices
				// their variables stay null and are never displayed.
				if (ChannelsCount == ChannelsCount.C6)
				{
					errorsChannel4 = driver.NetChannel4ErrorsCount;
					errorsChannel5 = driver.NetChannel5ErrorsCount;
					errorsChannel6 = driver.NetChannel6ErrorsCount;
				}
				Log.Message("Успешно прочитано количество ошибок шума по каналам устройства «{0}»", LoggerLevel.Info);
			});

			pulseInputsInfoDashboard.RefreshCommand.AsyncFinalize();

			// A variable still null after the await shows "ошибка чтения" in place of a count.
			pulseInputsInfoDashboard.Items[0].Content = errorsChannel1?.ToString() ?? "ошибка чтения";
			pulseInputsInfoDashboard.Items[1].Content = errorsChannel2?.ToString() ?? "ошибка чтения";
			pulseInputsInfoDashboard.Items[2].Content = errorsChannel3?.ToString() ?? "ошибка чтения";
			// Items 3 to 5 exist only when the constructor added them for C6, so this guard must
			// match the constructor's.
			if (ChannelsCount == ChannelsCount.C6)
			{
				pulseInputsInfoDashboard.Items[3].Content = errorsChannel4?.ToString() ?? "ошибка чтения";
				pulseInputsInfoDashboard.Items[4].Content = errorsChannel5?.ToString() ?? "ошибка чтения";
				pulseInputsInfoDashboard.Items[5].Content = errorsChannel6?.ToString() ?? "ошибка чтения";
			}
		}

		private System.Windows.Input.ICommand ResetAllPulseInputsErrorsCommand { get; }

		private async void ResetAllPulseInputsErrors()
		{
			await CreateConnectionTask(() =>
			{
				var driver = CreateDriver();
				Log.Message("Сброс ошибок шума по трем каналам устройства «{0}»...", LoggerLevel.Debug, this);
				DriverProcessingPrivileged(() =>
				{
					driver.NetChannel1ErrorsCount = 0;
					driver.NetChannel2ErrorsCount = 0;
					driver.NetChannel3ErrorsCount = 0;
					if (ChannelsCount == ChannelsCount.C6)
					{
						driver.NetChannel4ErrorsCount = 0;
						driver.NetChannel5ErrorsCount = 0;
						driver.NetChannel6ErrorsCount = 0;
					}
				});
				Log.Message("Успешно сброшены ошибки шума по трем каналам устройства «{0}»", LoggerLevel.Info);
				// The counters are shown as zero right after the write rather than read back from
				// the device.
				pulseInputsInfoDashboard.Items[0].Content = "0";
				pulseInputsInfoDashboard.Items[1].Content = "0";
				pulseInputsInfoDashboard.Items[2].Content = "0";
				if (ChannelsCount == ChannelsCount.C6)
				{
					pulseInputsInfoDashboard.Items[3].Content = "0";
					pulseInputsInfoDashboard.Items[4].Content = "0";
					pulseInputsInfoDashboard.Items[5].Content = "0";
				}
			});

			ResetAllPulseInputsErrorsCommand.AsyncFinalize();
		}

		private System.Windows.Input.ICommand ResetPulseInputsErrorsChannel1Command { get; }

		private async void ResetPulseInputsErrorsChannel1()
		{
			await ResetPulseInputsErrorsChannel(driver => driver.NetChannel1ErrorsCount = 0, 1);

			ResetPulseInputsErrorsChannel1Command.AsyncFinalize();
		}

		private System.Windows.Input.ICommand ResetPulseInputsErrorsChannel2Command { get; }

		private async void ResetPulseInputsErrorsChannel2()
		{
			await ResetPulseInputsErrorsChannel(driver => driver.NetChannel2ErrorsCount = 0, 2);

			ResetPulseInputsErrorsChannel2Command.AsyncFinalize();
		}

		private System.Windows.Input.ICommand ResetPulseInputsErrorsChannel3Command { get; }

		private async void ResetPulseInputsErrorsChannel3()
		{
			await ResetPulseInputsErrorsChannel(driver => driver.NetChannel3ErrorsCount = 0, 3);

			ResetPulseInputsErrorsChannel3Command.AsyncFinalize();
		}

		private System.Windows.Input.ICommand ResetPulseInputsErrorsChannel4Command { get; }

		private async void ResetPulseInputsErrorsChannel4()
		{
			await ResetPulseInputsErrorsChannel(driver => driver.NetChannel4ErrorsCount = 0, 4);

			ResetPulseInputsErrorsChannel4Command.AsyncFinalize();
		}

		private System.Windows.Input.ICommand ResetPulseInputsErrorsChannel5Command { get; }

		private async void ResetPulseInputsErrorsChannel5()
		{
			await ResetPulseInputsErrorsChannel(driver => driver.NetChannel5ErrorsCount = 0, 5);

			ResetPulseInputsErrorsChannel5Command.AsyncFinalize();
		}

		private System.Windows.Input.ICommand ResetPulseInputsErrorsChannel6Command { get; }

		private async void ResetPulseInputsErrorsChannel6()
		{
			await ResetPulseInputsErrorsChannel(driver => driver.NetChannel6ErrorsCount = 0, 6);

			ResetPulseInputsErrorsChannel6Command.AsyncFinalize();
		}

		/// <summary>
		/// channelNumber is 1-based and picks the dashboard item at channelNumber - 1, e.g. 4
		/// writes Items[3], which exists only on six-channel devices; resetAction receives the
		/// driver created here and runs in privileged processing.
		/// </summary>
		private async Task ResetPulseInputsErrorsChannel(Action<PulseCounterDriver> resetAction, int channelNumber)
		{
			await CreateConnectionTask(() =>
			{
				var driver = CreateDriver();
				Log.Message("Сброс ошибок шума канала {0} устройства «{1}»...", LoggerLevel.Debug, channelNumber, this);
				DriverProcessingPrivileged(() =>
				{
					resetAction(driver);
				});
				Log.Message("Успешно сброшены ошибки шума канала {0}", LoggerLevel.Info, channelNumber);
				pulseInputsInfoDashboard.Items[channelNumber - 1].Content = "0";
			});
		}
	}
}
