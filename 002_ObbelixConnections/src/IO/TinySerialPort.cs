/*
 * Wraps a System.IO.Ports SerialPort so callers get plain results instead of exceptions. The port
 * name is held separately and given to the port only when Connected is set true. Every transfer
 * goes through Io, which turns a closed port or an I/O fault into -1 and a timeout into 0. Line
 * settings map this class's own enums onto the library's. The modem-line state joins three lines
 * read live with a ring that the PinChanged handler latches until SignalInputs is next read.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace Obbelix.Connections.IO
{
    public enum SerialInputLine { CTS, DSR, RI, CD }

    /// <summary>
    /// Serial port with plain results instead of exceptions: opening a missing port leaves it
    /// closed, Read and Write return the bytes moved, 0 on timeout and -1 when the port is lost.
    /// </summary>
    public sealed class TinySerialPort : IDisposable
    {
        public enum ParityType { None, Odd, Even, Mark, Space }

        public enum StopBitsType { One, OnePointFive, Two }

        /// <summary>
        /// Each member is a separate bit, so several lines can be reported together in one value.
        /// </summary>
        [Flags]
        public enum ModemLines { CTS = 0x10, DSR = 0x20, RING = 0x40, RLSD = 0x80 }

        readonly SerialPort port = new SerialPort();
        /// <summary>
        /// Held apart from the port's own name so a new name can be set while closed; it is applied
        /// at the next open.
        /// </summary>
        string portName;
        /// <summary>
        /// The port reports RING only as a change, so a ring is kept until SignalInputs is read.
        /// </summary>
        bool ring;

        public TinySerialPort(string name)
        {
            portName = name;
            // The library raises PinChanged on a secondary thread, so ring is written there and
            // read by whoever calls SignalInputs.
            port.PinChanged += delegate(object sender, SerialPinChangedEventArgs e)
            {
                if (e.EventType == SerialPinChange.Ring)
                    ring = true;
            };
        }

        public string PortName
        {
            get { return portName; }
            set
            {
                if (port.IsOpen)
                    throw new InvalidOperationException("port is open");
                portName = value;
            }
        }

        public int RxTimeout
        {
            get { return port.ReadTimeout; }
            set { port.ReadTimeout = value; }
        }

        public int TxTimeout
        {
            get { return port.WriteTimeout; }
            set { port.WriteTimeout = value; }
        }

        public int Baudrate
        {
            get { return port.BaudRate; }
            set { port.BaudRate = value; }
        }

        public ParityType Parity
        {
            // The cast relies on both enums listing None, Odd, Even, Mark and Space in the same
            // order.
            get { return (ParityType)port.Parity; }
            set { port.Parity = (Parity)value; }
        }

        public StopBitsType StopBits
        {
            get
            {
                // The library's StopBits numbers its members differently and also has None, so
                // values are mapped by name; None and anything else read back as One.
                switch (port.StopBits)
                {
                    case System.IO.Ports.StopBits.OnePointFive:
                        return StopBitsType.OnePointFive;
                    case System.IO.Ports.StopBits.Two:
                        return StopBitsType.Two;
                    default:
                        return StopBitsType.One;
                }
            }
            set
            {
                switch (value)
                {
                    case StopBitsType.One:
                        port.StopBits = System.IO.Ports.StopBits.One;
                        break;
                    case StopBitsType.OnePointFive:
                        port.StopBits = System.IO.Ports.StopBits.OnePointFive;
                        break;
                    case StopBitsType.Two:
                        port.StopBits = System.IO.Ports.StopBits.Two;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value");
                }
            }
        }

        public int DataBits
        {
            get { return port.DataBits; }
            set { port.DataBits = value; }
        }

        /// <summary>
        /// Setting true opens the port; when it can't be opened the port stays closed.
        /// </summary>
        public bool Connected
        {
            get { return port.IsOpen; }
            set
            {
                // Setting the state the port already has does nothing, so a repeated true never
                // reopens or renames an open port.
                if (port.IsOpen == value)
                    return;
                if (value)
                {
                    try
                    {
                        // The held name is applied inside the try, so a bad name ends in the same
                        // closed state as a failed open.
                        port.PortName = portName;
                        port.Open();
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException ||
                        ex is ArgumentException || ex is InvalidOperationException)
                    {
                        // Closing after a failed open leaves the port closed; exceptions of other
                        // types are not caught and reach the caller.
                        Close();
                    }
                }
                else
                    Close();
            }
        }

        /// <summary>
        /// An IOException while closing is swallowed, so an I/O fault during close is not reported.
        /// </summary>
        void Close()
        {
            try
            {
                port.Close();
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Runs io on the open port: a timeout gives 0, a lost port -1.
        /// </summary>
        int Io(Func<int> io)
        {
            // Checked first, so every operation on a closed port gives -1 without calling the
            // library.
            if (!port.IsOpen)
                return -1;
            try
            {
                return io();
            }
            catch (TimeoutException)
            {
                return 0;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException ||
                ex is UnauthorizedAccessException)
            {
                return -1;
            }
        }

        public int Read(byte[] data, int offset, int count)
        {
            // The library's Read returns at least one byte or throws on timeout, so the result is
            // the number of bytes read, 0 or -1.
            return Io(delegate { return port.Read(data, offset, count); });
        }

        public int Write(byte[] data, int offset, int count)
        {
            // The library writes the whole range or throws, so success reports count and a timeout
            // reports 0.
            return Io(delegate { port.Write(data, offset, count); return count; });
        }

        public bool DiscardRxBuffer()
        {
            // The delegate returns 1 so that only a completed discard on an open port gives true.
            return Io(delegate { port.DiscardInBuffer(); return 1; }) > 0;
        }

        public bool DiscardTxBuffer()
        {
            return Io(delegate { port.DiscardOutBuffer(); return 1; }) > 0;
        }

        /// <summary>
        /// The modem input lines, or null when the port is not open.
        /// </summary>
        public ModemLines? SignalInputs
        {
            get
            {
                if (!port.IsOpen)
                    return null;
                try
                {
                    // Starts with no bits set; each holding line adds its bit, and CD is reported
                    // as RLSD.
                    ModemLines lines = 0;
                    if (port.CtsHolding)
                        lines |= ModemLines.CTS;
                    if (port.DsrHolding)
                        lines |= ModemLines.DSR;
                    if (port.CDHolding)
                        lines |= ModemLines.RLSD;
                    if (ring)
                        lines |= ModemLines.RING;
                    // The latched ring is cleared only after the lines were read, so one ring
                    // shows up once; a fault before this line keeps it latched.
                    ring = false;
                    return lines;
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException)
                {
                    return null;
                }
            }
        }

        public bool SignalRTS
        {
            get { return port.RtsEnable; }
            set { port.RtsEnable = value; }
        }

        public bool SignalDTR
        {
            get { return port.DtrEnable; }
            set { port.DtrEnable = value; }
        }

        public void Dispose()
        {
            port.Dispose();
        }
    }
}
