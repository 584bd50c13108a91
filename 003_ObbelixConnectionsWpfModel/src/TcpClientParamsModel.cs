/*
 * Holds a TCP client's server port and host name for WPF binding, starting at 4000 and
 * "localhost". Each setter validates through TcpClientConnection, substitutes the default for a
 * rejected value, and raises a change notification only when the stored value actually differs.
 */
using Obbelix.Helpers.Model.View;

namespace Obbelix.Connections.Wpf.Model {
    /// <summary>
    /// Модель параметров для подключения TCP-клиента
    /// </summary>
    public sealed class TcpClientParamsModel : BaseViewModel {
        #region Fields
        /// <summary>
        /// Порт сервера
        /// </summary>
        private int port = 4000;

        /// <summary>
        /// Хост сервера
        /// </summary>
        private string hostName = "localhost";
        #endregion
        #region Data
        /// <summary>
        /// Порт сервера
        /// </summary>
        public int Port {
            get {
                return port;
            }
            set {
                // A value CheckPort rejects becomes 4000, so when port is already 4000 the setter
                // returns without notifying.
                value=TcpClientConnection.CheckPort(value)?value:4000;
                if(port==value) {
                    return;
                }
                port=value;
                DoPropertyChanged("Port");
            }
        }

        /// <summary>
        /// Хост сервера
        /// </summary>
        public string HostName {
            get {
                return hostName;
            }
            set {
                // A rejected host name falls back to "localhost" rather than leaving the previous
                // name in place.
                value=TcpClientConnection.CheckHostName(value)?value:"localhost";
                if(hostName==value) {
                    return;
                }
                hostName=value;
                DoPropertyChanged("HostName");
            }
        }
        #endregion
    }
}
