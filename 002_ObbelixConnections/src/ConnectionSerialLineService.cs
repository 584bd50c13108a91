/*
 * Declares the RTS and DTR output lines and a settings-capable service that reads serial input
 * lines and reads or sets output lines.
 */
using Obbelix.Connections.IO;

namespace Obbelix.Connections {
	public enum SerialOutputLine { RTS, DTR }
}

namespace Obbelix.Connections.Model.Services {
	public interface IConnectionSerialLineService : IConnectionSettingsService {
		bool InputLineGet(SerialInputLine line);
		bool OutputSignalGet(SerialOutputLine line);
		void OutputSignalSet(SerialOutputLine line, bool state);
	}
}
