/*
 * Presents a source pipe of TSource as a pipe of TDest, with subclasses supplying the two paths
 * that convert between the element types. The Pipe setter moves subscriptions from the old source
 * to the new one, so source events reach the paths' SourceAvailableChanged, and the open state
 * mirrors the source's. While the transport is closed, Path reports -1 availability and
 * zero-length transfers. The FIFO variants buffer converted items. After a consumer pops from Rx
 * or pushes into Tx, they call SourceAvailableChanged so the subclass can move more data to or
 * from the source.
 */
using System;

namespace Obbelix.Connections.Async.Transport
{
	/// <summary>
	/// Трансформирует <typeparamref name="TSource"/> в <typeparamref name="TDest"/>.
	/// </summary>
	public abstract class PipeTransport<TSource, TDest> : IAsyncPipe<TDest>
	{
		private bool isOpened;
		private IAsyncPipe<TSource> pipe;

		public IAsyncPipe<TSource> Pipe
		{
			get { return pipe; }
			set
			{
				if (pipe == value)
					return;
				if (pipe != null)
				{
					pipe.IsOpenedChanged -= IsOpenedSync;
					pipe.Rx.AvailableChanged -= RxPath.SourceAvailableChanged;
					pipe.Tx.AvailableChanged -= TxPath.SourceAvailableChanged;
				}
				// Buffered items came from the old source, so both paths are cleared before the
				// new one is attached.
				RxPath.Reset();
				TxPath.Reset();
				pipe = value;
				if (pipe != null)
				{
					pipe.IsOpenedChanged += IsOpenedSync;
					pipe.Rx.AvailableChanged += RxPath.SourceAvailableChanged;
					pipe.Tx.AvailableChanged += TxPath.SourceAvailableChanged;
				}
				// Runs after the swap, so setting or clearing the source raises IsOpenedChanged
				// only if the resulting state differs.
				IsOpenedSync();
			}
		}
		public IAsyncPath<TDest> Rx { get { return RxPath; } }
		public IAsyncPath<TDest> Tx { get { return TxPath; } }

		public bool IsOpened { get { return IsPipeExists && Pipe.IsOpened; } }
		public event Action IsOpenedChanged;
		private bool IsPipeExists { get { return Pipe != null; } }

		private void IsOpenedSync()
		{
			// The cached flag turns repeated source notifications into at most one event per real
			// change.
			if (isOpened == IsOpened)
				return;
			isOpened = IsOpened;
			DoIsOpenedChanged();
		}

		protected virtual void DoIsOpenedChanged()
		{
			Action handler = IsOpenedChanged;
			if (handler != null)
				handler();
			// Обязательно, так как выход считается доступным когда закрыт вход.
			TxPath.DestAvailableChanged();
			// На всякий случай.
			RxPath.DestAvailableChanged();
		}

		protected abstract Path RxPath { get; }
		protected abstract Path TxPath { get; }

		protected abstract class Path : IAsyncPath<TDest>
		{
			protected readonly PipeTransport<TSource, TDest> transport;
			private Action availableChanged;

			protected Path(PipeTransport<TSource, TDest> transport)
			{
				if (transport == null)
					throw new ArgumentNullException(nameof(transport));

				this.transport = transport;
			}

			protected abstract int Available { get; }
			public abstract void Reset();
			public abstract void SourceAvailableChanged();
			public void DestAvailableChanged()
			{
				Action handler = availableChanged;
				if (handler != null)
					handler();
			}
			protected abstract int Transfer(TDest[] data, int offset, int count);


			#region IPath<TDest>

			int IAsyncPath<TDest>.Available
			{
				get
				{
					// -1 tells callers the transport is closed, as opposed to 0 for open with
					// nothing available.
					if (!transport.IsOpened)
						return -1;
					return Available;
				}
			}
			event Action IAsyncPath<TDest>.AvailableChanged
			{
				add { availableChanged += value; }
				remove { availableChanged -= value; }
			}
			int IAsyncPath<TDest>.Transfer(TDest[] data, int offset, int count)
			{
				AsyncPathHelper.CheckTransferArgs(data, offset, count);
				if (!transport.IsOpened)
					return 0;
				return Transfer(data, offset, count);
			}

			#endregion IPath<TDest>
		}
		protected abstract class FifoPath : Path
		{
			protected FifoPath(PipeTransport<TSource, TDest> transport) : base(transport)
			{
				Fifo = Settings.AllocateFifo<TDest>();
			}

			public override void Reset() { Fifo.Reset(); }

			protected Helpers.FifoBuffer<TDest> Fifo { get; }
		}
		protected abstract class RxFifoPath : FifoPath
		{
			protected RxFifoPath(PipeTransport<TSource, TDest> transport) : base(transport)
			{
				Fifo.Readable += DestAvailableChanged;
			}

			protected sealed override int Available { get { return Fifo.FillSize; } }

			protected sealed override int Transfer(TDest[] data, int offset, int count)
			{
				count = Helpers.FifoBufferHelper.Pop(Fifo, data, offset, count);
				// Freed space may let the subclass pull more converted items from the source.
				if (count > 0)
					SourceAvailableChanged();
				return count;
			}
		}
		protected abstract class TxFifoPath : FifoPath
		{
			protected TxFifoPath(PipeTransport<TSource, TDest> transport) : base(transport)
			{
				Fifo.Writeable += DestAvailableChanged;
			}

			protected abstract void CheckInput(TDest item);
			protected sealed override int Available { get { return Helpers.FifoBufferHelper.FreeSize(Fifo); } }

			protected sealed override int Transfer(TDest[] data, int offset, int count)
			{
				count = Helpers.FifoBufferHelper.Push(Fifo, data, offset, count);
				// New items may now be converted and sent to the source.
				if (count > 0)
					SourceAvailableChanged();
				return count;
			}
		}
	}
}
