/*
 * Serial-port connection built on a TinySerialPort. Opening and closing the port follow the
 * connection state, and transfers go through IoPool with a short timeout on each port call. The
 * connection itself is its own service: it exposes line parameters, modem signals and cached
 * settings. Each parameter setter skips unchanged values and sends real changes through
 * ModifyParams. SaveSettingsToCache and LoadSettingsFromCache depend on the same argument order.
 */
using System;
using System.Collections.Generic;
using Obbelix.Connections.IO;
using Obbelix.Connections.Model;
using Obbelix.Connections.Model.Services;

namespace Obbelix.Connections
{
    public sealed class SerialPortConnection :
        IoBaseConnection,
        IConnectionSerialParamService,
        IConnectionSerialLineService
    {
        readonly TinySerialPort port;

        public SerialPortConnection()
        {
            // The port's Rx and Tx timeouts are set to the short internal value so that one Read
            // or Write returns soon. The total wait is governed by IoPool and ReadTimeout or
            // WriteTimeout. The helper receives this only after port is assigned, because every
            // parameter property dereferences port.
            port = new TinySerialPort(null) { RxTimeout = IO_INTERNAL_TIMEOUT, TxTimeout = IO_INTERNAL_TIMEOUT };
            ConnectionProviderHelper.SetDefaultSettings(this);
        }

        /// <summary>
        /// The connection implements its serial services itself, so the sequence yields just this
        /// one object.
        /// </summary>
        protected override IEnumerable<IConnectionService> Services
        {
            get
            {
                yield return this;
            }
        }

        protected override bool StateChanging(ConnectionState state)
        {
            switch (state)
            {
                // The port's own Connected flag is returned instead of true, so a port that fails
                // to open reports the connect as refused.
                case ConnectionState.Connected:
                    port.Connected = true;
                    return port.Connected;
                case ConnectionState.Suspended:
                    // Suspending is refused for a serial port.
                    return false;
                case ConnectionState.Disconnected:
                    port.Connected = false;
                    return true;
                default:
                    throw new NotImplementedException();
            }
        }

        protected override int Transfer(TransferDirection transferDirection, byte[] data, int offset, int count)
        {
            // A closed port returns -1 at once without entering IoPool. IoPool uses the same value
            // for a lost link.
            if (!port.Connected)
                return -1;

            Func<int> io;
            switch (transferDirection)
            {
                case TransferDirection.Read:
                    io = delegate { return port.Read(data, offset, count); };
                    break;
                case TransferDirection.Write:
                    io = delegate { return port.Write(data, offset, count); };
                    break;
                default:
                    throw new ArgumentOutOfRangeException("transferDirection");
            }
            return IoPool(transferDirection, io);
        }

        protected override bool Purge(TransferDirection transferDirection)
        {
            bool res;
            switch (transferDirection)
            {
                case TransferDirection.Read:
                    res = port.DiscardRxBuffer();
                    break;
                case TransferDirection.Write:
                    res = port.DiscardTxBuffer();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("transferDirection");
            }
            // A failed discard is taken to mean the port is lost, and the connection moves to
            // Disconnected.
            if (!res)
                State = ConnectionState.Disconnected;
            return res;
        }

        public override void Dispose()
        {
            port.Dispose();
        }

        public override string ToString()
        {
            return PortName;
        }

        #region IConnectionSerialParamService

        public string PortName
        {
            get { return port.PortName; }
            set
            {
                // Equal values return early so ModifyParams runs only for real changes. Baudrate,
                // Parity, StopBits and DataBits use the same guard.
                if (port.PortName == value)
                    return;
                ModifyParams(delegate { port.PortName = value; });
            }
        }
        public int Baudrate
        {
            get { return port.Baudrate; }
            set
            {
                if (port.Baudrate == value)
                    return;
                ModifyParams(delegate { port.Baudrate = value; });
            }
        }
        public TinySerialPort.ParityType Parity
        {
            get { return port.Parity; }
            set
            {
                if (port.Parity == value)
                    return;
                ModifyParams(delegate { port.Parity = value; });
            }
        }
        public TinySerialPort.StopBitsType StopBits
        {
            get { return port.StopBits; }
            set
            {
                if (port.StopBits == value)
                    return;
                ModifyParams(delegate { port.StopBits = value; });
            }
        }
        public int DataBits
        {
            get { return port.DataBits; }
            set
            {
                if (port.DataBits == value)
                    return;
                ModifyParams(delegate { port.DataBits = value; });
            }
        }

        public bool InputLineGet(SerialInputLine line)
        {
            // SignalInputs can be null, and then every line reads as inactive. Otherwise the
            // requested line is mapped to its modem-status bit (RI to RING, CD to RLSD) and tested
            // against the mask.
            var lines = port.SignalInputs;
            if (lines == null) return false;
            TinySerialPort.ModemLines bit;
            switch (line)
            {
                case SerialInputLine.CTS:
                    bit = TinySerialPort.ModemLines.CTS;
                    break;
                case SerialInputLine.DSR:
                    bit = TinySerialPort.ModemLines.DSR;
                    break;
                case SerialInputLine.RI:
                    bit = TinySerialPort.ModemLines.RING;
                    break;
                case SerialInputLine.CD:
                    bit = TinySerialPort.ModemLines.RLSD;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("line");
            }
            return (lines.Value & bit) != 0;
        }

        public bool OutputSignalGet(SerialOutputLine line)
        {
            switch (line)
            {
                case SerialOutputLine.RTS:
                    return port.SignalRTS;
                case SerialOutputLine.DTR:
                    return port.SignalDTR;
                default:
                    throw new ArgumentOutOfRangeException("line");
            }
        }

        public void OutputSignalSet(SerialOutputLine line, bool state)
        {
            // Setting a line writes straight to the port and needs no ModifyParams, unlike the
            // line parameters.
            switch (line)
            {
                case SerialOutputLine.RTS:
                    port.SignalRTS = state;
                    return;
                case SerialOutputLine.DTR:
                    port.SignalDTR = state;
                    return;
                default:
                    throw new ArgumentOutOfRangeException("line");
            }
        }

        #endregion

        #region IConnectionSettingsService

        void IConnectionSettingsService.SetDefaultSettings()
        {
            // The defaults give 9600 baud, 8 data bits, no parity and one stop bit. PortName is
            // left unchanged.
            this.Baudrate = 9600;
            this.Parity = TinySerialPort.ParityType.None;
            this.StopBits = TinySerialPort.StopBitsType.One;
            this.DataBits = 8;
        }

        void IConnectionSettingsService.SaveSettingsToCache(ConnectionSettingsCache cache)
        {
            // Values are stored under the IConnectionSerialParamService key in the order baudrate,
            // parity, stop bits, data bits. PortName is not cached.
            cache.Save(typeof(IConnectionSerialParamService), Baudrate, Parity, StopBits, DataBits);
        }

        void IConnectionSettingsService.LoadSettingsFromCache(ConnectionSettingsCache cache)
        {
            // Indices 0 to 3 must match the order used by SaveSettingsToCache. The casts throw
            // InvalidCastException if the cached values have other types.
            object[] args = cache.Load(typeof(IConnectionSerialParamService));
            this.Baudrate = (int)args[0];
            this.Parity = (TinySerialPort.ParityType)args[1];
            this.StopBits = (TinySerialPort.StopBitsType)args[2];
            this.DataBits = (int)args[3];
        }

        #endregion
    }
}
