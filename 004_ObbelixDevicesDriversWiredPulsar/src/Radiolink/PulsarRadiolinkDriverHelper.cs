/*
 * Sets up Radiolink driver connections. Both modes use a 100 ms write timeout and a repeat count
 * of 1 on the packet service when one is present. Local mode reads with a 100 ms timeout and
 * remote mode with 30 seconds, and ConfigureLocal also sets the driver address to 0.
 * WrapLocalTransactions applies local configuration, then runs an action up to ten times. It
 * retries only on NetworkDeviceBadContentException and throws the last one after the final
 * attempt.
 */
using Obbelix.Connections;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;
using Obbelix.Helpers;

using System;
using System.Diagnostics;

namespace Obbelix.Devices.Drivers.Wired.Pulsar.Radiolink
{
	public static class PulsarRadiolinkDriverHelper
	{
		const int REPEAT_COUNT = 1;
		const int WRITE_TIMEOUT = 100;
		const int READ_TIMEOUT_LOCAL = 100;
		const int READ_TIMEOUT_REMOTE = 30000;

		static void ConfigureConnection(IConnectionProvider connection)
		{
			connection.Stream.WriteTimeout = WRITE_TIMEOUT;
			IConnectionPacketService packetService = ConnectionProviderHelper.GetService<IConnectionPacketService>(connection);
			// Without a packet service, only the stream timeouts are set.
			if(packetService != null)
				packetService.RepeatCount = REPEAT_COUNT;
		}

		public static void ConfigureConnectionLocal(IConnectionProvider connection)
		{
			ConfigureConnection(connection);
			connection.Stream.ReadTimeout = READ_TIMEOUT_LOCAL;
		}

		public static void ConfigureConnectionRemote(IConnectionProvider connection)
		{
			ConfigureConnection(connection);
			connection.Stream.ReadTimeout = READ_TIMEOUT_REMOTE;
		}

		public static void ConfigureLocal(this PulsarRadiolinkDriver driver)
		{
			driver.Address = 0;
			ConfigureConnectionLocal(driver.Connection);
		}

		public static void ConfigureRemote(this PulsarRadiolinkDriver driver)
		{
			ConfigureConnectionRemote(driver.Connection);
		}

		/// <summary>
		/// Exceptions other than NetworkDeviceBadContentException leave on the first attempt, and a
		/// successful run returns at once.
		/// </summary>
		public static void WrapLocalTransactions(this PulsarRadiolinkDriver driver, Action action)
		{
			driver.ConfigureLocal();

			const int ATTEMPTS = 10;
			Debug.Assert(ATTEMPTS > 0);

			for(int t = 1; t <= ATTEMPTS; t++)
			{
				try
				{
					action();
					return;
				}
				catch(NetworkDeviceBadContentException e)
				{
					// этот тип исключений в локальном режиме может появляться из-за излишнего числа повторных
					// запросов, в это случае непонятно какой маркер считать корректным - пробуем сделать запрос еще раз

					if(t >= ATTEMPTS)
						throw e;
				}
			}
		}
	}
}
