/*
 * Exposes a serial port as an asynchronous byte pipe with one FIFO per direction. Opening the port
 * starts a loop on each path: the Rx loop reads from the port stream into its FIFO, and the Tx
 * loop writes whatever the Tx FIFO holds to the stream. A loop stops when the port closes, or when
 * its FIFO is full (Rx) or empty (Tx). FIFO events restart it once a consumer pops or a producer
 * pushes. A zero-length result or an IOException on the current stream closes the port, which
 * notifies subscribers.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using Obbelix.Helpers;

namespace Obbelix.Connections.Async.Link
{
	public sealed class ComPort : IAsyncPipe<byte>
	{
		private Stream portStream;
		private readonly SerialPort port;
		private readonly RxPath rxPath;
		private readonly TxPath txPath;

		public ComPort()
		{
			this.port = new SerialPort();
			this.rxPath = new RxPath(this);
			this.txPath = new TxPath(this);
		}

		#region IAsyncPipe

		public bool IsOpened
		{
			get { return port.IsOpen; }
			set
			{
				// Subscribers get IsOpenedChanged first, then both paths report new availability,
				// since Available switches between -1 and a real count.
				void Notify()
				{
					var handler = IsOpenedChanged;
					if (handler != null)
						handler();
					txPath.DoAvailableChanged();
					rxPath.DoAvailableChanged();
				}

				if (port.IsOpen == value)
					return;
				if (value)
				{
					try
					{
						// Only IOException is caught; a failed open closes the port again and
						// raises no notification, so IsOpened stays false.
						port.Open();
						portStream = port.BaseStream;
					}
					catch (IOException)
					{
						port.Close();
						return;
					}
					Notify();
					// The loops start after Notify, so subscribers already see the port as open;
					// Pool yields first, so the setter returns before any read.
					rxPath.Pool();
					txPath.Pool();
				}
				else
				{
					port.Close();
					portStream = null;
					Notify();
				}
			}
		}
		public event Action IsOpenedChanged;
		public string Name { get { return port.PortName; } set { port.PortName = value; } }
		public int Baudrate { get { return port.BaudRate; } set { port.BaudRate = value; } }
		public int DataBits { get { return port.DataBits; } set { port.DataBits = value; } }
		public Parity Parity { get { return port.Parity; } set { port.Parity = value; } }
		public StopBits StopBits { get { return port.StopBits; } set { port.StopBits = value; } }
		public IAsyncPath<byte> Rx { get { return rxPath; } }
		public IAsyncPath<byte> Tx { get { return txPath; } }

		#endregion IAsyncPipe

		private abstract class Path : IAsyncPath<byte>
		{
			private bool isPooling;
			protected readonly ComPort parent;
			protected readonly FifoBuffer<byte> fifo;

			protected Path(ComPort parent)
			{
				if (parent == null)
					throw new ArgumentNullException("parent");
				this.parent = parent;
				this.fifo = Settings.AllocateFifo<byte>();
			}
			public void Reset() { fifo.Reset(); }
			public async void Pool()
			{
				// A call while a loop is running returns at once, so FIFO events firing mid-loop
				// cannot start a second loop on the same path.
				if (isPooling)
					return;
				isPooling = true;
				try
				{
					await Task.Yield();
				
					while (parent.IsOpened && IsCanPool())
					{
						// The stream is captured so a result from a stream closed or replaced
						// during the await is dropped instead of being committed or closing the
						// new port.
						var stream = parent.portStream;
						try
						{
							int transfer = await TransferAsync(stream);
							if (stream != parent.portStream)
								continue;
							if (transfer > 0)
							{
								Comint(transfer);
								continue;
							}
						}
						catch (IOException)
						{
							if (stream != parent.portStream)
								continue;
						}
						// Reached on a zero-length transfer or an IOException on the still-current
						// stream; closing makes the loop condition fail on the next check.
						parent.IsOpened = false;
					}
				}
				finally
				{
					isPooling = false;
				}
			}

			public void DoAvailableChanged()
			{
				var handler = availableChanged;
				if (handler != null)
					handler();
			}

			protected abstract bool IsCanPool();
			protected abstract Task<int> TransferAsync(Stream stream);
			protected abstract void Comint(int transfer);

			#region IPath

			private Action availableChanged;

			int IAsyncPath<byte>.Available
			{
				get
				{
					// -1 marks a closed port, distinct from 0, which means open but nothing to
					// read or no room.
					if (!parent.IsOpened)
						return -1;
					return GetAvailableCount();
				}
			}
			event Action IAsyncPath<byte>.AvailableChanged
			{
				add { availableChanged += value; }
				remove { availableChanged -= value; }
			}
			int IAsyncPath<byte>.Transfer(byte[] data, int offset, int count)
			{
				AsyncPathHelper.CheckTransferArgs(data, offset, count);
				if (!parent.IsOpened)
					return 0;
				return Transfer(data, offset, count);
			}
			protected abstract int GetAvailableCount();
			protected abstract int Transfer(byte[] data, int offset, int count);

			#endregion IPath
		}
		private sealed class RxPath : Path
		{
			byte[] buffer;

			public RxPath(ComPort parent) : base(parent)
			{
				// Sized to the whole FIFO, so a read of FreeSize() items always fits.
				this.buffer = new byte[this.fifo.Buffer.Length];
				// Popping frees space, so the read loop resumes after it stopped on a full FIFO.
				this.fifo.Writeable += Pool;
				this.fifo.Readable += DoAvailableChanged;
			}
			protected override bool IsCanPool() { return fifo.IsWriteable(); }
			protected override Task<int> TransferAsync(Stream stream) { return parent.portStream.ReadAsync(buffer, 0, fifo.FreeSize()); }
			protected override void Comint(int transfer) { fifo.Push(buffer, 0, transfer); }
			protected override int GetAvailableCount() { return fifo.FillSize; }
			protected override int Transfer(byte[] data, int offset, int count) { return fifo.Pop(data, offset, count); }
		}
		private sealed class TxPath : Path
		{
			public TxPath(ComPort parent) : base(parent)
			{
				this.fifo.Readable += Pool;
				this.fifo.Writeable += DoAvailableChanged;
			}
			protected override bool IsCanPool() { return fifo.IsReadable(); }
			protected override async Task<int> TransferAsync(Stream stream)
			{
				// The count is taken before the write, so Comint removes exactly the items handed
				// to the stream.
				int size = fifo.FillSize;
				await parent.portStream.WriteAsync(fifo.Buffer, 0, fifo.FillSize);
				return size;
			}
			/// <summary>
			/// Items leave the FIFO only after WriteAsync completes.
			/// </summary>
			protected override void Comint(int transfer) { fifo.Poped(transfer); }
			protected override int GetAvailableCount() { return fifo.FreeSize(); }
			protected override int Transfer(byte[] data, int offset, int count) { return fifo.Push(data, offset, count); }
		}
	}
}
