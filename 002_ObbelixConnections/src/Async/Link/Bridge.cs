using System;
using Obbelix.Helpers;

namespace Obbelix.Connections.Async.Link
{
	/// <summary>
	/// Мост. Соединяет прием и передачу мостовых сторон.
	/// Реализован как пара соединенных соединений.
	/// </summary>
	internal sealed class Bridge<T>
	{
		/// <summary>
		/// Each side reads its own FIFO and writes into the other side's FIFO, so data written on
		/// PipeA's Tx appears on PipeB's Rx and back.
		/// </summary>
		public Bridge() {
			var pipeA = new Pipe();
			var pipeB = new Pipe();
			pipeA.Other = pipeB;
			pipeB.Other = pipeA;
			this.pipeA = pipeA;
			this.pipeB = pipeB;
		}

		private IAsyncPipe<T> pipeA;
		private IAsyncPipe<T> pipeB;
		public IAsyncPipe<T> PipeA { get { return pipeA; } }
		public IAsyncPipe<T> PipeB { get { return pipeB; } }

		/// <summary>
		/// Always open; IsOpenedChanged never fires, so its subscriptions are ignored.
		/// </summary>
		private sealed class Pipe : IAsyncPipe<T>
		{
			private readonly FifoBuffer<T> fifo;

			public Pipe()
			{
				this.fifo = Settings.AllocateFifo<T>();
				Rx = new RxPath(this);
			}

			private Pipe other;
			/// <summary>
			/// Tx is created once the partner is set, since it writes into the partner's FIFO.
			/// </summary>
			public Pipe Other
			{
				get { return other; }
				set
				{
					other = value;
					Tx = new TxPath(this);
				}
			}
			public bool IsOpened { get { return true; } }
			public event Action IsOpenedChanged
			{
				add { }
				remove { }
			}
			public IAsyncPath<T> Rx { get; }
			public IAsyncPath<T> Tx { get; private set; }


			private sealed class TxPath : IAsyncPath<T>
			{
				private readonly Pipe pipe;
				public TxPath(Pipe pipe)
				{
					this.pipe = pipe;
					// Other is already set when this runs, since Fifo goes through it, so the
					// handler lands on the partner's buffer.
					Fifo.Writeable += () =>
					{
						var handler = AvailableChanged;
						if (handler != null)
							handler();
					};
				}
				/// <summary>
				/// Tx writes into the partner's FIFO, which the partner's Rx reads.
				/// </summary>
				private FifoBuffer<T> Fifo { get { return pipe.Other.fifo; } }

				#region IPath<T>

				public int Available { get { return Fifo.FreeSize(); } }
				public event Action AvailableChanged;
				public int Transfer(T[] data, int offset, int count)
				{
					AsyncPathHelper.CheckTransferArgs(data, offset, count);
					return Helpers.FifoBufferHelper.Push(Fifo, data, offset, count);
				}

				#endregion IPath<T>
			}
			private sealed class RxPath : IAsyncPath<T>
			{
				private readonly Pipe pipe;
				public RxPath(Pipe pipe)
				{
					this.pipe = pipe;
					Fifo.Readable += () =>
					{
						var handler = AvailableChanged;
						if (handler != null)
							handler();
					};
				}
				/// <summary>
				/// Rx reads its own pipe's FIFO, the same buffer the partner's Tx fills, so each
				/// direction has one buffer.
				/// </summary>
				private FifoBuffer<T> Fifo { get { return pipe.fifo; } }

				#region IPath<T>

				public int Available { get { return Fifo.FillSize; } }
				public event Action AvailableChanged;
				public int Transfer(T[] data, int offset, int count)
				{
					AsyncPathHelper.CheckTransferArgs(data, offset, count);
					return Helpers.FifoBufferHelper.Pop(Fifo, data, offset, count);
				}

				#endregion IPath<T>
			}
		}
	}
}
