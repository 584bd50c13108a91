/*
 * Parses a serial line description and applies it to a serial parameter service.
 */
using System;
using Obbelix.Connections.IO;

namespace Obbelix.Connections.Model.Services {
	public static class ConnectionSerialParamServiceHelper {
		/// <summary>
		/// Applies line settings written the usual way, e.g. "9600 8N1": baud rate, then data bits,
		/// parity (N, O, E, M or S) and stop bits (1, 1.5 or 2).
		/// </summary>
		public static void FromStandartText(this IConnectionSerialParamService service, string text) {
			if (service == null)
				throw new ArgumentNullException("service");
			// Null is treated as empty and repeated spaces are ignored; exactly two tokens are
			// then required.
			string[] args = (text ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int baudrate, dataBits;
			// Example: "9600 8N1" gives baud 9600, data bits 8 from the single first character,
			// parity N, and stop bits "1" from the rest.
			if (args.Length != 2 || args[1].Length < 3 || !int.TryParse(args[0], out baudrate) ||
				!int.TryParse(args[1].Substring(0, 1), out dataBits))
				throw new FormatException("text");

			TinySerialPort.ParityType parity;
			// The parity letter is matched case-insensitively.
			switch (char.ToUpperInvariant(args[1][1])) {
				case 'N': parity = TinySerialPort.ParityType.None; break;
				case 'O': parity = TinySerialPort.ParityType.Odd; break;
				case 'E': parity = TinySerialPort.ParityType.Even; break;
				case 'M': parity = TinySerialPort.ParityType.Mark; break;
				case 'S': parity = TinySerialPort.ParityType.Space; break;
				default: throw new FormatException("text");
			}

			TinySerialPort.StopBitsType stopBits;
			switch (args[1].Substring(2)) {
				case "1": stopBits = TinySerialPort.StopBitsType.One; break;
				case "1.5": stopBits = TinySerialPort.StopBitsType.OnePointFive; break;
				case "2": stopBits = TinySerialPort.StopBitsType.Two; break;
				default: throw new FormatException("text");
			}

			// Nothing is applied until every part has parsed, so malformed text leaves the service
			// unchanged.
			service.Baudrate = baudrate;
			service.DataBits = dataBits;
			service.Parity = parity;
			service.StopBits = stopBits;
		}
	}
}
