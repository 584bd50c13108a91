/*
 * Settings service for serial line parameters, with parity and stop bits typed by TinySerialPort's
 * nested enums.
 */
using Obbelix.Connections.IO;

namespace Obbelix.Connections.Model.Services {
	public interface IConnectionSerialParamService : IConnectionSettingsService {
		int Baudrate { get; set; }
		TinySerialPort.ParityType Parity { get; set; }
		TinySerialPort.StopBitsType StopBits { get; set; }
		int DataBits { get; set; }
	}
}
