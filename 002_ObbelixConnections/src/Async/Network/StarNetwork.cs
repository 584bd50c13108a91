/*
 * Routes each member's received data into a Primary pipe and broadcasts the Primary's received
 * data to all open members. The Primary's events are subscribed separately from Pipes.
 */
using System;
using System.Linq;

namespace Obbelix.Connections.Async.Network
{
	/// <summary>
	/// Звезда. Соединит прием и передачу всех подсоединенных стран через выделенное соединение.
	/// </summary>
	public sealed class StarNetwork<T> : PipeNetwork<T>
	{
		private IAsyncPipe<T> primary;
		public IAsyncPipe<T> Primary
		{
			get { return primary; }
			set
			{
				if (primary == value)
					return;

				if (primary != null)
				{
					primary.IsOpenedChanged -= DoPipesProcessing;
					primary.Rx.AvailableChanged -= DoPipesProcessing;
					primary.Tx.AvailableChanged -= DoPipesProcessing;
				}
				primary = value;
				if (primary != null)
				{
					primary.IsOpenedChanged += DoPipesProcessing;
					primary.Rx.AvailableChanged += DoPipesProcessing;
					primary.Tx.AvailableChanged += DoPipesProcessing;
				}
				DoPipesProcessing();
			}
		}

		protected override void DoPipesProcessing()
		{
			if (Primary == null)
				return;
			var primaryTx = Primary.Tx;
			while (true)
			{
				var rx = Pipes.Select(p => p.Rx).FirstOrDefault(p => p.Available > 0);
				if (rx == null)
					break;
				// A closed Primary reports -1 here, which ends the loop, so member data stays
				// buffered until it can go out.
				int transfer = Math.Min(rx.Available, primaryTx.Available);
				if (transfer <= 0)
					break;
				var data = new T[transfer];
				rx.TransferExactly(data, 0, transfer);
				primaryTx.TransferExactly(data, 0, transfer);
			}

			var primaryRx = Primary.Rx;
			while (true)
			{
				var txs = Pipes.Select(p => p.Tx).Where(p => p.Available >= 0).ToList();
				if (txs.Count <= 0)
					break;
				// Each chunk must fit the fullest open member. With free space 3 and 8 and 5 items
				// waiting on Primary, 3 go to both; the next pass sees 0 free and stops.
				int transfer = txs.Min(p => p.Available);
				if (transfer <= 0)
					break;
				transfer = Math.Min(transfer, primaryRx.Available);
				if (transfer <= 0)
					break;
				var data = new T[transfer];
				primaryRx.TransferExactly(data, 0, transfer);
				foreach (var tx in txs)
					tx.TransferExactly(data, 0, transfer);
			}
		}
	}
}
