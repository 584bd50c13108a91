/*
 * Adds serial line parameters (baud rate, parity, stop bits, data bits) to the combined connection
 * settings and connection service contracts.
 */
namespace Obbelix.Connections.Model.Services {


    public interface IConnectionSerialService: IConnectionSettingsService, IConnectionService {
	    int Baudrate { get; set; }
	    IO.TinySerialPort.ParityType Parity { get; set; }
	    IO.TinySerialPort.StopBitsType StopBits { get; set; }
	    int DataBits { get; set; }
    }

}
