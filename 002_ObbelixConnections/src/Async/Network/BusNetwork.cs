using System;
using System.Linq;

namespace Obbelix.Connections.Async.Network
{
	/// <summary>
	/// Шина. Дублирует прием одного соединения на прием всех других.
	/// </summary>
	public sealed class BusNetwork<T> : PipeNetwork<T>
	{
		/// <summary>
		/// Repeatedly takes the first pipe holding received data and copies one chunk to the Tx of
		/// every other open pipe, sized by the smallest free space among them. With Rx 10 and
		/// targets free 4 and 7, 4 items move.
		/// </summary>
		protected override void DoPipesProcessing()
		{
			while (true)
			{
				var rxPipe = Pipes.FirstOrDefault(p => p.Rx.Available > 0);
				if (rxPipe == null)
					break;
				var txPaths = Pipes.Where(p => p != rxPipe && p.Tx.Available >= 0).Select(p => p.Tx).ToList();
				if (txPaths.Count<= 0)
					break;
				int transfer = txPaths.Min(p => p.Available);
				if (transfer <= 0)
					break;
				transfer = Math.Min(transfer, rxPipe.Rx.Available);
				var data = new T[transfer];
				rxPipe.Rx.TransferExactly(data, 0, transfer);
				foreach (var tx in txPaths)
					tx.TransferExactly(data, 0, transfer);
			}
		}
	}
}
